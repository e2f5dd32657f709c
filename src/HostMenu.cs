/*
 * Builds the host's BoneMenu pages for spawning and managing Doppel bots in a LabFusion session,
 * and turns each button press into a call on Mod.Instance, the DoppelBridge or both, reporting the
 * result as a pop-up toast. Most actions first pass RequireOwner, which refuses anyone not
 * hosting. Init must run before any list page opens, because those pages are created under the
 * _root and _fun pages it makes. The list pages are kept in static fields and cleared and refilled
 * on each open, so the buttons always match the current players or bots.
 */
using System;
using System.Linq;
using BoneLib.BoneMenu;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using LabFusion.UI.Popups;
using MelonLoader;
using UnityEngine;

namespace DoppelNames;

internal static class HostMenu
{
    /// <summary>
    /// Each sub-page is created once, on first use, and then reused; the list pages call RemoveAll
    /// before refilling so old buttons don't pile up.
    /// </summary>
    private static Page? _root;
    private static Page? _playerPage;
    private static Page? _confirmPage;
    private static Page? _fun;
    private static Page? _botPage;
    private static Page? _clonePage;
    private static Page? _attackPage;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Init()
    {
        _root = Page.Root.CreatePage("Doppel with Fusion", Color.cyan);
        _root.CreateFunction("Spawn Bot (random name)", Color.green, SpawnRandom);
        _root.CreateFunction("Spawn 3 bots", Color.green, SpawnThree);
        _root.CreateFunction("Attack player", Color.red, OpenAttackList);
        _root.CreateFunction("Stop attack", Color.white, StopAttack);
        _root.CreateFunction("Doppel a player...", Color.yellow, OpenPlayerList);
        _root.CreateFunction("Show bots", Color.white, ShowBots);
        _root.CreateFunction("Bring back lost bots now", Color.yellow, RespawnNow);
        // The toggle's starting state is read from the mod, and shows off when Mod.Instance isn't
        // ready yet.
        _root.CreateBool("Keep bots alive", Color.cyan, Mod.Instance is not null && Mod.Instance.KeepAlive, SetKeepAlive);
        _root.CreateBool("Name tags", Color.cyan, Mod.Instance is not null && Mod.Instance.ShowNameTags, SetNameTags);
        _root.CreateBool("Join/leave pop-ups", Color.cyan, Mod.Instance is not null && Mod.Instance.ShowPopups, SetPopups);

        _fun = _root.CreatePage("Fun stuff", Color.magenta);
        _fun.CreateFunction("Bot party (5 trickle in)", Color.green, BotParty);
        _fun.CreateFunction("Doppel everyone", Color.yellow, DoppelEveryone);
        // Starts at 0 and steps by 1 between 0 and 10; zero turns the kept-alive population off.
        _fun.CreateInt("Keep N bots around (0 = off)", Color.cyan, 0, 1, 0, 10, SetPopulation);
        _fun.CreateFunction("Next name pack", Color.white, NextPack);
        _fun.CreateBool("Silly join/leave messages", Color.cyan, Mod.Instance is not null && Mod.Instance.SillyMessages, SetSilly);
        _fun.CreateFunction("Prank: fake player joins", Color.white, PrankJoin);
        _fun.CreateFunction("Prank: fake player leaves", Color.white, PrankLeave);
        _fun.CreateFunction("Possess a random bot (swap places)", Color.red, PossessRandom);
        _fun.CreateFunction("Possess a bot...", Color.red, OpenBotList);
        _fun.CreateFunction("Clone a player (same name)...", Color.yellow, OpenCloneList);

        _root.CreateFunction("Remove all bots", Color.red, RemoveAll);
    }

