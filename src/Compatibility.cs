/*
 * Looks up other BepInEx plugins by GUID in the chainloader's table of loaded plugins, either to
 * get a loaded plugin's assembly or to check that one is present and log it.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using System.Reflection;

namespace BCMERTwitch
{
    [HarmonyPatch]
    public class Compatibility
    {
        public static Assembly GetAssembly(string name)
        {
            if(Chainloader.PluginInfos.ContainsKey(name))
            {
                return Chainloader.PluginInfos[name].Instance.GetType().Assembly;
            }
            // Null means no plugin is registered under that key.
            return null;
        }

        public static bool IsModPresent(string name, string logMessage = "")
        {
            bool present = Chainloader.PluginInfos.ContainsKey(name);
            if(present)
            {
                Log.LogInfo(name + " is present. " + logMessage);
            }
            return present;
        }
    }
}
