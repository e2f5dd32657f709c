// The example: DoppelNames in a console, with the host (Host.cs) playing the game around it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BoneLib.BoneMenu;
using LabFusion.Entities;
using LabFusion.Player;
using LabFusion.UI.Popups;
using ThirdEyeBonelabMod.Bots;
using UnityEngine;

// Hosts unless --client is among the arguments; every other argument names a player already on the
// server.
var mod = Host.Start(!args.Contains("--client"), args.Where(a => a != "--client").ToArray());
var typed = new ConcurrentQueue<string>();
// Console.ReadLine blocks, so a background thread fills the queue while the loop below keeps the
// game ticking; at the end of input it queues quit so the loop stops.
new Thread(() =>
{
    while (Console.ReadLine() is { } read) typed.Enqueue(read);
    typed.Enqueue("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
int shown = 0;
PrintPage();
while (true)
{
    // One frame about every 50 ms: game time follows the stopwatch, the mod updates, and at most
    // one typed line is handled per frame.
    Thread.Sleep(50);
    Time.time = (float)clock.Elapsed.TotalSeconds;
    mod.OnUpdate();
    PrintPopups();
    if (!typed.TryDequeue(out var line)) continue;
    line = line.Trim();
    if (line == "quit") break;

    // kill deletes the bot in Doppel directly; the mod sees it gone on its next OnUpdate and
    // counts it lost.
    if (line == "look") Look();
    else if (line.StartsWith("kill "))
        Console.WriteLine(BotManager.Bots.Remove(line[5..]) ? line[5..] + " is lost." : "No bot named " + line[5..]);
    else if (!Press(line)) Console.WriteLine("Type a number (N+ / N- for a number setting), back, look, kill NAME or quit.");
    else
    {
        PrintPopups();
        PrintPage();
    }
}

// shown counts the pop-ups already printed, so each one is printed once.
void PrintPopups()
{
    for (; shown < Notifier.Sent.Count; shown++)
        Console.WriteLine($"  [pop-up, {Notifier.Sent[shown].Type}] {Notifier.Sent[shown].Title}: {Notifier.Sent[shown].Message}");
}

// N presses element N counting from 1, and N- presses it with step -1; anything else returns
// false, so back on the root page falls through to the help text.
static bool Press(string line)
{
    var page = Menu.CurrentPage;
    if (line == "back" && page.Parent is not null) Menu.OpenPage(page.Parent);
    else if (int.TryParse(line.TrimEnd('+', '-'), out int n) && n >= 1 && n <= page.Elements.Count)
        page.Elements[n - 1].Press(line.EndsWith('-') ? -1 : 1);
    else return false;
    return true;
}

static void PrintPage()
{
    var page = Menu.CurrentPage;
    Console.WriteLine($"== {page.Name} ==");
    for (int i = 0; i < page.Elements.Count; i++) Console.WriteLine($"{i + 1,3}. {page.Elements[i]}");
}

static void Look()
{
    foreach (var player in PlayerIDManager.PlayerIDs)
    {
        NetworkPlayerManager.TryGetPlayer(player.SmallID, out var network);
        var rig = network.RigRefs.RigManager;
        Console.WriteLine($"player {player.Metadata.Username.GetValue()}: at {rig.transform.position}, avatar {rig.AvatarCrate?.Barcode.ID}");
    }
    foreach (var (name, bot) in BotManager.Bots)
    {
        // The name tag is the child carrying a TextMesh; a bot the mod hasn't seen arrive has
        // none.
        var tag = bot.Rig.transform.children.Select(c => c.gameObject).FirstOrDefault(g => g.GetComponent<TextMesh>() is not null);
        Console.WriteLine($"bot {name}: at {bot.Rig.transform.position}, avatar {bot.Rig.AvatarCrate?.Barcode.ID ?? "Doppel's own"}, "
            + $"target {bot.Target?.gameObject.name ?? "none"}, name tag {(tag is null ? "none" : tag.activeSelf ? "shown" : "hidden")}");
    }
}
