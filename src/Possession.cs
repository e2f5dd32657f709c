using System;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;

namespace DoppelNames;

/// <summary>
/// Swapping places with a clone. The rig manager's teleport method is found by
/// reflection: a method named "Teleport" whose first parameter is a Vector3,
/// the overload with the fewest parameters first. It is looked up again on every
/// swap, and the first success is logged so the overload in use shows in a report.
/// When none is found, methods with similar names are logged instead.
/// </summary>
internal static class Possession
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static
        | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Set only on success, so a type without Teleport keeps warning on every swap, while the
    /// chosen overload is logged once.
    /// </summary>
    private static bool _loggedMethod;

    public static bool Swap(object botRig, out string message)
    {
        object? own = null;
        try { own = BoneLib.Player.RigManager; }
        catch { }
        if (own == null)
        {
            message = "Could not find your own rig.";
            return false;
        }

        var ownRoot = own as Component;
        var botRoot = botRig as Component;
        if (ownRoot == null || botRoot == null)
        {
            message = "Could not read the rig positions.";
            return false;
        }

        // Positions are read before either teleport, so the second call still gets the player's
        // old position.
        var ownPosition = ownRoot.transform.position;
        var botPosition = botRoot.transform.position;

        var method = FindTeleport(own.GetType());
        if (method == null)
        {
            message = "No teleport function found (see the MelonLoader log).";
            return false;
        }

        try
        {
            Call(method, own, botPosition);
            // Both rigs are moved with the method found on the player's rig type; if it is an
            // instance method, the bot rig must accept it or Invoke throws, and by then the player
            // has already moved.
            Call(method, botRig, ownPosition);
        }
        catch (Exception ex)
        {
            // Invoke wraps errors thrown inside the target, so the inner message is the useful
            // one.
            MelonLogger.Warning("DoppelNames: possession failed: "
                + (ex.InnerException?.Message ?? ex.Message));
            message = "The swap failed (see the MelonLoader log).";
            return false;
        }

        message = "ok";
        return true;
    }

    internal static MethodInfo? FindTeleport(Type rigType)
    {
        var candidates = rigType.GetMethods(Any)
            .Where(m => m.Name == "Teleport"
                && m.GetParameters().Length > 0
                && m.GetParameters()[0].ParameterType == typeof(Vector3))
            .OrderBy(m => m.GetParameters().Length);   // the simplest overload wins

        var best = candidates.FirstOrDefault();
        if (best == null)
        {
            // The name filter runs on the whole signature string, so a method whose parameter
            // type has "Position" in its name also matches.
            var names = rigType.GetMethods(Any)
                .Select(m => m.Name + "(" + string.Join(", ",
                    m.GetParameters().Select(p => p.ParameterType.Name)) + ")")
                .Where(n => n.IndexOf("elep", StringComparison.OrdinalIgnoreCase) >= 0
                         || n.IndexOf("Warp", StringComparison.OrdinalIgnoreCase) >= 0
                         || n.IndexOf("Position", StringComparison.OrdinalIgnoreCase) >= 0)
                .Distinct()
                .ToArray();
            MelonLogger.Warning("DoppelNames: no Teleport(Vector3, ...) on " + rigType.FullName
                + ". Similar methods: " + string.Join("; ", names));
        }
        else if (!_loggedMethod)
        {
            _loggedMethod = true;
            MelonLogger.Msg("DoppelNames: possession will use " + best.Name + "("
                + string.Join(", ", best.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)) + ")");
        }
        return best;
    }

    internal static void Call(MethodInfo method, object rig, Vector3 position)
    {
        var parameters = method.GetParameters();
        var args = new object?[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var type = parameters[i].ParameterType;
            // Every candidate takes the position first, so slot 0 is always the target.
            if (i == 0) { args[i] = position; continue; }
            // A bool is set to true even when it has its own default; only non-bool parameters
            // fall back to their declared default.
            if (type == typeof(bool)) { args[i] = true; continue; }
            if (parameters[i].HasDefaultValue) { args[i] = parameters[i].DefaultValue; continue; }
            // Any remaining value type gets its zero value and any reference type gets null.
            args[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        method.Invoke(method.IsStatic ? null : rig, args);
    }
}
