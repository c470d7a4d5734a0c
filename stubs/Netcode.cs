// Stand-in for Unity Netcode: this process is the host, so a spawn and an RPC run in place.
using System;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }

        private void Awake() => Singleton = this;

        /// <summary>
        /// Unlike Netcode, which starts a transport and can return false, this stub only sets
        /// IsServer and returns true.
        /// </summary>
        public bool StartHost() => IsServer = true;
    }

    public class NetworkObject : MonoBehaviour
    {
        public void Spawn()
        {
            foreach (var behaviour in gameObject.components.OfType<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton.IsServer;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
