/*
 * Runs on the host: a Harmony postfix on StartOfRound.Awake spawns one Manager for the round. On
 * spawn, and only when both mods are loaded, it attaches four TwitchChatAPI handlers. Each handler
 * logs, makes its source's own check and passes it to Force. Force runs the shared checks, picks
 * random eligible events, appends them to EventManager.forcedEvents, stamps the cooldown times and
 * sends one tip RPC per event. Every client queues these tips and shows them one at a time from a
 * single coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BrutalCompanyMinus.Minus;
using HarmonyLib;
using TwitchChatAPI;
using Unity.Netcode;
using UnityEngine;

namespace BCMERTwitch.Manager
{
    /// <summary>
    /// Spawned on the host with each StartOfRound. Turns subs, raids, cheers and prefixed chat messages into
    /// forced BCMER events, under the rules of both config files, and tells every player through a tip.
    /// </summary>
    [HarmonyPatch]
    public class Manager : NetworkBehaviour
    {
        /// <summary>
        /// Per-event settings keyed by MEvent.Name(). Force and the handlers' filters index them
        /// for every event in EventManager.events, so an event missing from any of them throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, ConfigEntry<bool>> Enabled = new();
        public static Dictionary<string, ConfigEntry<string>> BlockedUsernames = new();
        public static Dictionary<string, ConfigEntry<bool>> IsAllowList = new();
        public static Dictionary<string, ConfigEntry<bool>> ForcableBySub = new();
        public static Dictionary<string, ConfigEntry<bool>> ForcableByRaid = new();
        public static Dictionary<string, ConfigEntry<bool>> ForcableByBits = new();
        /// <summary>
        /// An event's own price, checked on top of the global minimum: a 100-bit cheer can pass the
        /// minimum and still leave out an event priced at 500.
        /// </summary>
        public static Dictionary<string, ConfigEntry<int>> BitsRequiredToForce = new();
        public static Dictionary<string, ConfigEntry<bool>> ForcableByChat = new();

        /// <summary>
        /// Used only to shuffle the candidates in Force.
        /// </summary>
        private static readonly System.Random random = new();

        // Times (Time.time) of the last accepted event: of anyone, per user and per source.
        private float? lastForced;
        /// <summary>
        /// Keys use the dictionary's default, case-sensitive comparer, so "Alice" and "alice" have
        /// separate per-user cooldowns, although the user lists in Passes ignore case.
        /// </summary>
        private readonly Dictionary<string, float> lastByUser = new();
        private readonly Dictionary<string, float> lastBySource = new();

        /// <summary>
        /// Tip header and body pairs, shared by the RPC and the ShowTips coroutine and always
        /// touched under a lock together with showingTips.
        /// </summary>
        private readonly Queue<(string, string)> tips = new();
        /// <summary>
        /// True while a ShowTips run is draining the queue, so at most one runs and tips appear one
        /// after another.
        /// </summary>
        private bool showingTips;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), "Awake")]
        private static void SpawnManager()
        {
            // Only the server instantiates and spawns the prefab; Netcode then spawns it on the
            // clients.
            if (NetworkManager.Singleton.IsServer)
            {
                Instantiate(Plugin.ManagerNet).GetComponent<NetworkObject>().Spawn();
            }
        }

        public override void OnNetworkSpawn()
        {
            // Clients and hosts without both mods return here, so only such a host ever handles
            // Twitch events.
            if (!IsServer || !Plugin.IsModLoaded("TwitchChatAPI") || !Plugin.IsModLoaded("IxvoRa.BrutalCompanyMinusExtraReborn")) return;

            // Config generation runs before the handlers are attached, so it is done before any
            // Force call reads settings.
            Configs.generateBCMERConfig();

            API.OnMessage += OnMessage;
            API.OnCheer += OnCheer;
            API.OnSub += OnSub;
            API.OnRaid += OnRaid;
        }

        /// <summary>
        /// This runs unconditionally; removing a handler that was never added is a no-op for C#
        /// events, so clients that never subscribed are unaffected.
        /// </summary>
        public override void OnNetworkDespawn()
        {
            API.OnMessage -= OnMessage;
            API.OnCheer -= OnCheer;
            API.OnSub -= OnSub;
            API.OnRaid -= OnRaid;
        }

        private void OnMessage(string user, string message)
        {
            // Every message is logged when this is on, including those ignored below.
            if (Configs.logMessages.Value) Log.LogInfo($"{user}: {message}");
            // A message without the prefix is plain chat, not a request.
            if (!message.StartsWith(Configs.chatPrefix.Value, StringComparison.OrdinalIgnoreCase)) return;

            // Beyond the prefix, the message text plays no part in which event is forced.
            Force(user, "chat", Configs.chatEventAllowed.Value ? null : "chat events are off",
                Configs.secondsBetweenChat.Value, Configs.chatHowManyForce.Value, e => ForcableByChat[e].Value);
        }

        private void OnCheer(string user, int bits, string message)
        {
            if (Configs.logOtherMessages.Value) Log.LogInfo($"{user} cheered {bits} bits: {message}");

            // The on/off check comes first, then the minimum: 50 bits against a minimum of 100
            // gives "50 bits are below the minimum of 100".
            Force(user, "bits", !Configs.bitsEventAllowed.Value ? "bits events are off"
                : bits < Configs.minimumBitsNeeded.Value ? $"{bits} bits are below the minimum of {Configs.minimumBitsNeeded.Value}" : null,
                Configs.secondsBetweenBits.Value, Configs.bitsHowManyForce.Value, e => ForcableByBits[e].Value && bits >= BitsRequiredToForce[e].Value);
        }

        private void OnSub(string user)
        {
            if (Configs.logOtherMessages.Value) Log.LogInfo($"{user} subscribed");

            Force(user, "sub", Configs.subEventAllowed.Value ? null : "sub events are off",
                Configs.secondsBetweenSubs.Value, Configs.subsHowManyForce.Value, e => ForcableBySub[e].Value);
        }

        private void OnRaid(string user, int viewers)
        {
            if (Configs.logOtherMessages.Value) Log.LogInfo($"{user} raided with {viewers} viewers");

            // The viewer count is only logged; it does not affect the choice.
            Force(user, "raid", Configs.raidEventAllowed.Value ? null : "raid events are off",
                Configs.secondsBetweenRaids.Value, Configs.raidHowManyForce.Value, e => ForcableByRaid[e].Value);
        }

        /// <summary>
        /// The path shared by all sources. refusal is the source's own check, null when it passed. The first check
        /// that fails refuses; otherwise up to howMany eligible events are picked at random and forced.
        /// </summary>
        private void Force(string user, string source, string refusal, float sourceCooldown, int howMany, Func<string, bool> forcable)
        {
            // The shared list, mutated in place below, so every source counts toward the same
            // maximum.
            var forced = EventManager.forcedEvents;
            // A source refusal skips the shared checks. Otherwise the first failing check names
            // the reason, in this order: user lists, global, per user, per source, maximum.
            refusal ??= !Passes(user, Configs.blockedUsernames.Value, Configs.blocklistIsAllow.Value) ? "the user is blocked"
                : CoolingDown(lastForced, Configs.globalCooldown.Value) ? "global cooldown"
                : CoolingDown(lastByUser.TryGetValue(user, out var u) ? u : null, Configs.perUserCooldown.Value) ? "per user cooldown"
                : CoolingDown(lastBySource.TryGetValue(source, out var s) ? s : null, sourceCooldown) ? source + " cooldown"
                : forced.Count >= Configs.maxEventsBeforeDeny.Value ? "max forcable events reached"
                : null;

            if (refusal == null)
            {
                // Candidates are enabled, forcable by this source, allowed for this user by the
                // event's own list and, if respectForcedEventsList is on, not already forced. The
                // take is capped by the room left: howMany 3, maximum 2 and none forced gives 2.
                // The maximum check above keeps that room at 1 or more.
                var picked = EventManager.events.Where(e => Enabled[e.Name()].Value && forcable(e.Name())
                        && Passes(user, BlockedUsernames[e.Name()].Value, IsAllowList[e.Name()].Value)
                        && !(Configs.respectForcedEventsList.Value && forced.Contains(e)))
                    .OrderBy(_ => random.Next())
                    .Take(Math.Min(howMany, Configs.maxEventsBeforeDeny.Value - forced.Count))
                    .ToList();
                if (picked.Count > 0)
                {
                    // Cooldowns are stamped only when something is forced, so a refusal starts no
                    // cooldown.
                    lastForced = lastByUser[user] = lastBySource[source] = Time.time;
                    foreach (var e in picked)
                    {
                        forced.Add(e);
                        TipClientRpc(user, e.Name(), source);
                    }
                    return;
                }
                // Set when every check passed but the filter left no event, for example when all
                // of them are already forced.
                refusal = "no event can be forced";
            }

            if (Configs.logFailures.Value) Log.LogInfo($"Refused the {source} of {user}: {refusal}");
        }

        /// <summary>
        /// Names are split on commas, trimmed and compared ignoring case. The user passes when
        /// being listed matches isAllowList. With "eve, Mallory" as a block list, "mallory" is
        /// listed and refused. An empty string splits to one empty name, so an empty block list
        /// passes everyone and an empty allow list passes no one.
        /// </summary>
        private static bool Passes(string user, string usernames, bool isAllowList) =>
            usernames.Split(',').Any(name => name.Trim().Equals(user, StringComparison.OrdinalIgnoreCase)) == isAllowList;

        /// <summary>
        /// Null last (nothing accepted yet) makes the lifted subtraction null, and comparing with
        /// null is false, so no cooldown applies; a cooldown of 0 or less never applies.
        /// </summary>
        private static bool CoolingDown(float? last, float cooldown) => cooldown > 0 && Time.time - last < cooldown;

        [ClientRpc]
        private void TipClientRpc(string user, string eventName, string source)
        {
            // Each client checks its own setting, so one player can turn tips off without
            // affecting the others.
            if (!Configs.sendAsTipGUI.Value) return;
            // Enqueueing and reading showingTips under one lock means a tip arriving as ShowTips
            // finds the queue empty either gets dequeued by it or starts a new run.
            lock (tips)
            {
                tips.Enqueue(($"{user} forced {eventName}", "by " + source));
                if (showingTips) return;
                showingTips = true;
            }
            StartCoroutine(ShowTips());
        }

        private IEnumerator ShowTips()
        {
            while (true)
            {
                (string header, string body) tip;
                lock (tips)
                {
                    if (tips.Count == 0)
                    {
                        // Cleared under the same lock that saw the queue empty, so the next RPC
                        // starts a fresh run.
                        showingTips = false;
                        yield break;
                    }
                    tip = tips.Dequeue();
                }
                HUDManager.Instance.DisplayTip(tip.header, tip.body);
                // The wait is read again before each tip, so a changed setting applies from the
                // next one.
                yield return new WaitForSeconds(Configs.timeWaitTips.Value);
            }
        }
    }
}
