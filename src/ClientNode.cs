using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Client half of a node: it works through the bridge the server has spawned for it and hears
/// every scene load. Awake and OnDestroy are used here, because subclasses declare OnEnable and
/// OnDisable.
/// </summary>
public class ClientNode : MonoBehaviour
{
    public ServerNodeBridge Bridge { get; private set; }

    /// <summary>
    /// Null detaches the node from its bridge.
    /// </summary>
    public void SetBridge(ServerNodeBridge bridge)
    {
        if (Bridge != null) OnNodeDeactivated();
        Bridge = bridge;
        if (Bridge != null) OnNodeActivated();
    }

    public virtual void OnNodeActivated()
    {
    }

    public virtual void OnNodeDeactivated()
    {
    }

    protected virtual void OnSceneLoaded(string sceneName)
    {
    }

    private void Awake()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        OnSceneLoaded(scene.name);
    }
}