    private static void BotParty()
    {
        if (!RequireOwner() || Mod.Instance is null) return;

        // Delays are i * 2 seconds, so the five bots arrive at 0, 2, 4, 6 and 8 seconds.
        for (int i = 0; i < 5; i++)
        {
            var name = BotNames.Next(n => Mod.Instance.IsNameTaken(n));
            Mod.Instance.Schedule(name, i * 2f);
        }
        Toast("Bot party", "5 bots will trickle in over the next few seconds.", Kind("Information"));
    }

    private static void DoppelEveryone()
    {
        if (!RequireOwner() || Mod.Instance is null) return;

        int count = 0;
        foreach (var player in PlayerIDManager.PlayerIDs.ToList())
        {
            if (player.IsMe) continue;
            // Falls back to the network id when the username is null, e.g. "Player 3".
            string playerName = player.Metadata.Username.GetValue() ?? $"Player {player.SmallID}";
            // The local player is skipped without counting, so other players get delays of 0, 1.5,
            // 3.0 seconds and so on, and count ends as the number of players doppelled.
            Mod.Instance.Schedule(BotNames.ForDoppelOf(playerName), count * 1.5f);
            count++;
        }
        Toast("Doppel everyone", count == 0 ? "No other players here." : $"Doppelling {count} player(s).", Kind("Information"));
    }

    private static void SetPopulation(int value)
    {
        if (Mod.Instance is null) return;
        // Setting 0 is allowed for anyone, so the feature can always be switched off; only raising
        // the count needs the host.
        if (value > 0 && !RequireOwner()) return;
        Mod.Instance.SetPopulation(value);
    }

    private static void NextPack()
    {
        Toast("Name pack", BotNames.NextPack(), Kind("Information"));
    }

    private static void SetSilly(bool value)
    {
        if (Mod.Instance is not null) Mod.Instance.SillyMessages = value;
    }

    /// <summary>
    /// The avatar a player is wearing, read from their LabFusion network player.
    /// </summary>
    private static string AvatarOf(PlayerID player)
    {
        try
        {
            // Returns null when LabFusion has no network player for that id.
            if (!NetworkPlayerManager.TryGetPlayer(player.SmallID, out var network) || network is null)
                return null;

            // The avatar setter's barcode is tried first; the rig's avatar crate is used only when
            // that is null or empty.
            string barcode = network.AvatarSetter?.AvatarBarcode;
            if (!string.IsNullOrEmpty(barcode)) return barcode;

            var rig = network.RigRefs?.RigManager;
            if (rig != null && rig.AvatarCrate != null)
                return rig.AvatarCrate.Barcode.ID;
        }
        catch (Exception e)
        {
            // Any exception is logged and the method returns null, which the caller treats the
            // same as an unknown avatar.
            MelonLogger.Warning("DoppelNames: could not read a player's avatar: " + e.Message);
        }
        return null;
    }

    private static void CloneNow(PlayerID player, string shown)
    {
        if (!RequireOwner() || Mod.Instance is null) return;

        string avatar = AvatarOf(player);
        // Without an avatar, no clone is expected and only the name is spawned.
        if (string.IsNullOrEmpty(avatar))
            Toast("Clone", "Couldn't read their avatar, so only the name is copied.", Kind("Warning"));
        else
            Mod.Instance.ExpectClone(shown, avatar);

        SpawnNamed(shown);
    }

    private static void OpenAttackList()
    {
        if (!RequireOwner()) return;

        _attackPage?.RemoveAll();
        // On the first open the ?. above does nothing and this creates the page; after that the
        // existing page is cleared and reused.
        _attackPage ??= _root!.CreatePage("Attack who?", Color.red);

        int count = 0;
        foreach (var player in PlayerIDManager.PlayerIDs.ToList())
        {
            if (player.IsMe) continue;
            string shown = player.Metadata.Username.GetValue() ?? $"Player {player.SmallID}";
            // Each iteration gets its own player and shown, so each button targets the player it
            // is labelled with.
            _attackPage.CreateFunction(shown, Color.white, () => AttackNow(player, shown));
            count++;
        }

        // With no other players the page is left empty and not opened.
        if (count == 0)
        {
            Toast("Attack", "No other players here.", Kind("Warning"));
            return;
        }

        Menu.OpenPage(_attackPage);
    }

