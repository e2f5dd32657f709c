using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Warehouse;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using LabFusion.UI.Popups;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(DoppelNames.Mod), "DoppelNames", "1.0.0", "DoppelNames")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace DoppelNames;

/// <summary>
/// Keeps the bots by name. A name is scheduled, then waits for Doppel to report its bot, then is
/// live, and when Doppel no longer finds it, it is lost until it comes back or is forgotten.
/// </summary>
public class Mod : MelonMod
{
    /// <summary>Seconds a lost bot waits before Keep bots alive spawns it again.</summary>
    private const float RespawnDelay = 5f;

    private static readonly string[] SillyJoins = { "crawled out of the void", "is here. Hide the snacks.", "joined (definitely a real person)" };
    private static readonly string[] SillyLeaves = { "rage quit", "went to touch grass", "was never here" };

    private readonly Dictionary<string, float> _scheduled = new();
    private readonly HashSet<string> _waiting = new();
    private readonly HashSet<string> _live = new();
    private readonly Dictionary<string, float> _lost = new();
    private readonly Dictionary<string, GameObject> _tags = new();
    private readonly Dictionary<string, string> _clones = new();
    private readonly Dictionary<string, (byte Player, int Side)> _attacks = new();
    private int _population;
    private bool _showNameTags = true;

    public static Mod? Instance { get; private set; }

    public bool KeepAlive { get; set; }
    public bool ShowPopups { get; set; } = true;
    public bool SillyMessages { get; set; }

    /// <summary>Shows or hides the tags that are there; bots that arrive later follow it too.</summary>
    public bool ShowNameTags
    {
        get => _showNameTags;
        set
        {
            _showNameTags = value;
            foreach (var tag in _tags.Values) tag.SetActive(value);
        }
    }

    public override void OnInitializeMelon()
    {
        Instance = this;
        try
        {
            HostMenu.Init();
        }
        catch (Exception e)
        {
            MelonLogger.Warning("DoppelNames: BoneMenu could not be set up (is BoneLib installed?): " + e.Message);
        }
    }

    public override void OnUpdate()
    {
        SpawnDue(_scheduled, Time.time);

        foreach (var name in _waiting.ToList())
            if (DoppelBridge.Get("FindBot", name) is RigManager rig) Arrive(name, rig);

        foreach (var name in _live.ToList())
            if (DoppelBridge.Get("FindBot", name) == null) Lose(name);

        if (KeepAlive) SpawnDue(_lost, Time.time);

        // Lost bots don't count, so the population replaces them with new names.
        if (_population > 0 && NetworkInfo.IsHost && DoppelBridge.Available)
            for (int n = _scheduled.Count + _waiting.Count + _live.Count; n < _population; n++)
                Schedule(BotNames.Next(IsNameTaken), 0f);
    }

    public void Schedule(string name, float delay) => _scheduled[name] = Time.time + delay;

    public void ExpectSpawn(string name) => _waiting.Add(name);

    public void ExpectClone(string name, string avatar) => _clones[name] = avatar;

    public void ExpectAttack(string name, byte smallId, int index) => _attacks[name] = (smallId, index);

    public bool IsNameTaken(string name) => _scheduled.ContainsKey(name) || _waiting.Contains(name)
        || _live.Contains(name) || _lost.ContainsKey(name);

    public List<string> BotList() => _live.ToList();

    public void SetPopulation(int count) => _population = count;

    public int RespawnNow()
    {
        int count = _lost.Count;
        SpawnDue(_lost, float.MaxValue);
        return count;
    }

    public string DescribeBots() => _live.Count + _lost.Count == 0 ? "No bots yet."
        : "Live: " + string.Join(", ", _live.Select(name => name + Source(name)).DefaultIfEmpty("none"))
            + ". Lost: " + string.Join(", ", _lost.Keys.DefaultIfEmpty("none")) + ".";

