/*
 * Pushes inspector values for delay, jitter and packet loss into a network simulator whenever the
 * component wakes, is enabled or is edited. Because of ExecuteAlways, this also happens in edit
 * mode. Apply does nothing while no simulator is assigned.
 */
using System;
using Unity.Multiplayer.Tools.NetworkSimulator.Runtime;
using UnityEngine;

[ExecuteAlways]
public class NetworkLatencyTest : MonoBehaviour
{
    [Header("References")]
    public NetworkSimulator Simulator;

    [Header("Simulation")]
    public bool EnableSimulation = true;
    [Min(0)]
    public int PacketDelayMS = 100;
    [Min(0)]
    public int PacketJitterMS = 20;
    [Range(0, 100)]
    public int PacketDropPercentage;

    private void Awake()
    {
        Apply();
    }

    private void OnEnable()
    {
        Apply();
    }

    private void OnValidate()
    {
        Apply();
    }

    public void Apply()
    {
        if (Simulator == null)
        {
            return;
        }

        // The simulator component itself is switched on or off here. The preset below is still
        // rewritten while it is off.
        Simulator.enabled = EnableSimulation;
        Simulator.ConnectionPreset = new NetworkSimulatorPreset
        {
            PacketDelayMs = PacketDelayMS,
            PacketJitterMs = PacketJitterMS,
            PacketLossPercent = PacketDropPercentage,
            PacketLossInterval = 0
        };
    }
}
