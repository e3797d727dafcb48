// Stand-in of Unity Multiplayer Tools' network simulator, for building and running the project outside Unity: the
// simulator holds its preset (delay, jitter, packet loss); nothing is sent over a transport here.
using UnityEngine;

namespace Unity.Multiplayer.Tools.NetworkSimulator.Runtime
{
    public interface INetworkSimulatorPreset
    {
        int PacketDelayMs { get; }
        int PacketJitterMs { get; }
        int PacketLossInterval { get; }
        int PacketLossPercent { get; }
    }

    [System.Serializable]
    public class NetworkSimulatorPreset : INetworkSimulatorPreset
    {
        public int PacketDelayMs { get; set; }
        public int PacketJitterMs { get; set; }
        public int PacketLossInterval { get; set; }
        public int PacketLossPercent { get; set; }
    }

    public class NetworkSimulator : MonoBehaviour
    {
        public INetworkSimulatorPreset ConnectionPreset { get; set; }
    }
}
