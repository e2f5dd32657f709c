using System.Collections.Generic;
using ThirdEyeBonelabMod.Bots;

namespace DoppelNames {
    internal static class DoppelHook {
        public static void Prefix(ref IEnumerable<Bot> __0) {
            // Leaves the argument untouched when no bots are hidden or the sequence is null.
            if (Mod.HiddenBots.Count == 0 || __0 == null) return;

            // Check if any are hidden (avoid allocation when nothing to filter)
            bool hasHidden = false;
            // This first pass only checks for a hidden bot, so the list is built only when
            // filtering changes something.
            foreach (var bot in __0)
                if (Mod.HiddenBots.Contains(bot)) { hasHidden = true; break; }
            if (!hasHidden) return;

            var filtered = new List<Bot>();
            foreach (var bot in __0)
                if (!Mod.HiddenBots.Contains(bot)) filtered.Add(bot);
            // Because the parameter is ref, the caller gets the filtered list: A, B, C with B
            // hidden becomes A, C.
            __0 = filtered;
        }
    }
}
