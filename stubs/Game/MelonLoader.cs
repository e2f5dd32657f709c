// Stand-in for the MelonLoader mod loader: the base class a mod derives from, its attributes and
// its console log. The example host plays the loader's part.
using System;

namespace MelonLoader;

public abstract class MelonMod
{
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
}

public static class MelonLogger
{
    public static void Msg(string text) => Console.WriteLine("[Msg] " + text);
    public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute(Type type, string name, string version, string author) : Attribute
{
    public Type SystemType => type;
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonGameAttribute(string developer, string game) : Attribute;
