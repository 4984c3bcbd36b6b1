// Stand-in of MelonLoader's mod base types (MelonMod, Melon<T>, MelonInfoAttribute), written from the
// mod's calls: the real MelonLoader is not served by any registry reached here.
using System;
using HarmonyLib;

namespace MelonLoader;

/// <summary>Base class of a mod: the loader gives it a logger and a Harmony instance, then calls the hooks.</summary>
public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; internal set; } = null!;

    public HarmonyLib.Harmony HarmonyInstance { get; internal set; } = null!;

    public virtual void OnInitializeMelon() { }

    public virtual void OnLateInitializeMelon() { }

    public virtual void OnUpdate() { }
}

/// <summary>The registered mod of type <typeparamref name="T"/>.</summary>
public static class Melon<T> where T : MelonMod
{
    public static T Instance { get; internal set; } = null!;

    public static MelonLogger.Instance Logger => Instance.LoggerInstance;
}

/// <summary>Names the mod type an assembly holds; the loader only loads an assembly that carries it.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author)
    {
        SystemType = type;
        Name = name;
    }

    public Type SystemType { get; }

    public string Name { get; }
}
