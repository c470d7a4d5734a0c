// The start: plays the mod loader's and the game's part around the plug-in. Each argument names a BCMER event;
// standard input is the Twitch chat, read by the TwitchChatAPI stand-in.
using BCMERTwitch;
using BepInEx;
using BepInEx.Bootstrap;
using BrutalCompanyMinus.Minus;
using TwitchChatAPI.Parser.Command;
using Unity.Netcode;
using UnityEngine;

Chainloader.PluginInfos["TwitchChatAPI"] = new PluginInfo();
Chainloader.PluginInfos["IxvoRa.BrutalCompanyMinusExtraReborn"] = new PluginInfo();
foreach (var name in args) EventManager.events.Add(new MEvent(name));

Chainloader.PluginInfos[Plugin.GUID] = new PluginInfo { Instance = new GameObject("BepInEx_Manager").AddComponent<Plugin>() };

new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
new GameObject("HUDManager").AddComponent<HUDManager>();
new GameObject("StartOfRound").AddComponent<StartOfRound>();

ChatConnection.Read(Console.In);
Console.WriteLine("Forced events: " + string.Join(", ", EventManager.forcedEvents.Select(e => e.Name())));
