/*
 * Creates two BepInEx config files and binds every setting the mod reads, keeping each entry in a
 * static field or in a per-event table. GenerateConfig binds the global, per-trigger and
 * notification settings, and it also creates eventsConfig. That means it must run before
 * generateBCMERConfig, which writes into eventsConfig. generateBCMERConfig walks
 * EventManager.events and binds one section per event name, storing each entry in a
 * Manager.Manager table keyed by that name. Both methods end by turning save-on-set on and saving,
 * so values set from code are written back to disk.
 */
using BepInEx;
using BepInEx.Configuration;
using BrutalCompanyMinus.Minus;
namespace BCMERTwitch
{
    public class Configs
    {
        /// <summary>
        /// Holds the general, per-trigger and notification settings; created by GenerateConfig.
        /// </summary>
        public static ConfigFile generalConfig;
        /// <summary>
        /// Created in GenerateConfig but only filled by generateBCMERConfig, one section per event.
        /// </summary>
        public static ConfigFile eventsConfig;

        /// <summary>
        /// When true, the names in blockedUsernames act as an allow list instead of a block list.
        /// </summary>
        public static ConfigEntry<bool> blocklistIsAllow;

        public static ConfigEntry<bool> subEventAllowed;
        public static ConfigEntry<bool> raidEventAllowed;
        public static ConfigEntry<bool> bitsEventAllowed;
        public static ConfigEntry<bool> chatEventAllowed;

        /// <summary>
        /// All names sit in one comma-separated string; the default is empty.
        /// </summary>
        public static ConfigEntry<string> blockedUsernames;

        public static ConfigEntry<float> globalCooldown;
        public static ConfigEntry<float> perUserCooldown;

        public static ConfigEntry<float> secondsBetweenSubs;

        public static ConfigEntry<float> secondsBetweenRaids;

        public static ConfigEntry<float> secondsBetweenBits;

        public static ConfigEntry<float> secondsBetweenChat;

        public static ConfigEntry<int> minimumBitsNeeded;

        public static ConfigEntry<int> maxEventsBeforeDeny;

        public static ConfigEntry<bool> respectForcedEventsList;

        public static ConfigEntry<string> chatPrefix;

        public static ConfigEntry<int> raidHowManyForce;
        public static ConfigEntry<int> bitsHowManyForce;
        public static ConfigEntry<int> subsHowManyForce;
        public static ConfigEntry<int> chatHowManyForce;

        public static ConfigEntry<bool> sendAsTipGUI;

        public static ConfigEntry<bool> logMessages;
        public static ConfigEntry<bool> logFailures;
        public static ConfigEntry<bool> logOtherMessages;

        public static ConfigEntry<float> timeWaitTips;

