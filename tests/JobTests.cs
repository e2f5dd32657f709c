/*
 * Drives the mod end to end through the example's Host: each test starts a fresh world, presses
 * BoneMenu elements by label, advances game time in 0.1 s frames that call OnUpdate, and checks
 * Doppel's bot dictionary and the pop-ups sent. All of that state is static, so the tests cannot
 * run in parallel.
 */
using System.Linq;
using BoneLib.BoneMenu;
using LabFusion.Entities;
using LabFusion.Player;
using LabFusion.UI.Popups;
using UnityEngine;
using Xunit;
using static ThirdEyeBonelabMod.Bots.BotManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DoppelNames.Tests;

/// <summary>
/// Each job as a user runs it: the example's host loads the mod, and the tests press BoneMenu.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test begins here: You as id 0 at the origin,
    /// Alice as id 1 at x 10, Bob as id 2 at x 20.
    /// </summary>
    public JobTests() => Start(true, "Alice", "Bob");

    private static string Said => Notifier.Sent.Last().Message;
    private static Vector3 You => BoneLib.Player.RigManager.transform.position;

    private static void Start(bool host, params string[] players)
    {
        Host.Start(host, players);
        Press("Doppel with Fusion");
    }

    /// <summary>
    /// Matches by the start of Name, which leaves out a setting's value, so "Spawn 3" finds "Spawn
    /// 3 bots".
    /// </summary>
    private static Element Find(string label) => Menu.CurrentPage.Elements.First(e => e.Name.StartsWith(label));

    /// <summary>
    /// Each label is pressed on whatever page is current, so pressing a page link moves the
    /// following labels onto that page.
    /// </summary>
    private static void Press(params string[] labels)
    {
        foreach (var label in labels) Find(label).Press();
    }

    private static void Back() => Menu.OpenPage(Menu.CurrentPage.Parent);

    /// <summary>
    /// Runs frames of 0.1 s until the given time has passed; float sums can add one frame more.
    /// </summary>
    private static void Run(float seconds)
    {
        for (float end = Time.time + seconds; Time.time < end;)
        {
            Time.time += 0.1f;
            Host.Mod.OnUpdate();
        }
    }

    private static Vector3 At(string bot) => Bots[bot].Rig.transform.position;
    private static bool Shown(string title) => Notifier.Sent.Any(n => n.Title == title);

    /// <summary>
    /// Deleting the bot in Doppel is how a bot dies here; the frames after it let the mod see
    /// FindBot fail and mark the bot lost.
    /// </summary>
    private static string Lose(string name = null)
    {
        name ??= Bots.Keys.First();
        Bots.Remove(name);
        Run(0.2f);
        return name;
    }

    /// <summary>
    /// The frames move the name from waiting to live, where it gets its tag and its join pop-up.
    /// </summary>
    private static void Spawn(string label = "Spawn Bot")
    {
        Press(label);
        Run(0.2f);
    }

    private static string SpawnAndLose()
    {
        Spawn();
        return Lose();
    }

    [Fact]
    public void StartPutsTheMenuOnBoneMenusRoot()
    {
        Assert.Equal("Doppel with Fusion", Page.Root.Elements.Single().Name);
        Assert.Equal(12, Menu.CurrentPage.Elements.Count);
        Press("Fun stuff");
        Assert.Equal(10, Menu.CurrentPage.Elements.Count);
    }

    [Fact]
    public void SpawnBotArrivesWithJoinPopupAndNameTag()
    {
        Press("Spawn Bot");
        var name = Bots.Keys.Single();
        // The bot exists in Doppel at once, but the join pop-up waits until the next OnUpdate
        // finds it.
        Assert.Equal(("Bot spawned", name), (Notifier.Sent.Last().Title, Said));
        Run(0.2f);
        Assert.Equal(name + " joined", Said);
        var tag = Bots[name].Rig.transform.children.Single().gameObject;
        Assert.True(tag.activeSelf);
        Assert.Equal(name, tag.GetComponent<TextMesh>().text);
    }

    [Fact]
    public void SpawnThreeGivesThreeNames()
    {
        Press("Spawn 3 bots");
        Assert.Equal(3, Bots.Count);
    }

    [Fact]
    public void AttackSendsFourHussersHalfASecondApartToFourSidesOfThePlayer()
    {
        Press("Attack player", "Bob");
        Run(0.2f);
        Assert.Single(Bots);
        Run(1.5f);
        Assert.All(Bots.Values, bot => Assert.Equal("Bob", bot.Target.gameObject.name));
        // Bob stands at (20, 0, 0), and each Husser lands 2 units off along +x, -x, +z and -z in
        // spawn order.
        Vector3[] sides = { new(22, 0, 0), new(18, 0, 0), new(20, 0, 2), new(20, 0, -2) };
        Assert.Equal(sides, Enumerable.Range(1, 4).Select(i => At("Husser " + i)));
    }

    [Fact]
    public void StopAttackClearsTargetsAndHussersStillToComeGetNone()
    {
        Press("Attack player", "Alice");
        // Stop attack comes while Hussers are still to come; those still spawn, four in all, but
        // with no target because the attack list was cleared.
        Run(0.7f);
        Back();
        Press("Stop attack");
        Run(1.5f);
        Assert.Equal(4, Bots.Count);
        Assert.All(Bots.Values, bot => Assert.Null(bot.Target));
    }

    [Fact]
    public void DoppelAPlayerAsksFirst()
    {
        // No returns to the main page, which is why Doppel a player is pressed again.
        Press("Doppel a player", "Alice", "No", "Doppel a player", "Alice");
        Assert.Empty(Bots);
        Press("Yes");
        Assert.Equal("Doppel with Fusion", Menu.CurrentPage.Name);
        Assert.Matches("^Alice.", Bots.Keys.Single());
    }

    [Fact]
    public void ShowBotsNamesLiveAndLostBots()
    {
        var lost = SpawnAndLose();
        Spawn();
        Press("Show bots");
        Assert.Contains(Bots.Keys.Single(), Said);
        Assert.Contains("Lost: " + lost, Said);
    }

    [Fact]
    public void BringBackLostBotsNow()
    {
        // With nothing lost the button only says so; a lost bot comes back at once, with no frames
        // run.
        Press("Bring back lost bots now");
        Assert.Equal("No lost bots waiting.", Said);
        var name = SpawnAndLose();
        Press("Bring back lost bots now");
        Assert.Equal("Bringing back 1 bot(s).", Said);
        Assert.Contains(name, Bots.Keys);
    }

    [Fact]
    public void KeepBotsAliveBringsLostBotsBackAfterTheirDelay()
    {
        Press("Keep bots alive");
        SpawnAndLose();
        // The loss is seen at about 0.3 s and is due back 5 s later, so one more second finds no
        // bot and five more find it back.
        Run(1f);
        Assert.Empty(Bots);
        Run(5f);
        Assert.Single(Bots);
        Lose();
        Press("Keep bots alive");
        Run(6f);
        Assert.Empty(Bots);
    }

    [Fact]
    public void NameTagsToggleReachesTagsThereAndToCome()
    {
        Spawn();
        Press("Name tags");
        Spawn();
        // The first tag is hidden by the toggle, and the second is made hidden when its bot
        // arrives.
        Assert.All(Bots.Values, bot => Assert.False(bot.Rig.transform.children.Single().gameObject.activeSelf));
    }

    [Fact]
    public void PopupsOffBotsComeAndGoSilently()
    {
        Press("Join/leave pop-ups");
        SpawnAndLose();
        Assert.False(Shown("Player joined") || Shown("Player left"));
    }

    [Fact]
    public void BotPartyTricklesInFiveNamesOverEightSeconds()
    {
        Press("Fun stuff", "Bot party");
        Run(1f);
        Assert.Single(Bots);
        Run(8f);
        Assert.Equal(5, Bots.Count);
    }

    [Fact]
    public void DoppelEveryoneDoppelsEachOtherPlayer()
    {
        Press("Fun stuff", "Doppel everyone");
        Run(1f);
        Assert.Single(Bots);
        Run(1f);
        Assert.Equal(2, Bots.Count);
        Start(true);
        Press("Fun stuff", "Doppel everyone");
        Assert.Equal("No other players here.", Said);
    }

    [Fact]
    public void KeepNBotsAroundReplacesLostOnesUntilZero()
    {
        Press("Fun stuff", "Keep N bots");
        Run(0.2f);
        var lost = Lose();
        Run(0.2f);
        // The lost name still counts as taken, so its replacement gets a different name.
        Assert.NotEqual(lost, Bots.Keys.Single());
        // Step -1 lowers the count back to zero, so the next lost bot is not replaced.
        Find("Keep N bots").Press(-1);
        Lose();
        Assert.Empty(Bots);
    }

    [Fact]
    public void NextNamePackTakesTheNextNamesFromIt()
    {
        Press("Fun stuff", "Next name pack");
        var pack = Said;
        Back();
        Press("Spawn Bot");
        // All five names of the new pack are free, so the bot's name is one of those announced.
        Assert.Contains(Bots.Keys.Single(), pack);
    }

    [Fact]
    public void SillyMessagesReplaceThePlainJoined()
    {
        Press("Fun stuff", "Silly join/leave messages", "Prank: fake player joins");
        Assert.DoesNotMatch(" joined$", Said);
    }

    [Fact]
    public void PranksShowAPopupEvenWhilePopupsAreOffAndSpawnNobody()
    {
        Press("Join/leave pop-ups", "Fun stuff", "Prank: fake player joins", "Prank: fake player leaves");
        Assert.True(Shown("Player joined") && Shown("Player left"));
        Assert.Empty(Bots);
    }

    [Fact]
    public void PossessARandomBotSwapsPlaces()
    {
        Spawn();
        var bot = Bots.Keys.Single();
        // Doppel's spawn offset is never reset between tests, so positions are read rather than
        // assumed.
        var (you, there) = (You, At(bot));
        Press("Fun stuff", "Possess a random bot");
        Assert.Equal((there, you), (You, At(bot)));
        Assert.Contains(bot, Said);
    }

    [Fact]
    public void PossessABotSwapsWithThePickedOne()
    {
        Spawn("Spawn 3 bots");
        Press("Fun stuff", "Possess a bot...");
        var bot = Menu.CurrentPage.Elements[1].Name;
        var there = At(bot);
        Press(bot);
        Assert.Equal(there, You);
    }

    [Fact]
    public void CloneWearsThePlayersNameAndAvatar()
    {
        Press("Fun stuff", "Clone a player", "Alice");
        Run(0.2f);
        Assert.Equal(NetworkPlayerManager.Players[1].AvatarSetter.AvatarBarcode, Bots["Alice"].Rig.AvatarCrate.Barcode.ID);
    }

    [Fact]
    public void PossessCloneAndAttackSayWhenThereIsNothingToDo()
    {
        Press("Fun stuff", "Possess a random bot");
        Assert.Equal("No bots to possess. Spawn one first.", Said);
        // Ghost has a player ID but no network player, so the clone gets Ghost's name and no
        // avatar.
        PlayerIDManager.PlayerIDs.Add(new PlayerID(9, "Ghost", false));
        Press("Clone a player", "Ghost");
        Run(0.2f);
        Assert.True(Shown("Clone"));
        Assert.Null(Bots["Ghost"].Rig.AvatarCrate);
        Start(true);
        Press("Attack player");
        Assert.Equal("No other players here.", Said);
        Assert.Equal("Doppel with Fusion", Menu.CurrentPage.Name);
    }

    [Fact]
    public void RemoveAllBotsLeavesNothingToComeBack()
    {
        Spawn();
        var kept = Bots.Keys.Single();
        Bots["Broken"] = new ThirdEyeBonelabMod.Bots.Bot(null); // Doppel throws while removing
        // Removal fails, so nothing is forgotten: no Bots removed pop-up is sent, and the kept bot
        // is still listed.
        Press("Remove all bots", "Show bots");
        Assert.False(Shown("Bots removed"));
        Assert.Contains(kept, Said);
        Bots.Remove("Broken");
        Press("Keep bots alive");
        Spawn("Spawn 3 bots");
        // A removal that goes through forgets lost names as well, so Keep bots alive has nothing
        // to bring back.
        Press("Remove all bots");
        Run(6f);
        Assert.Empty(Bots);
        Press("Show bots");
        Assert.Equal("No bots yet.", Said);
    }

    [Fact]
    public void AClientIsRefusedEverySpawnAttackCloneAndRemoval()
    {
        Start(false, "Alice");
        // Fun stuff only opens a page; the other six presses here and the four below are each
        // refused, for ten Owner only pop-ups.
        Press("Spawn Bot", "Spawn 3", "Attack", "Doppel a", "Bring back", "Remove all", "Fun stuff");
        Press("Bot party", "Doppel everyone", "Keep N bots", "Clone a player");
        Run(9f);
        Assert.Empty(Bots);
        Assert.Equal(10, Notifier.Sent.Count(n => n.Title == "Owner only"));
    }
}