    private static void AttackNow(PlayerID player, string shown)
    {
        if (!RequireOwner() || Mod.Instance is null) return;

        // Registers four attackers, "Husser 1" to "Husser 4", each with its index, and schedules
        // them at 0, 0.5, 1.0 and 1.5 seconds.
        for (int i = 0; i < 4; i++)
        {
            string name = "Husser " + (i + 1);
            Mod.Instance.ExpectAttack(name, player.SmallID, i);
            Mod.Instance.Schedule(name, i * 0.5f);
        }
        Toast("Attack", $"Husser 1-4 are going after {shown}.", Kind("Information"));
    }

    private static void StopAttack()
    {
        // The toast is shown even when the mod isn't ready and nothing was stopped.
        Mod.Instance?.StopAttacks();
        Toast("Attack", "The Hussers let go.", Kind("Information"));
    }

    private static void OpenCloneList()
    {
        if (!RequireOwner()) return;

        _clonePage?.RemoveAll();
        _clonePage ??= _fun!.CreatePage("Clone which player?", Color.yellow);

        foreach (var player in PlayerIDManager.PlayerIDs.ToList())
        {
            if (player.IsMe) continue;
            string shown = player.Metadata.Username.GetValue() ?? $"Player {player.SmallID}";
            _clonePage.CreateFunction(shown, Color.white, () => CloneNow(player, shown));
        }

        // Unlike the attack list, this page opens even when no other players are listed.
        Menu.OpenPage(_clonePage);
    }

    private static void PossessRandom()
    {
        // Passing null leaves the choice of bot to Mod.Possess.
        DoPossess(null);
    }

    private static void OpenBotList()
    {
        if (Mod.Instance is null) return;

        var bots = Mod.Instance.BotList();
        // An empty bot list returns before the page is touched, so the previous page keeps its old
        // buttons.
        if (bots.Count == 0)
        {
            Toast("Possession", "No bots to possess. Spawn one first.", Kind("Warning"));
            return;
        }

        _botPage?.RemoveAll();
        _botPage ??= _fun!.CreatePage("Pick a bot", Color.red);

        foreach (var name in bots)
            _botPage.CreateFunction(name, Color.white, () => DoPossess(name));
        Menu.OpenPage(_botPage);
    }

    private static void DoPossess(string botName)
    {
        if (Mod.Instance is null) return;

        // The message from Possess is shown either way; only the toast kind depends on success.
        bool ok = Mod.Instance.Possess(botName, out string message);
        Toast("Possession", message, ok ? Kind("Success") : Kind("Warning"));
    }

    private static void PrankJoin()
    {
        Mod.Instance?.FakeJoin();
    }

    private static void PrankLeave()
    {
        Mod.Instance?.FakeLeave();
    }

    private static NotificationType Kind(string name)
        => Enum.TryParse(name, true, out NotificationType type) ? type : NotificationType.INFORMATION;

    private static void SetKeepAlive(bool value)
    {
        if (Mod.Instance is not null) Mod.Instance.KeepAlive = value;
    }

    private static void SetNameTags(bool value)
    {
        if (Mod.Instance is not null) Mod.Instance.ShowNameTags = value;
    }

    private static void SetPopups(bool value)
    {
        if (Mod.Instance is not null) Mod.Instance.ShowPopups = value;
    }

    private static void SpawnThree()
    {
        if (!RequireOwner()) return;
        for (int i = 0; i < 3; i++)
            SpawnNamed(BotNames.Next(name => Mod.Instance is not null && Mod.Instance.IsNameTaken(name)));
    }

    private static void ShowBots()
    {
        string text = Mod.Instance is not null ? Mod.Instance.DescribeBots() : "Mod not ready.";
        Toast("Bots", text, Kind("Information"));
    }

