/*
 * BepInEx entry point that sets up the mod when Unity loads it. Awake records the instance and
 * points Log at the plugin logger. It then builds a LethalLib network prefab carrying the
 * Manager.Manager component and generates the config. Next it invokes static initializer methods
 * found by reflection, and finally applies every Harmony patch in this assembly. Log is set up
 * first so that each later step can log.
 */
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using System.Reflection;
using TwitchChatAPI.Parser.Command;
using BCMERTwitch.Manager;
using LethalLib.Modules;
using HarmonyLib;
using BrutalCompanyMinus.Minus;
using Unity.Netcode;

namespace BCMERTwitch
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("IxvoRa.BrutalCompanyMinusExtraReborn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("TwitchChatAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "IxvoRa.BCMERTwitch";
        public const string NAME = "BCMERTwitch";
        public const string VERSION = "0.0.3";
        internal static Plugin Instance { get; private set; }
        private static readonly Harmony harmony = new(GUID);

        public static GameObject ManagerNet;

        private void Awake()
        {
            // Keeps the first instance if Awake runs again.
            if (Instance == null) Instance = this;
            Log.Initalize(Logger);

            ManagerNet = NetworkPrefabs.CreateNetworkPrefab(NAME + "_Net");
            ManagerNet.AddComponent<Manager.Manager>();

            Configs.GenerateConfig();

            InitializeNetworkBehaviours();

            harmony.PatchAll();

            Log.LogInfo($"{NAME} {VERSION} is done patching.");
        }

        private static void InitializeNetworkBehaviours()
        {
            var types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                // Only non-public methods are scanned, both instance and static.
                var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (var method in methods)
                {
                    try
                    {
                        var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute),
                            false);
                        if (attributes.Length > 0)
                        {
                            // A null target only works for static methods; an instance method
                            // throws here, and the empty catch moves on to the next method.
                            method.Invoke(null, null);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Same lookup as Compatibility.IsModPresent, with a different log line.
        /// </summary>
        internal static bool IsModLoaded(string modGUID)
        {
            bool loaded = Chainloader.PluginInfos.ContainsKey(modGUID);
            if (loaded)
            {
                Log.LogInfo("Mod compatibility loaded for mod : GUID " + modGUID);
            }

            return loaded;
        }
    }
}
