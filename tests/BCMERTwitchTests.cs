/*
 * End-to-end xUnit tests. Each Twitch event is written as a text line, such as "sub alice" or
 * "cheer bob 500", and fed through ChatConnection.Read. The tests then check
 * EventManager.forcedEvents and the console text captured in log. The shared Manager instance
 * keeps its cooldown stamps from test to test, while the constructor resets settings and the
 * forced list.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using BCMERTwitch;
using BCMERTwitch.Manager;
using BepInEx;
using BrutalCompanyMinus.Minus;
using TwitchChatAPI.Parser.Command;
using Xunit;

// The plug-in is loaded once, by the example's start, for all tests; each test begins from default settings
// with its cooldowns off and no forced events.
public class BCMERTwitchTests
{
    /// <summary>
    /// Collects all console output, stub logs and tips alike, across every test; it is never
    /// cleared.
    /// </summary>
    private static readonly StringWriter log = new();
    /// <summary>
    /// Taken right after loading, before any test constructor deletes and regenerates the folder.
    /// </summary>
    private static readonly string loadedSettings;

    static BCMERTwitchTests()
    {
        // Redirected before loading, so the load messages land in log.
        Console.SetOut(log);
        // Any read from standard input meets end of input at once instead of waiting.
        Console.SetIn(new StringReader(""));
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Assembly.Load("example").EntryPoint.Invoke(null, new object[] { new[] { "Hell", "Bounty", "Meteors" } });
        loadedSettings = File.ReadAllText(Path.Combine(Paths.ConfigPath, "BCMERTwitch", "General_Settings.cfg"));
    }

    public BCMERTwitchTests()
    {
        // Deleting the folder makes GenerateConfig write defaults, instead of reading values a
        // previous test saved, such as "Minimum Bits Needed = 100".
        Directory.Delete(Path.Combine(Paths.ConfigPath, "BCMERTwitch"), true);
        Configs.GenerateConfig();
        Configs.generateBCMERConfig();
        // Zero cooldowns let consecutive lines in one Chat call each be accepted; a zero tip wait
        // keeps tips from lingering.
        foreach (var seconds in new[] { Configs.globalCooldown, Configs.perUserCooldown, Configs.secondsBetweenSubs,
                     Configs.secondsBetweenRaids, Configs.secondsBetweenBits, Configs.secondsBetweenChat, Configs.timeWaitTips })
            seconds.Value = 0;
        EventManager.forcedEvents.Clear();
    }

    /// <summary>
    /// Each line of the string is one event, handled in order.
    /// </summary>
    private static void Chat(string lines) => ChatConnection.Read(new StringReader(lines));

    private static string Log()
    {
        // Console.Out is the synchronized wrapper SetOut installs, whose writes lock on that same
        // object, so this keeps the tip thread from writing mid-read.
        lock (Console.Out) return log.ToString();
    }

    private static string[] Forced() => EventManager.forcedEvents.Select(e => e.Name()).ToArray();

    [Fact]
    public void LoadingWritesTheSettingsMakesTheManagerPrefabAndLogs()
    {
        // 8 per-event settings for 3 events give the 24 entries in Event_Settings.cfg.
        Assert.Equal(25, Regex.Matches(loadedSettings, " = ").Count);
        Assert.Contains("Chat Prefix = !bcmer", loadedSettings);
        Assert.Equal(24, Regex.Matches(File.ReadAllText(Path.Combine(Paths.ConfigPath, "BCMERTwitch", "Event_Settings.cfg")), " = ").Count);
        Assert.Equal("BCMERTwitch_Net", Plugin.ManagerNet.name);
        Assert.NotNull(Plugin.ManagerNet.GetComponent<Manager>());
        Assert.Contains("BCMERTwitch 0.0.3 is done patching.", Log());
    }

    [Fact]
    public void AValueEditedInTheFileWinsOnTheNextStart()
    {
        var path = Path.Combine(Paths.ConfigPath, "BCMERTwitch", "General_Settings.cfg");
        // The edited value is read on the next GenerateConfig and written back unchanged.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Minimum Bits Needed = 0", "Minimum Bits Needed = 100"));
        Configs.GenerateConfig();
        Assert.Equal(100, Configs.minimumBitsNeeded.Value);
        Assert.Contains("Minimum Bits Needed = 100", File.ReadAllText(path));
    }

    [Fact]
    public void CompatibilityAnswersForALoadedAndAnAbsentMod()
    {
        Assert.Same(typeof(Plugin).Assembly, Compatibility.GetAssembly(Plugin.GUID));
        Assert.Null(Compatibility.GetAssembly("absent"));
        Assert.True(Compatibility.IsModPresent(Plugin.GUID));
        Assert.False(Compatibility.IsModPresent("absent"));
        Assert.True(Plugin.IsModLoaded(Plugin.GUID));
        Assert.False(Plugin.IsModLoaded("absent"));
    }

    [Theory]
    [InlineData("sub alice")]
    [InlineData("raid alice 10")]
    [InlineData("cheer alice 50 hi")]
    [InlineData("message alice !BCMER hi")]
    public void EachSourceForcesAnEvent(string line)
    {
        // With default settings, each accepted line forces exactly one event.
        Chat(line);
        Assert.Single(EventManager.forcedEvents);
    }

    [Fact]
    public void PlainMessagesDisabledSourcesAndEventsForceNothing()
    {
        // Without the prefix nothing is logged as a refusal, so "of bob" must not appear.
        Chat("message bob hello");
        Configs.subEventAllowed.Value = false;
        Configs.chatEventAllowed.Value = false;
        Chat("sub alice\nmessage alice !bcmer");
        Assert.Empty(EventManager.forcedEvents);
        Assert.DoesNotContain("of bob", Log());
        Assert.Contains("Refused the chat of alice: chat events are off", Log());

        // Three are asked for, but Hell is disabled and Bounty is not forcable by raids, so only
        // Meteors remains.
        Configs.raidHowManyForce.Value = 3;
        Manager.Enabled["Hell"].Value = false;
        Manager.ForcableByRaid["Bounty"].Value = false;
        Chat("raid alice 5");
        Assert.Equal(new[] { "Meteors" }, Forced());
    }

    [Fact]
    public void BlockAndAllowLists()
    {
        Configs.blockedUsernames.Value = "eve, Mallory";
        Chat("sub mallory");
        Assert.Empty(EventManager.forcedEvents);
        Assert.Contains("Refused the sub of mallory: the user is blocked", Log());
        // Flipped to an allow list, bob is refused and mallory is accepted.
        Configs.blocklistIsAllow.Value = true;
        Chat("sub bob\nsub mallory");
        Assert.Single(EventManager.forcedEvents);

        EventManager.forcedEvents.Clear();
        Configs.blockedUsernames.Value = "";
        Configs.blocklistIsAllow.Value = false;
        Configs.subsHowManyForce.Value = 3;
        Manager.BlockedUsernames["Hell"].Value = "alice";
        Manager.BlockedUsernames["Bounty"].Value = "bob";
        Manager.IsAllowList["Bounty"].Value = true;
        // Alice is blocked from Hell, and Bounty allows only bob, so she gets Meteors. Bob then
        // gets Hell and Bounty in random order, sorted here, with Meteors skipped because it is
        // already forced.
        Chat("sub alice");
        Assert.Equal(new[] { "Meteors" }, Forced());
        Chat("sub bob");
        Assert.Equal(new[] { "Bounty", "Hell" }, Forced().Skip(1).Order());
    }

    [Fact]
    public void EachCooldownRefusesUntilItRunsOut()
    {
        // Lets the three events be forced again in this test.
        Configs.respectForcedEventsList.Value = false;
        Configs.globalCooldown.Value = 0.5f;
        // Lets any stamp left on the manager by earlier tests run out first.
        Thread.Sleep(600);
        Chat("sub alice\nraid bob 5");
        Assert.Single(EventManager.forcedEvents);
        Assert.Contains("Refused the raid of bob: global cooldown", Log());
        Thread.Sleep(600);
        Chat("raid bob 5");
        Assert.Equal(2, EventManager.forcedEvents.Count);

        Configs.globalCooldown.Value = 0;
        Configs.perUserCooldown.Value = 0.5f;
        // Bob was stamped by his raid just before, so he is refused; carol is accepted.
        Chat("sub bob\nsub carol");
        Assert.Contains("Refused the sub of bob: per user cooldown", Log());
        Configs.perUserCooldown.Value = 0;
        Configs.secondsBetweenSubs.Value = 0.5f;
        // Carol's sub stamped the sub source, so dave's sub is refused and his raid is accepted.
        Chat("sub dave\nraid dave 5");
        Assert.Contains("Refused the sub of dave: sub cooldown", Log());
        Assert.Equal(4, EventManager.forcedEvents.Count);
    }

    [Fact]
    public void BitsBelowTheMinimumOrAnEventsOwnPriceAreRefused()
    {
        Configs.minimumBitsNeeded.Value = 100;
        Chat("cheer bob 50");
        Assert.Contains("Refused the bits of bob: 50 bits are below the minimum of 100", Log());
        Manager.BitsRequiredToForce["Hell"].Value = 500;
        Manager.ForcableByBits["Bounty"].Value = false;
        Manager.ForcableByBits["Meteors"].Value = false;
        // 100 passes the minimum, but Hell costs 500 and the others are off, so nothing is forced.
        Chat("cheer bob 100");
        Assert.Empty(EventManager.forcedEvents);
        Chat("cheer bob 500");
        Assert.Equal(new[] { "Hell" }, Forced());
    }

    [Fact]
    public void MaxEventsAndTheForcedList()
    {
        Configs.subsHowManyForce.Value = 3;
        Configs.maxEventsBeforeDeny.Value = 2;
        // Alice gets min(3, 2 - 0) = 2 events, and bob meets the maximum.
        Chat("sub alice\nsub bob");
        Assert.Equal(2, EventManager.forcedEvents.Count);
        Assert.Contains("Refused the sub of bob: max forcable events reached", Log());

        Configs.maxEventsBeforeDeny.Value = int.MaxValue;
        // Carol gets the one event not yet forced, leaving none for dave.
        Chat("sub carol\nsub dave");
        Assert.Equal(3, Forced().Distinct().Count());
        Assert.Contains("Refused the sub of dave: no event can be forced", Log());
        Configs.respectForcedEventsList.Value = false;
        // With the list ignored, erin gets all three again.
        Chat("sub erin");
        Assert.Equal(6, EventManager.forcedEvents.Count);
    }

    [Fact]
    public void TipsShowEachForcedEventInOrderOrNotAtAll()
    {
        Configs.timeWaitTips.Value = 0.05f;
        Configs.subsHowManyForce.Value = 3;
        Chat("sub tipper");
        // Tips come from another thread 0.05 s apart, so wait up to 5 s for all three.
        Assert.True(SpinWait.SpinUntil(() => Regex.Matches(Log(), @"\[Tip\] tipper").Count == 3, 5000));
        // Tips follow the order in which Force added the events.
        Assert.Equal(Forced().Select(name => $"[Tip] tipper forced {name}: by sub"),
            Regex.Matches(Log(), @"\[Tip\] tipper.*").Select(m => m.Value));

        Configs.sendAsTipGUI.Value = false;
        EventManager.forcedEvents.Clear();
        // The RPC returns before queueing, and the sleep gives a tip time to appear if one were
        // sent.
        Chat("sub quiet");
        Thread.Sleep(200);
        Assert.NotEmpty(EventManager.forcedEvents);
        Assert.DoesNotContain("[Tip] quiet", Log());
    }
}