    private static void RespawnNow()
    {
        if (!RequireOwner()) return;
        // n is the number of bots being brought back, or 0 when the mod isn't ready.
        int n = Mod.Instance is not null ? Mod.Instance.RespawnNow() : 0;
        Toast("Bots", n == 0 ? "No lost bots waiting." : $"Bringing back {n} bot(s).", Kind("Information"));
    }

    /// <summary>
    /// Bots only make sense on your own server, so the menu refuses
    /// everything else.
    /// </summary>
    private static bool RequireOwner()
    {
        // Every action guarded by this check returns at once on non-hosts, after this toast.
        if (NetworkInfo.IsHost) return true;
        Toast("Owner only", "You must be hosting the server (owner) to use this.", Kind("Error"));
        return false;
    }

    internal static void Toast(string title, string message, NotificationType type)
    {
        // Notifications are shown as pop-ups only and not kept in the menu's notification list.
        Notifier.Send(new Notification
        {
            Title = title,
            Message = message,
            Type = type,
            SaveToMenu = false,
            ShowPopup = true,
        });
    }

    private static void SpawnRandom()
    {
        if (!RequireOwner()) return;
        SpawnNamed(BotNames.Next(name => Mod.Instance is not null && Mod.Instance.IsNameTaken(name)));
    }

    internal static void SpawnNamed(string name)
    {
        // Without the Doppel bridge nothing is called and no spawn is expected.
        if (!DoppelBridge.Available)
        {
            Toast("Doppel missing", "Doppel.dll isn't loaded.", Kind("Error"));
            return;
        }

        // The spawn is recorded with the mod only when the Doppel call reports success.
        if (DoppelBridge.Call("SpawnBot", name))
        {
            Mod.Instance?.ExpectSpawn(name);
            Toast("Bot spawned", name, Kind("Success"));
        }
        else
        {
            Toast("Spawn failed", "See the MelonLoader log for Doppel's method list.", Kind("Error"));
        }
    }

    private static void OpenPlayerList()
    {
        if (!RequireOwner()) return;

        _playerPage?.RemoveAll();
        _playerPage ??= _root!.CreatePage("Pick a player", Color.yellow);

        foreach (var player in PlayerIDManager.PlayerIDs.ToList())
        {
            if (player.IsMe) continue;
            string shown = player.Metadata.Username.GetValue() ?? $"Player {player.SmallID}";
            // This button only opens a confirmation page; the spawn happens on "Yes".
            _playerPage.CreateFunction(shown, Color.white, () => AskDoppel(shown));
        }

        Menu.OpenPage(_playerPage);
    }

    private static void AskDoppel(string playerName)
    {
        _confirmPage?.RemoveAll();
        _confirmPage ??= _root!.CreatePage("Confirm", Color.yellow);

        // A no-op button that serves as the question label.
        _confirmPage.CreateFunction($"Doppel {playerName}?", Color.white, () => { });
        _confirmPage.CreateFunction("Yes", Color.green, () =>
        {
            // Hosting is checked again when "Yes" is pressed; either way the menu returns to the
            // root page.
            if (RequireOwner()) SpawnNamed(BotNames.ForDoppelOf(playerName));
            Menu.OpenPage(_root!);
        });
        _confirmPage.CreateFunction("No", Color.red, () => Menu.OpenPage(_root!));
        Menu.OpenPage(_confirmPage);
    }

    private static void RemoveAll()
    {
        if (!RequireOwner()) return;
        // Tracked bots are forgotten only once Doppel has removed them, so a failed call keeps them.
        if (!DoppelBridge.Call("RemoveAllBots"))
        {
            Toast("Remove failed", "See the MelonLoader log for Doppel's method list.", Kind("Error"));
            return;
        }
        Mod.Instance?.ForgetAllBots();
        Toast("Bots removed", "All Doppel bots removed.", Kind("Success"));
    }
}
