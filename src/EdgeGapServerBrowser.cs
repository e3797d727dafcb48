/*
 * Wraps a server browser HTTP API in a Unity component that can check service status, reserve a
 * new server, list and read server instances, and reserve a seat in a slot. Each public method
 * checks its inputs and the IsMultiplayerAvailable flag, then starts a coroutine. That coroutine
 * builds the URL from ServerBrowserBaseUrl, sends the client token in the Authorization header,
 * parses the JSON reply with JsonUtility into the nested serializable classes, and reports through
 * a success or failure event. IsMultiplayerAvailable stays false until
 * CheckMultiplayerAvailability has succeeded, so that call must come first; until then every other
 * public method fails at once. Requests are neither queued nor cancelled, so overlapping calls run
 * side by side and raise their events in the order they complete.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class EdgeGapServerBrowser : MonoBehaviour
{
    /// <summary>
    /// Body of the POST that reserves a new server. JsonUtility writes field names as JSON keys, so
    /// these snake_case names are the wire format; renaming a field changes the request.
    /// </summary>
    [Serializable]
    public class ReservationRequest
    {
        public string policy_name;
        public ReservationUser[] users;
    }

    /// <summary>
    /// A single user entry, shared by both reservation bodies, serialized as an object with one
    /// user_id key.
    /// </summary>
    [Serializable]
    public class ReservationUser
    {
        public string user_id;
    }

    /// <summary>
    /// Holds only the parts of a reservation reply that are read afterwards. JsonUtility skips JSON
    /// keys that have no matching field.
    /// </summary>
    [Serializable]
    public class EdgeGapReservationResponse
    {
        public string request_id;
        public ServerData server;
    }

    [Serializable]
    public class ServerData
    {
        public string fqdn;
        public string public_ip;
        public PortContainer ports;
    }

    [Serializable]
    public class PortContainer
    {
        public GamePortData gameport;
    }

    /// <summary>
    /// The external value is the port handed to listeners as the player-facing game port.
    /// </summary>
    [Serializable]
    public class GamePortData
    {
        public int external;
        public int internalPort;
    }

    /// <summary>
    /// One page of list results, handed whole to OnServerInstancesReceived.
    /// </summary>
    [Serializable]
    public class EdgeGapServerInstanceListResponse
    {
        public EdgeGapServerInstanceListItem[] items;
        public EdgeGapPagination pagination;
    }

    /// <summary>
    /// Summary of one instance. Its request_id is the value that GetServerInstance and
    /// ReserveServerSeat take as requestId.
    /// </summary>
    [Serializable]
    public class EdgeGapServerInstanceListItem
    {
        public string request_id;
        public string created_at;
        public string updated_at;
        public int total_available_seats;
        public int total_reserved_seats;
        public int total_joinable_seats;
    }

    [Serializable]
    public class EdgeGapPagination
    {
        public int page_size;
        public int count;
        public string next_cursor;
    }

    /// <summary>
    /// Detail of one instance, read by GetServerInstanceRoutine. Each slot name here is a value
    /// ReserveServerSeat accepts as slotName.
    /// </summary>
    [Serializable]
    public class EdgeGapServerInstanceReadResponse
    {
        public string request_id;
        public string created_at;
        public string updated_at;
        public EdgeGapServerInstanceSlot[] slots;
        public int total_available_seats;
        public int total_reserved_seats;
        public int total_joinable_seats;
        public EdgeGapServer server;
    }

    [Serializable]
    public class EdgeGapServerInstanceSlot
    {
        public string name;
        public int available_seats;
        public int reserved_seats;
        public int joinable_seats;
    }

    [Serializable]
    public class EdgeGapServer
    {
        public string fqdn;
        public string public_ip;
        public EdgeGapServerPorts ports;
        public EdgeGapServerLocation location;
    }

    [Serializable]
    public class EdgeGapServerPorts
    {
        public EdgeGapServerPort gameport;
    }

    /// <summary>
    /// Port details for the read call. Unlike GamePortData, this also carries link and protocol as
    /// plain strings.
    /// </summary>
    [Serializable]
    public class EdgeGapServerPort
    {
        public int external;
        public string link;
        public string protocol;
    }

    [Serializable]
    public class EdgeGapServerLocation
    {
        public string city;
        public string country;
        public string continent;
        public string administrative_division;
        public string timezone;
    }

    /// <summary>
    /// Body of a seat reservation. It has no policy name, because the instance and the slot are
    /// named in the URL instead.
    /// </summary>
    [Serializable]
    public class SeatReservationRequest
    {
        public ReservationUser[] users;
    }

    /// <summary>
    /// Sent as the Authorization header value on every request.
    /// </summary>
    [Header("Server Browser Credentials")]
    [Tooltip("Public Edgegap Client Token.")]
    public string ServerBrowserClientToken = "YOUR_CLIENT_TOKEN_HERE";

    /// <summary>
    /// Trailing slashes are trimmed before paths are appended, so a base URL may end with or
    /// without one.
    /// </summary>
    [Tooltip("Edgegap Server Browser URL.")]
    public string ServerBrowserBaseUrl = "https://serverbrowser.example";

    [Header("Game Specifics")]
    [Tooltip("Internal port of the game inside the container.")]
    public int GameInternalPort = 5000;

    /// <summary>
    /// Sent as policy_name when a new server is reserved.
    /// </summary>
    [Tooltip("Edgegap scaling policy.")]
    public string PolicyName = "my-scaling-policy";

    /// <summary>
    /// Written only by CheckEdgegapStatusRoutine, which sets both true and false. A later failed
    /// check therefore switches off every other call again.
    /// </summary>
    public bool IsMultiplayerAvailable { get; private set; }

    /// <summary>
    /// Each operation reports through a pair of events. Failure events carry either a local message
    /// or the raw response body, which may be an empty string.
    /// </summary>
    public event Action<bool> OnMultiplayerStatusChecked;
    /// <summary>
    /// Carries the server's public IP and its external game port.
    /// </summary>
    public event Action<string, ushort> OnServerCoordinatesResolved;
    public event Action<string> OnServerResolutionFailed;
    public event Action<EdgeGapServerInstanceListResponse> OnServerInstancesReceived;
    public event Action<string> OnServerInstancesRequestFailed;
    public event Action<EdgeGapServerInstanceReadResponse> OnServerInstanceReceived;
    public event Action<string> OnServerInstanceRequestFailed;
    public event Action<string> OnSeatReservationSuccessful;
    public event Action<string> OnSeatReservationFailed;

    /// <summary>
    /// Returns at once. The result arrives later through OnMultiplayerStatusChecked and the
    /// IsMultiplayerAvailable property.
    /// </summary>
    public void CheckMultiplayerAvailability()
    {
        StartCoroutine(CheckEdgegapStatusRoutine());
    }

    private IEnumerator CheckEdgegapStatusRoutine()
    {
        string monitorURL = $"{ServerBrowserBaseUrl.TrimEnd('/')}/monitor";

        using (UnityWebRequest webRequest = UnityWebRequest.Get(monitorURL))
        {
            webRequest.SetRequestHeader("Authorization", "Bearer " + ServerBrowserClientToken);
            // The timeout is given in seconds. At 5 s it is shorter than the 15 s used for the
            // other calls, so an unreachable service is reported sooner.
            webRequest.timeout = 5;
            yield return webRequest.SendWebRequest();

            // Both a Success result and exactly status 200 are required, so any other 2xx code
            // also counts as unavailable.
            if (webRequest.result == UnityWebRequest.Result.Success && webRequest.responseCode == 200)
            {
                Debug.Log("Edgegap Monitor: Server Browser ist ONLINE und bereit.");
                IsMultiplayerAvailable = true;
                OnMultiplayerStatusChecked?.Invoke(true);
            }
            else
            {
                Debug.LogWarning($"Edgegap Monitor: Nicht erreichbar (Limit abgelaufen?). Code: {webRequest.responseCode}. Fehler: {webRequest.error}");
                IsMultiplayerAvailable = false;
                OnMultiplayerStatusChecked?.Invoke(false);
            }
        }
    }

    /// <summary>
    /// Failed checks raise OnServerResolutionFailed synchronously, before this method returns, so
    /// subscribers must be attached before the call.
    /// </summary>
    public void RequestServerCoordinates(string playerID)
    {
        if (!IsMultiplayerAvailable)
        {
            string message = "Server browser is currently not available";
            Debug.LogError(message);
            OnServerResolutionFailed?.Invoke(message);
            return;
        }

        if (string.IsNullOrWhiteSpace(playerID))
        {
            string message = "Cannot reserve server without a player ID.";
            Debug.LogError(message);
            OnServerResolutionFailed?.Invoke(message);
            return;
        }

        StartCoroutine(RequestServerCoordinatesRoutine(playerID));
    }

    private IEnumerator RequestServerCoordinatesRoutine(string playerID)
    {
        string requestUrl = $"{ServerBrowserBaseUrl.TrimEnd('/')}/server-instances/reservations";

        // For player "p1" and the default policy, this serializes to
        // {"policy_name":"my-scaling-policy","users":[{"user_id":"p1"}]}.
        var payload = new ReservationRequest
        {
            policy_name = PolicyName,
            users = new[]
            {
                new ReservationUser { user_id = playerID }
            }
        };

        string jsonPayload = JsonUtility.ToJson(payload);
        Debug.Log("Requesting Edgegap server reservation:\n" + jsonPayload);

        // The two-argument constructor attaches no handlers. The body upload handler and the
        // buffer that later supplies downloadHandler.text are therefore set explicitly.
        using (UnityWebRequest request = new UnityWebRequest(requestUrl, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", ServerBrowserClientToken);
            request.timeout = 15;

            yield return request.SendWebRequest();

            // A result other than Success covers both connection errors and HTTP error codes. In
            // either case the response body text, not request.error, is passed to the failure
            // event.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Edgegap server reservation failed. HTTP {request.responseCode}: {request.error}");
                Debug.LogError("Response: " + request.downloadHandler.text);
                OnServerResolutionFailed?.Invoke(request.downloadHandler.text);
                yield break;
            }

            Debug.Log("Edgegap reservation successful:\n" + request.downloadHandler.text);

            EdgeGapReservationResponse response;
            // Only the parse step is guarded. Reading the fields below happens outside the try.
            try
            {
                response = JsonUtility.FromJson<EdgeGapReservationResponse>(request.downloadHandler.text);
            }
            catch (Exception exception)
            {
                string message = "Failed to parse Edgegap response: " + exception.Message;
                Debug.LogError(message);
                OnServerResolutionFailed?.Invoke(message);
                yield break;
            }

            // The public IP is passed on, not the fqdn.
            string publicIp = response.server.public_ip;
            // The port is parsed as an int, and the cast keeps only its low 16 bits, so values
            // from 0 to 65535 pass through unchanged.
            ushort mappedPort = (ushort)response.server.ports.gameport.external;

            Debug.Log($"Gem Fighter server resolved: {publicIp}:{mappedPort}");
            OnServerCoordinatesResolved?.Invoke(publicIp, mappedPort);
        }
    }

    /// <summary>
    /// All query arguments are optional. A null or whitespace cursor, filter or orderby is simply
    /// left out of the URL.
    /// </summary>
    public void ListServerInstances(string cursor = null, int limit = 100, string filter = null, string orderby = null)
    {
        if (!IsMultiplayerAvailable)
        {
            string message = "Server browser is currently not available";
            Debug.LogError(message);
            OnServerInstancesRequestFailed?.Invoke(message);
            return;
        }

        // Example: a limit of 0 becomes 1 and a limit of 250 becomes 100.
        limit = Mathf.Clamp(limit, 1, 100);

        StartCoroutine(ListServerInstancesRoutine(cursor, limit, filter, orderby));
    }

    private IEnumerator ListServerInstancesRoutine(string cursor, int limit, string filter, string orderby)
    {
        StringBuilder endpoint = new StringBuilder($"{ServerBrowserBaseUrl.TrimEnd('/')}/server-instances");
        bool hasQueryParameter = false;

        // Local function that shares endpoint and hasQueryParameter with the routine. The first
        // parameter actually added gets "?" and every later one gets "&", no matter which earlier
        // ones were skipped.
        void AppendQueryParameter(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            endpoint.Append(hasQueryParameter ? "&" : "?");
            hasQueryParameter = true;
            endpoint.Append(name + "=" + Uri.EscapeDataString(value));
        }

        AppendQueryParameter("cursor", cursor);
        // limit.ToString() is never blank, so limit is always present. With no cursor and filter
        // "a eq 1", the query becomes "?limit=100&$filter=a%20eq%201".
        AppendQueryParameter("limit", limit.ToString());
        // Parameter names, including the leading "$", are appended unescaped. Only the values pass
        // through Uri.EscapeDataString.
        AppendQueryParameter("$filter", filter);
        AppendQueryParameter("$orderby", orderby);

        Debug.Log($"Requesting Edgegap server instances:\n{endpoint}");

        using (UnityWebRequest request = UnityWebRequest.Get(endpoint.ToString()))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", ServerBrowserClientToken);
            request.timeout = 15;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Edgegap server instance listing failed. HTTP {request.responseCode}: {request.error}");
                Debug.LogError("Response: " + request.downloadHandler.text);
                OnServerInstancesRequestFailed?.Invoke(request.downloadHandler.text);
                yield break;
            }

            string responseText = request.downloadHandler.text;
            Debug.Log("Edgegap server instances response:\n" + responseText);

            EdgeGapServerInstanceListResponse response;
            try
            {
                response = JsonUtility.FromJson<EdgeGapServerInstanceListResponse>(responseText);
            }
            catch (Exception exception)
            {
                string message = "Failed to parse Edgegap server instance response: " + exception.Message;
                Debug.LogError(message);
                OnServerInstancesRequestFailed?.Invoke(message);
                yield break;
            }

            // Guards against a null parse result, so OnServerInstancesReceived never gets null.
            if (response == null)
            {
                string message = "Edgegap returned an empty server instance response.";
                Debug.LogError(message);
                OnServerInstancesRequestFailed?.Invoke(message);
                yield break;
            }

            // A missing items array is logged as 0 instances, but the response is still passed on
            // unchanged.
            Debug.Log($"Edgegap returned {response.items?.Length ?? 0} server instances.");
            OnServerInstancesReceived?.Invoke(response);
        }
    }

    /// <summary>
    /// Same gating as RequestServerCoordinates. Failures raise OnServerInstanceRequestFailed before
    /// the method returns.
    /// </summary>
    public void GetServerInstance(string requestId)
    {
        if (!IsMultiplayerAvailable)
        {
            string message = "Server browser is currently not available";
            Debug.LogError(message);
            OnServerInstanceRequestFailed?.Invoke(message);
            return;
        }

        if (string.IsNullOrWhiteSpace(requestId))
        {
            string message = "Cannot retrieve server instance without a request ID.";
            Debug.LogError(message);
            OnServerInstanceRequestFailed?.Invoke(message);
            return;
        }

        StartCoroutine(GetServerInstanceRoutine(requestId));
    }

    private IEnumerator GetServerInstanceRoutine(string requestId)
    {
        // The id is escaped so that characters such as "/" stay inside one path segment; "a/b"
        // becomes "a%2Fb".
        string endpoint =
            $"{ServerBrowserBaseUrl.TrimEnd('/')}/server-instances/{Uri.EscapeDataString(requestId)}";

        Debug.Log($"Requesting Edgegap server instance: {requestId}");

        using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", ServerBrowserClientToken);
            request.timeout = 15;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Edgegap server instance request failed. HTTP {request.responseCode}: {request.error}");
                Debug.LogError("Response: " + request.downloadHandler.text);
                OnServerInstanceRequestFailed?.Invoke(request.downloadHandler.text);
                yield break;
            }

            string responseText = request.downloadHandler.text;
            Debug.Log("Edgegap server instance response:\n" + responseText);

            EdgeGapServerInstanceReadResponse response;
            try
            {
                response = JsonUtility.FromJson<EdgeGapServerInstanceReadResponse>(responseText);
            }
            catch (Exception exception)
            {
                string message = "Failed to parse Edgegap server instance response: " + exception.Message;
                Debug.LogError(message);
                OnServerInstanceRequestFailed?.Invoke(message);
                yield break;
            }

            if (response == null)
            {
                string message = "Edgegap returned an empty server instance response.";
                Debug.LogError(message);
                OnServerInstanceRequestFailed?.Invoke(message);
                yield break;
            }

            Debug.Log($"Server instance resolved: {response.server.public_ip}");
            OnServerInstanceReceived?.Invoke(response);
        }
    }

    /// <summary>
    /// The four checks run in order, and only the first one that fails is reported.
    /// </summary>
    public void ReserveServerSeat(string requestId, string slotName, string playerID)
    {
        if (!IsMultiplayerAvailable)
        {
            string message = "Server browser is currently not available";
            Debug.LogError(message);
            OnSeatReservationFailed?.Invoke(message);
            return;
        }

        if (string.IsNullOrWhiteSpace(requestId))
        {
            string message = "Cannot reserve server seat without a request ID.";
            Debug.LogError(message);
            OnSeatReservationFailed?.Invoke(message);
            return;
        }

        if (string.IsNullOrWhiteSpace(slotName))
        {
            string message = "Cannot reserve server seat without a slot name.";
            Debug.LogError(message);
            OnSeatReservationFailed?.Invoke(message);
            return;
        }

        if (string.IsNullOrWhiteSpace(playerID))
        {
            string message = "Cannot reserve server seat without a player ID.";
            Debug.LogError(message);
            OnSeatReservationFailed?.Invoke(message);
            return;
        }

        StartCoroutine(ReserveServerSeatRoutine(requestId, slotName, playerID));
    }

    private IEnumerator ReserveServerSeatRoutine(
        string requestId,
        string slotName,
        string playerID)
    {
        // Example: requestId "abc" and slot "main" give
        // "{base}/server-instances/abc/slots/main/reservations". Both parts are escaped as single
        // path segments.
        string endpoint =
            $"{ServerBrowserBaseUrl.TrimEnd('/')}/server-instances/" +
            $"{Uri.EscapeDataString(requestId)}/slots/{Uri.EscapeDataString(slotName)}/reservations";

        SeatReservationRequest payload = new SeatReservationRequest
        {
            users = new[]
            {
                new ReservationUser
                {
                    user_id = playerID
                }
            }
        };

        string jsonPayload = JsonUtility.ToJson(payload);

        Debug.Log(
            "Requesting Edgegap seat reservation:\n" +
            $"Server: {requestId}\n" +
            $"Slot: {slotName}\n" +
            $"User: {playerID}");

        using (UnityWebRequest request = new UnityWebRequest(endpoint, "POST"))
        {
            byte[] body = Encoding.UTF8.GetBytes(jsonPayload);
            request.uploadHandler = new UploadHandlerRaw(body);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", ServerBrowserClientToken);
            request.timeout = 15;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Edgegap seat reservation failed. HTTP {request.responseCode}: {request.error}");
                Debug.LogError("Response: " + request.downloadHandler.text);
                OnSeatReservationFailed?.Invoke(request.downloadHandler.text);
                yield break;
            }

            Debug.Log("Edgegap seat reservation successful:\n" + request.downloadHandler.text);
            // On success, listeners receive the requestId that was passed in. The response body is
            // only logged.
            OnSeatReservationSuccessful?.Invoke(requestId);
        }
    }
}