        public static void GenerateConfig()
        {
            // Both files go in a BCMERTwitch folder under the BepInEx config path; passing true
            // makes the constructor create the file at once if it does not exist yet.
            eventsConfig = new ConfigFile(Paths.ConfigPath + @"\BCMERTwitch\Event_Settings.cfg", true);
            generalConfig = new ConfigFile(Paths.ConfigPath + @"\BCMERTwitch\General_Settings.cfg", true);

            // Four switches decide whether subs, raids, bits and chat may trigger events at all;
            // all default to true.
            subEventAllowed = 
                generalConfig.Bind("General", "Allow Sub Events", 
                    true, 
                    "Should subs be allowed to trigger events?");

            raidEventAllowed = 
                generalConfig.Bind("General", "Allow Raid Events", 
                    true, 
                    "Should raids be allowed to trigger events?");

            bitsEventAllowed = 
                generalConfig.Bind("General", "Allow Bits Events", 
                    true,
                    "Should bit donation be allowed to trigger events?");

            chatEventAllowed =
                generalConfig.Bind("General", "Allow Chat Events",
                    true,
                    "Should chat messages (requires the chat prefix from config) be allowed to trigger events?");

            // The default of 0 means no global cooldown, while the per-user cooldown below
            // defaults to 2 seconds.
            globalCooldown = 
                generalConfig.Bind("General", "Global Cooldown", 0f,
                "How many seconds should be between Twitch integration features before anyone (on a global basis) can succesfully trigger BCMER events? Use 0 to disable cooldown. This is a global cooldown and takes priority over any cooldown .");

            perUserCooldown =
                generalConfig.Bind("General", "Per User Cooldown", 2f,
                "How many seconds should be between Twitch integration features before anyone (on a per-user basis) can succesfully trigger BCMER events? Use 0 to disable cooldown");

            // The default is int.MaxValue, so there is effectively no cap unless the user lowers
            // it.
            maxEventsBeforeDeny =
                generalConfig.Bind("General", "Max Forcable Events", int.MaxValue,
                "How many events can be enforced via BCMERTwitch before it denies any extra requests?");

            respectForcedEventsList =
                generalConfig.Bind("General", "Respect Forced Events List?", true,
                "This will make it respect already forced events");

            logMessages = generalConfig.Bind("General", "Log Twitch Messages?", false,
                "Should the mod log messages from users from Twitch.");

            logOtherMessages = generalConfig.Bind("General", "Log Other Twitch Events?", true,
                "Should the mod log other events such as raids, subs, etc?");

            logFailures = generalConfig.Bind("General", "Log Cooldown Messages?", true,
                "Should the mod log cooldown messages?");

            // Each trigger section pairs a cooldown in seconds with how many events one trigger
            // forces; defaults are 5 s for subs, 1 s for bits, 30 s for raids and 300 s for chat,
            // with 1 event each.
            secondsBetweenSubs = generalConfig.Bind("Subs", "Cooldown (In Seconds) Between Subs", 5f,
                "How many seconds should be between sub events? Use 0 to disable cooldown");

            // The same key is reused in the Bits, Raid and Chat sections; BepInEx scopes keys by
            // section, so these stay four separate entries.
            subsHowManyForce =
                generalConfig.Bind("Subs", "How Many BCMER Events To Force", 1,
                "How many events should be forced when someone subs?");

            secondsBetweenBits = generalConfig.Bind("Bits", "Cooldown (In Seconds) Between Bits", 1f,
                "How many seconds should be between bits events? Use 0 to disable cooldown");

            // The default of 0 lets any bits amount qualify.
            minimumBitsNeeded =
                generalConfig.Bind("Bits", "Minimum Bits Needed", 0,
                "How many bits are needed to trigger a bits event?");

            bitsHowManyForce =
                generalConfig.Bind("Bits", "How Many BCMER Events To Force", 1,
                "How many BCMER events should be forced when someone donates bits?");

            secondsBetweenRaids = generalConfig.Bind("Raid", "Cooldown (In Seconds) Between Raids", 30f,
                "How many seconds should be between raid events? Use 0 to disable cooldown");

            raidHowManyForce =
                generalConfig.Bind("Raid", "How Many BCMER Events To Force", 1,
                "How many BCMER events should be forced when someone raids?");

            secondsBetweenChat = generalConfig.Bind("Chat", "Cooldown (In Seconds) Between Messages", 300f,
                "How many seconds should be between chat events? Use 0 to disable cooldown");

            // The default prefix is !bcmer.
            chatPrefix =
                generalConfig.Bind("Chat", "Chat Prefix", "!bcmer",
                "What prefix is used for BCMER Events regardless if message detection is on or off? This is case-insensitive.");

            chatHowManyForce =
                generalConfig.Bind("Chat", "How Many BCMER Events To Force", 1,
                "How many BCMER events should be forced when someone chats? This feature only works if message detection feature is off and requires the prefix.");


            blockedUsernames = 
                generalConfig.Bind("General", "Blocked Usernames", "", 
                "List of usernames that are blocked from interacting with any features of the mod.. Comma seperated.");

            blocklistIsAllow =
                generalConfig.Bind("General", "Is Allow List", false,
                "Should the blocked usernames list as a whitelist instead?");

            sendAsTipGUI =
                generalConfig.Bind("Notifications", "Send Notification Via Tip Gui", true,
                "Should there be a GUI that pops up for each event that is redeemed?");

            // Seconds between tip popups, default 3.
            timeWaitTips =
                generalConfig.Bind("Notifications", "How long between each Tip Notification?", 3f,
                "Choose a suitable value for the time between each notification");

            // Set only after all binds, so later changes made from code save the file at once;
            // Save then writes every bound entry with its description.
            generalConfig.SaveOnConfigSet = true;
            generalConfig.Save();
        }

        /// <summary>
        /// Reads eventsConfig, so GenerateConfig must have run first; with an empty events list it
        /// binds nothing and only saves the file.
        /// </summary>
        public static void generateBCMERConfig()
        {
            // Turned off so each new per-event bind does not rewrite the file; the single Save
            // after the loop writes every section.
            eventsConfig.SaveOnConfigSet = false;

            // Sections are named by Name(), so two events with the same name would share one
            // section and its entries.
            for (var i = 0; i < EventManager.events.Count; i++)
            {
                string name = EventManager.events[i].Name();

                // Eight settings per event, each stored in a Manager.Manager table under the
                // event's name.
                Manager.Manager.Enabled[name] = eventsConfig.Bind(name, "Enabled", true,
                    "Should this event be forcable at all?");

                Manager.Manager.BlockedUsernames[name] = eventsConfig.Bind(name, "Blocked Usernames", "",
                "List of usernames that are blocked from forcing this event. Comma seperated. Global settings will take priority before this.");

                Manager.Manager.IsAllowList[name] = eventsConfig.Bind(name, "Is Allow List", false,
                    "Should the blocked usernames list as a whitelist instead? Global settings will take priority before this.");

                Manager.Manager.ForcableBySub[name] = eventsConfig.Bind(name, "Forcable By Sub", true,
                    "Should this event be forcable by users via a sub event?");

                Manager.Manager.ForcableByRaid[name] = eventsConfig.Bind(name, "Forcable By Raid", true,
                    "Should this event be forcable by users via a raid event?");

                Manager.Manager.ForcableByBits[name] = eventsConfig.Bind(name, "Forcable By Bits", true,
                    "Should this event be forcable by users via a bits event?");

                // Defaults to 0 bits for every event.
                Manager.Manager.BitsRequiredToForce[name] = eventsConfig.Bind(name, "Bits Required To Force", 0,
                "How many bits are required to force this event? Leave the number equal to or less than your global amount required to have it work at the global bits amount. Otherwise increase it.");

                Manager.Manager.ForcableByChat[name] = eventsConfig.Bind(name, "Forcable By Chat", true,
                    "Should this event be forcable by users via a chat event?");
            }

            // Save-on-set is restored only after the loop, so later changes made from code save
            // immediately.
            eventsConfig.SaveOnConfigSet = true;
            eventsConfig.Save();
        }
    }
}
