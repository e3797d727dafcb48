/*
 * Loads the configured server scene through the scene manager, then starts this process as a
 * network server.
 */
using Sollevik.MasterScene;
using Unity.Netcode;
using UnityEngine;

public class InitializeServerBootsstrapScene : MonoBehaviour
{
    public MasterScene_Selector ServerScene;

    public void LaunchServer()
    {
        MasterScene_Manager.LoadLevel(ServerScene);
        NetworkManager.Singleton.StartServer();
    }
  
}
