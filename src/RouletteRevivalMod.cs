/*
 * Builds the mod's services once at load and drives them every frame. OnInitializeMelon creates
 * the settings, the spawner, a relocator that shares that spawner and those settings, and the HUD
 * binder. It also publishes the settings through a static property so that Harmony patches can
 * read them. OnUpdate ticks HUD binding every frame. When the mod is enabled, it then runs
 * spawning, the table lock, chat bet settlement and the relocate hotkey in that order. Each step
 * is wrapped by Guarded, so a throwing step does not stop the steps after it.
 */
using System;
using HarmonyLib;
using MelonLoader;
using RouletteRevival.ChatBetting;
using RouletteRevival.Config;
using RouletteRevival.Hud;
using RouletteRevival.Input;
using RouletteRevival.Spawning;
using RouletteRevival.TableLock;

[assembly: MelonInfo(typeof(RouletteRevival.RouletteRevivalMod), "Roulette Revival", "1.0.0", "Unknown")]

namespace RouletteRevival;

public sealed class RouletteRevivalMod : MelonMod
{
    private readonly TableLockEnforcer _tableLock = new();
    private RouletteSettings? _settings;
    private RouletteTableSpawner? _spawner;
    private TableRelocator? _relocator;
    private RouletteHudBinder? _hudBinder;
    /// <summary>
    /// Holds the text of the most recently logged failure, shared by all steps. Only an exact
    /// repeat of that last failure is suppressed, so two failures that alternate are both logged
    /// every time.
    /// </summary>
    private string? _lastError;

    /// <summary>
    /// A static copy of the settings, assigned in OnInitializeMelon, for patches that have no mod
    /// instance. It is null until initialization.
    /// </summary>
    internal static RouletteSettings? Settings { get; private set; }

    public override void OnInitializeMelon()
    {
        _settings = new RouletteSettings();
        Settings = _settings;
        _spawner = new RouletteTableSpawner();
        _relocator = new TableRelocator(_spawner, _settings);
        _hudBinder = new RouletteHudBinder();

        if (!_settings.IsRelocateKeyValid)
            LoggerInstance.Warning($"RelocateKey '{_settings.RelocateKeyText}' is not F1-F12; using F8.");

        LoggerInstance.Msg(
            "Loaded. Host a lobby to place the table; host presses " +
            $"F{_settings.RelocateFunctionKey} to move it.");
    }

    public override void OnLateInitializeMelon()
    {
        foreach (var method in HarmonyInstance.GetPatchedMethods())
            LoggerInstance.Msg($"Patched {method.DeclaringType?.Name}.{method.Name}");
    }

    public override void OnUpdate()
    {
        // All fields are assigned together in OnInitializeMelon, so this one check covers the
        // null-forgiving uses below.
        if (_settings is null)
            return;

        // This runs before the Enabled check, so HUD binding keeps ticking while the mod is
        // disabled.
        Guarded("HUD binding", _hudBinder!.Tick);

        if (!_settings.Enabled)
            return;

        Guarded("table spawning", () => _spawner!.Tick(_settings.SpawnPose));
        Guarded("table lock", () =>
        {
            // The lock is enforced only when hosting and BlockTableWithoutMod is set.
            if (_settings.BlockTableWithoutMod && RouletteTableSpawner.IsHosting)
                _tableLock.Tick();
        });
        Guarded("chat bet settlement", ChatBetService.Instance.Tick);
        Guarded("relocate hotkey", () =>
        {
            if (HotkeyReader.WasFunctionKeyPressed(_settings.RelocateFunctionKey))
                _relocator!.RelocateToLocalPlayer();
        });
    }

    private void Guarded(string step, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            // Never unwind into the game's Unity Update loop; log each distinct failure once.
            var signature = $"{step}: {ex}";
            // A failure that repeats every frame is logged only on its first frame.
            if (signature != _lastError)
            {
                LoggerInstance.Error($"Roulette Revival {step} failed: {ex}");
                _lastError = signature;
            }
        }
    }
}
