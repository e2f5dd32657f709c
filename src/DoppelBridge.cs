using System;
using System.Linq;
using System.Reflection;
using MelonLoader;

namespace DoppelNames;

/// <summary>
/// Doppel is reached only by name: its assembly is looked up among the loaded ones, and a public
/// static method with the wanted name and argument count is found on any of its types. A build of
/// Doppel that renames or drops a method then costs a warning in the log, not a crash at load.
/// </summary>
internal static class DoppelBridge
{
    private static Assembly? Doppel => AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(a => a.GetName().Name == "Doppel");

    public static bool Available => Doppel != null;

    /// <summary>
    /// True when the method ran and did not return false; a void method counts as success.
    /// </summary>
    public static bool Call(string method, params object?[] args)
        => Invoke(method, args, out var result) && result is not false;

    /// <summary>
    /// What the method returned, or null when it is missing or threw (FindBot's answer).
    /// </summary>
    public static object? Get(string method, params object?[] args)
        => Invoke(method, args, out var result) ? result : null;

    private static bool Invoke(string method, object?[] args, out object? result)
    {
        result = null;
        var methods = (Doppel?.GetTypes() ?? Type.EmptyTypes)
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .ToArray();
        try
        {
            var found = methods.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException("Doppel has no " + method + " with " + args.Length + " argument(s)");
            result = found.Invoke(null, args);
            return true;
        }
        catch (Exception ex)
        {
            // Invoke wraps errors thrown inside Doppel, so the inner message is the useful one.
            MelonLogger.Warning("DoppelNames: " + method + " failed: " + (ex.InnerException?.Message ?? ex.Message)
                + ". Doppel's methods: " + string.Join(", ", methods.Select(m => m.Name).Distinct()));
            return false;
        }
    }
}
