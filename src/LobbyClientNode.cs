/*
 * Client-side lobby node that reacts to the lobby bridge's kill messages and world seed. On a
 * seed, PrepareWorld polls once a second until the scene has loaded and
 * PVPGameSystemController.Instance exists. It then seeds and initializes level generation and
 * waits for it to finish. Finally it gathers the state of every NetworkWorldElement into one
 * NetworkWorldState and sends it to the server marked as ready. SceneLoaded is set by a one-shot
 * subscription made in OnSceneLoaded and cleared at the end of PrepareWorld, so each round needs a
 * fresh finished load.
 */
using Sollevik.MasterScene;
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem.Controls;

public class LobbyClientNode : ClientNode
{
    public string CurrentSeed;
    public bool SceneLoaded;
    protected override void OnSceneLoaded(string sceneName)
    {
        // The handler unsubscribes itself, so each scene load sets SceneLoaded once.
        MasterScene_Manager._onFinishedLoadingLevel += MasterScene_Manager__onFinishedLoadingLevel;
        
    }

    private void MasterScene_Manager__onFinishedLoadingLevel()
    {
        MasterScene_Manager._onFinishedLoadingLevel -= MasterScene_Manager__onFinishedLoadingLevel;
        SceneLoaded = true;
    }

    void OnEnable()
    {
        // Bridges announce themselves through this static event when they spawn, and announce null
        // when they despawn.
        PvpLobbyBridge.OnBridgeAvailable += SetBridge;
    }

    void OnDisable()
    {
        PvpLobbyBridge.OnBridgeAvailable -= SetBridge;

        // Unsubscribing dereferences Bridge, so it is only done while a bridge is set.
        if (Bridge != null)
        {
            OnNodeDeactivated();
        }
    }

    public override void OnNodeActivated()
    {
        Bridge.OnKillMessage += Bridge_OnKillMessage;
        Bridge.OnSeedprovided += Bridge_OnSeedprovided;
    }

    public override void OnNodeDeactivated()
    {
        Bridge.OnKillMessage -= Bridge_OnKillMessage;
        Bridge.OnSeedprovided -= Bridge_OnSeedprovided;
    }

    private void Bridge_OnSeedprovided(string seed)
    {
        CurrentSeed = seed;
        StartCoroutine(PrepareWorld());
    }

    private void Bridge_OnKillMessage(KillFeedPacket killdata)
    {
        KillFeedManager.Instance.AddMessage(killdata);
    }

    private IEnumerator PrepareWorld()
    {
        //Wait until level is loaded
        while (!SceneLoaded)
        {
            yield return new WaitForSeconds(1);
        }

        //Wait until the system etc is finished
        while (PVPGameSystemController.Instance == null)
        {
            yield return new WaitForSeconds(1);
        }

        // The seed must be set before Initialize, since generation starts from it.
        PVPGameSystemController.Instance.LevelGenerator.Seed = CurrentSeed;

        PVPGameSystemController.Instance.Initialize();

        while (!PVPGameSystemController.Instance.IsFinished)
        {
            yield return new WaitForSeconds(1);
        }

        //The world has been loaded and the contact with the server can be started

        NetworkWorldState state = new NetworkWorldState();

        // Every NetworkWorldElement in the loaded scene writes its part into the same state
        // object.
        var elements = Object.FindObjectsByType<NetworkWorldElement>(FindObjectsSortMode.None);

        foreach (NetworkWorldElement obj in elements)
        {
            obj.WriteToState(state);
        }

        state.IsReady = true;


        //Send over to server that the Client is ready
        Bridge.ProvideArenaPlayerStateServerRpc(state);



        //Prepare for the roundstart

        yield return new WaitForFixedUpdate();

        // Cleared so that the next seed waits for the next scene load instead of reusing this one.
        SceneLoaded = false;
    }
}
