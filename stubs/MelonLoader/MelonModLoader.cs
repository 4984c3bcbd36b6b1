// Stand-in of MelonLoader's own start: finds the mod through MelonInfo, gives it its logger and Harmony
// instance, applies the assembly's patches (once a process), runs the init hooks, then OnUpdate each frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelonLoader;

public sealed class MelonModLoader
{
    private static readonly HashSet<Assembly> Patched = new();

    private MelonModLoader(MelonMod mod) => Mod = mod;

    public MelonMod Mod { get; }

    public static MelonModLoader Load(Assembly assembly)
    {
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
            ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no MelonInfo attribute; not a mod.");
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        mod.HarmonyInstance = new HarmonyLib.Harmony(assembly.FullName);
        typeof(Melon<>).MakeGenericType(info.SystemType)
            .GetProperty(nameof(Melon<MelonMod>.Instance))!.SetValue(null, mod);

        if (Patched.Add(assembly))
            mod.HarmonyInstance.PatchAll(assembly);

        mod.OnInitializeMelon();
        MelonPreferences.Save();
        mod.OnLateInitializeMelon();
        return new MelonModLoader(mod);
    }

    /// <summary>One game frame.</summary>
    public void Update() => Mod.OnUpdate();
}
