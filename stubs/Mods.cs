// Stand-ins for the game's classes that the plug-in touches, and for the LethalLib and event mods.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    private void Awake() { }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }

    private void Awake() => Instance = this;

    /// <summary>
    /// Here it only prints header and body to the console, where the game shows a tip on the HUD.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText) => Console.WriteLine($"[Tip] {headerText}: {bodyText}");
}

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static GameObject CreateNetworkPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<NetworkObject>();
            return prefab;
        }
    }
}

namespace BrutalCompanyMinus.Minus
{
    public class MEvent
    {
        private readonly string name;

        public MEvent(string name) => this.name = name;

        public string Name() => name;
    }

    public static class EventManager
    {
        public static List<MEvent> events = new();
        public static List<MEvent> forcedEvents = new();
    }
}
