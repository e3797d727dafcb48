using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the wallet web service. A request reports back only through the static
/// OnRetrieveWalletData event, with a failed response when the request does not succeed.
/// </summary>
public class IXRATORRestService : MonoBehaviour
{
    [Serializable]
    public class RequestResponse
    {
        public string assetType;
        public bool success;
        public string message;
        /// <summary>
        /// Token ID -> asset entry; nested JSON objects are Dictionary&lt;string, object&gt;.
        /// </summary>
        [NonSerialized]
        internal Dictionary<string, object> assets = new Dictionary<string, object>();

        public Dictionary<string, object> GetAssetList()
        {
            return assets;
        }
    }

    [Tooltip("Wallet web service URL.")]
    public string RestServiceBaseUrl = "http://localhost:5090";

    public static event Action<RequestResponse> OnRetrieveWalletData;

    /// <summary>
    /// Fetches the assets of one type held by the wallet.
    /// </summary>
    public void RetrieveWalletData(string walletAddress, string assetType)
    {
        StartCoroutine(RetrieveWalletDataRoutine(walletAddress, assetType));
    }

    private IEnumerator RetrieveWalletDataRoutine(string walletAddress, string assetType)
    {
        string url = $"{RestServiceBaseUrl.TrimEnd('/')}/wallets/{Uri.EscapeDataString(walletAddress)}/assets?asset_type={Uri.EscapeDataString(assetType)}";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = 15;
            yield return request.SendWebRequest();

            RequestResponse response;
            if (request.result == UnityWebRequest.Result.Success)
            {
                JObject reply = JObject.Parse(request.downloadHandler.text);
                response = reply.ToObject<RequestResponse>();
                response.assets = (Dictionary<string, object>)Plain(reply["assets"] ?? new JObject());
            }
            else
            {
                Debug.LogError($"Wallet request failed. HTTP {request.responseCode}: {request.error}");
                response = new RequestResponse { assetType = assetType, success = false, message = request.error };
            }
            OnRetrieveWalletData?.Invoke(response);
        }
    }

    /// <summary>
    /// JSON objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, values as they are.
    /// </summary>
    private static object Plain(JToken token)
    {
        switch (token)
        {
            case JObject obj: return obj.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            case JArray array: return array.Select(Plain).ToList();
            default: return ((JValue)token).Value;
        }
    }
}