    /// <summary>
    /// Forgets every name and expectation once Doppel has removed the bots, so none counts as lost.
    /// </summary>
    public void ForgetAllBots()
    {
        _scheduled.Clear();
        _waiting.Clear();
        _live.Clear();
        _lost.Clear();
        _tags.Clear();
        _clones.Clear();
        _attacks.Clear();
    }

    // The prank is the pop-up itself, so it shows even while join/leave pop-ups are off.
    public void FakeJoin() => Announce(BotNames.Next(IsNameTaken), true);

    public void FakeLeave() => Announce(BotNames.Next(IsNameTaken), false);

    public void StopAttacks()
    {
        foreach (var name in _attacks.Keys) DoppelBridge.Call("SetTarget", name, null);
        _attacks.Clear();
    }

    /// <summary>
    /// Swaps places with the named live bot, or with a random one when the name is null.
    /// </summary>
    public bool Possess(string? botName, out string message)
    {
        botName ??= _live.OrderBy(_ => Random.Shared.Next()).FirstOrDefault();
        var rig = botName is null ? null : DoppelBridge.Get("FindBot", botName);
        if (rig is null)
        {
            message = botName is null ? "No bots to possess. Spawn one first." : botName + " is gone.";
            return false;
        }

        if (!Possession.Swap(rig, out message)) return false;
        message = "You swapped places with " + botName + ".";
        return true;
    }

    /// <summary>Spawns the names that are due by then, and drops them from the list.</summary>
    private static void SpawnDue(Dictionary<string, float> names, float until)
    {
        foreach (var name in names.Where(n => n.Value <= until).Select(n => n.Key).ToList())
        {
            names.Remove(name);
            HostMenu.SpawnNamed(name);
        }
    }

    private void Arrive(string name, RigManager rig)
    {
        _waiting.Remove(name);
        _live.Add(name);

        var tag = new GameObject(name + " name tag");
        tag.AddComponent<TextMesh>().text = name;
        tag.transform.SetParent(rig.transform);
        tag.SetActive(ShowNameTags);
        _tags[name] = tag;

        if (_clones.TryGetValue(name, out var avatar)) rig.SwapAvatarCrate(new Barcode(avatar));
        if (_attacks.TryGetValue(name, out var attack)) Attack(name, rig, attack.Player, attack.Side);
        if (ShowPopups) Announce(name, true);
    }

    private void Lose(string name)
    {
        _live.Remove(name);
        _tags.Remove(name);
        _lost[name] = Time.time + RespawnDelay;
        if (ShowPopups) Announce(name, false);
    }

    /// <summary>
    /// Points the bot at the player's rig and puts it on side 0 to 3 of them (east, west, north,
    /// south), so four attackers surround their target.
    /// </summary>
    private static void Attack(string name, RigManager bot, byte player, int side)
    {
        if (!NetworkPlayerManager.TryGetPlayer(player, out var network) || network?.RigRefs?.RigManager is not { } target)
            return;

        DoppelBridge.Call("SetTarget", name, target);
        var sides = new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) };
        var teleport = Possession.FindTeleport(bot.GetType());
        if (teleport != null) Possession.Call(teleport, bot, target.transform.position + sides[side % 4] * 2f);
    }

    private string Source(string name)
    {
        if (_attacks.TryGetValue(name, out var attack))
            return " (after " + (PlayerIDManager.PlayerIDs.FirstOrDefault(p => p.SmallID == attack.Player)
                ?.Metadata.Username.GetValue() ?? "player " + attack.Player) + ")";
        return _clones.TryGetValue(name, out var avatar) ? " (clone in " + avatar + ")" : "";
    }

    private void Announce(string name, bool joined)
    {
        var lines = joined ? SillyJoins : SillyLeaves;
        string text = SillyMessages ? lines[Random.Shared.Next(lines.Length)] : joined ? "joined" : "left";
        HostMenu.Toast(joined ? "Player joined" : "Player left", name + " " + text, NotificationType.INFORMATION);
    }
}
