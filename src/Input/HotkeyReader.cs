using System;
using MelonLoader;
using UnityEngine.InputSystem;
using RouletteRevival;

namespace RouletteRevival.Input;

/// <summary>
/// Reads function keys through the new Input System when a keyboard is available there, otherwise through
/// the legacy input API. If the legacy API throws, it is not asked again.
/// </summary>
public static class HotkeyReader
{
    /// <summary>
    /// Once set, it stays set for the rest of the process.
    /// </summary>
    private static bool _legacyUnavailable;

    /// <summary>
    /// True only on the frame the key goes down. Runs on the main thread, once per frame.
    /// </summary>
    public static bool WasFunctionKeyPressed(int number)
    {
        var keyboard = Keyboard.current;
        // When the new Input System has a keyboard, the legacy API is never consulted, even for an
        // unmapped number.
        if (keyboard is not null)
        {
            var control = FunctionKeyControl(keyboard, number);
            return control is not null && control.wasPressedThisFrame;
        }

        return WasPressedLegacy(number);
    }

    private static UnityEngine.InputSystem.Controls.KeyControl? FunctionKeyControl(Keyboard keyboard, int number)
    {
        return number switch
        {
            1 => keyboard.f1Key,
            2 => keyboard.f2Key,
            3 => keyboard.f3Key,
            4 => keyboard.f4Key,
            5 => keyboard.f5Key,
            6 => keyboard.f6Key,
            7 => keyboard.f7Key,
            8 => keyboard.f8Key,
            9 => keyboard.f9Key,
            10 => keyboard.f10Key,
            11 => keyboard.f11Key,
            12 => keyboard.f12Key,
            _ => null,
        };
    }

    private static bool WasPressedLegacy(int number)
    {
        // The range check keeps the KeyCode arithmetic below from landing on keys other than
        // F1-F12.
        if (_legacyUnavailable || number < HotkeyParser.MinFunctionKey || number > HotkeyParser.MaxFunctionKey)
            return false;

        try
        {
            // KeyCode F1 through F12 are consecutive, so 8 maps to F1 + 7, which is F8.
            return UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F1 + (number - HotkeyParser.MinFunctionKey));
        }
        catch (Exception ex)
        {
            // After the first failure it would only repeat every frame, so stop asking.
            _legacyUnavailable = true;
            Melon<RouletteRevivalMod>.Logger.Warning($"No keyboard available for the relocate hotkey: {ex.Message}");
            return false;
        }
    }
}
