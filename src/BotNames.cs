using System;
using System.Linq;

namespace DoppelNames;

/// <summary>
/// Player-like names for bots, in small packs; one pack is current at a time.
/// </summary>
internal static class BotNames
{
    private static readonly (string Pack, string[] Names)[] Packs =
    {
        ("Gamers", new[] { "xXSniperXx", "CrateGoblin", "NoScopeNed", "BonkMaster", "LagSwitch" }),
        ("Regulars", new[] { "Dave", "Jess", "Mike_T", "Sarah", "Kev" }),
        ("Speedrunners", new[] { "FrameSkip", "ClipQueen", "WallHopper", "ResetKing", "AnyPercent" }),
    };

    private static int _current;

    /// <summary>
    /// A random name of the current pack that isn't taken; once all are, a pack name with a number.
    /// </summary>
    public static string Next(Func<string, bool> taken)
    {
        var names = Packs[_current].Names;
        var free = names.Where(n => !taken(n)).ToArray();
        if (free.Length > 0) return free[Random.Shared.Next(free.Length)];

        for (int number = 2; ; number++)
        {
            string name = names[Random.Shared.Next(names.Length)] + number;
            if (!taken(name)) return name;
        }
    }

    public static string ForDoppelOf(string player) => player + " (Doppel)";

    /// <summary>
    /// Switches to the next pack, wrapping round, and returns the text that announces it.
    /// </summary>
    public static string NextPack()
    {
        _current = (_current + 1) % Packs.Length;
        return Packs[_current].Pack + ": " + string.Join(", ", Packs[_current].Names);
    }
}
