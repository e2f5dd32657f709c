// Stand-in for the Doppel mod (Doppel.dll), whose AI bots can't be had here. A bot is a rig placed
// near the local player, with a target it goes after; it doesn't walk or fight. DoppelNames reaches
// these methods only by name; the example host reads the bots and can lose one.
using System.Collections.Generic;
using BoneLib;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace ThirdEyeBonelabMod.Bots;

public sealed class Bot(RigManager rig)
{
    public RigManager Rig => rig;
    public Component Target { get; set; }
}

public static class BotManager
{
    private static int _spawned;

    public static Dictionary<string, Bot> Bots { get; } = new();

    public static bool SpawnBot(string name)
    {
        var rig = new GameObject(name).AddComponent<RigManager>();
        var near = Player.RigManager?.transform.position ?? default;
        rig.transform.position = near + new Vector3(2 + 2 * _spawned++, 0, 3);
        Bots[name] = new Bot(rig);
        return true;
    }

    public static void RemoveAllBots()
    {
        foreach (var bot in Bots.Values) bot.Rig.gameObject.SetActive(false);
        Bots.Clear();
    }

    public static RigManager FindBot(string name) => Bots.TryGetValue(name, out var bot) ? bot.Rig : null;

    public static bool SetTarget(string name, Component target)
    {
        if (!Bots.TryGetValue(name, out var bot)) return false;
        bot.Target = target;
        return true;
    }
}
