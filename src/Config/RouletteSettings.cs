using System;
using MelonLoader;
using RouletteRevival.Input;
using RouletteRevival.Placement;

namespace RouletteRevival.Config;

/// <summary>
/// The mod's configuration, kept as MelonLoader preferences. Every entry has a display name
/// as well as its key.
/// </summary>
public sealed class RouletteSettings
{
    /// <summary>The category section in MelonPreferences.cfg.</summary>
    public const string CategoryId = "RouletteRevival";

    /// <summary>
    /// Must stay "F" followed by digits. RelocateFunctionKey parses everything after the first
    /// character as its fallback, so "F8" gives 8.
    /// </summary>
    public const string DefaultRelocateKey = "F8";

    /// <summary>Safety ceiling for chat-only betting.</summary>
    public const long MaxChatBetPerSpin = 10_000_000;

    readonly MelonPreferences_Category _category;
    readonly MelonPreferences_Entry<bool> _enabled;
    readonly MelonPreferences_Entry<bool> _useCustomPosition;
    readonly MelonPreferences_Entry<float> _x;
    readonly MelonPreferences_Entry<float> _y;
    readonly MelonPreferences_Entry<float> _z;
    readonly MelonPreferences_Entry<float> _yaw;
    readonly MelonPreferences_Entry<string> _relocateKey;
    readonly MelonPreferences_Entry<bool> _chatBetting;
    readonly MelonPreferences_Entry<long> _chatBetMaxPerSpin;
    readonly MelonPreferences_Entry<bool> _blockTableWithoutMod;

    public RouletteSettings()
    {
        // Values in the file are stored under CategoryId and each entry key. Renaming either
        // leaves existing values behind under the old name.
        _category = MelonPreferences.CreateCategory(CategoryId, "Roulette Revival");

        _enabled = _category.CreateEntry("Enabled", true,
            "Enabled", "Spawn the roulette table when you host a lobby.");

        _useCustomPosition = _category.CreateEntry("UseCustomPosition", false,
            "Use custom position", "Set automatically when the host relocates the table with the hotkey.");

        // Position entries default to PlacementMath.DefaultPose, so a fresh file holds that pose.
        TablePose defaultPose = PlacementMath.DefaultPose;
        _x = _category.CreateEntry("PositionX", defaultPose.X, "Position X");
        _y = _category.CreateEntry("PositionY", defaultPose.Y, "Position Y");
        _z = _category.CreateEntry("PositionZ", defaultPose.Z, "Position Z");
        _yaw = _category.CreateEntry("Yaw", defaultPose.YawDegrees, "Yaw (degrees)");

        _relocateKey = _category.CreateEntry("RelocateKey", DefaultRelocateKey,
            "Relocate hotkey", "Host only: moves the table in front of you and remembers the spot. F1-F12.");

        _chatBetting = _category.CreateEntry("ChatBetting", true,
            "Chat betting", "Host only: players without the mod can bet by chat ('!bet red 5000', '!bets', '!clear', '!spin', '!help').");

        // The default of 500,000 already lies inside the 0 to MaxChatBetPerSpin range.
        _chatBetMaxPerSpin = _category.CreateEntry("ChatBetMaxPerSpin", 500_000L,
            "Chat bet limit per spin", "Most one player can stake on a single spin through chat (0 to 10,000,000).");

        _blockTableWithoutMod = _category.CreateEntry("BlockTableWithoutMod", true,
            "Block table for players without the mod",
            "Host only: players without the mod can't open the table (their game's betting menu is broken and traps them in the table camera). They bet with !bet and spin with !spin instead.");
    }

    public bool Enabled => _enabled.Value;

    public bool ChatBetting => _chatBetting.Value;

    public bool BlockTableWithoutMod => _blockTableWithoutMod.Value;

    /// <summary>
    /// The stored value is clamped on every read, and the file keeps whatever was written. A
    /// hand-edited -5 reads as 0, and 20,000,000 reads as 10,000,000.
    /// </summary>
    public long ChatBetMaxPerSpin => Math.Clamp(_chatBetMaxPerSpin.Value, 0L, MaxChatBetPerSpin);

    /// <summary>The pose the table will use at spawn — anchored or custom.</summary>
    public TablePose SpawnPose =>
        PlacementMath.ResolveConfigured(_useCustomPosition.Value, new TablePose(_x.Value, _y.Value, _z.Value, _yaw.Value));

    /// <summary>Which F-key relocates the table. Falls back to the default when the text is unusable.</summary>
    public int RelocateFunctionKey =>
        HotkeyParser.TryParseFunctionKey(_relocateKey.Value, out int functionKey)
            ? functionKey
            : int.Parse(DefaultRelocateKey[1..]);

    /// <summary>True when the key text actually parses.</summary>
    public bool IsRelocateKeyValid => HotkeyParser.TryParseFunctionKey(_relocateKey.Value, out _);

    /// <summary>The key text exactly as configured, for error messages.</summary>
    public string RelocateKeyText => _relocateKey.Value;

    /// <summary>Remembers a spot the host picked with the hotkey, so it survives the next lobby.</summary>
    public void SaveCustomPose(TablePose pose)
    {
        // An invalid pose is neither stored nor flagged as custom, so the previously configured
        // position stays in effect.
        if (!pose.IsValid)
        {
            Melon<RouletteRevivalMod>.Logger.Warning($"Refusing to save invalid table position {pose}.");
            return;
        }

        _x.Value = pose.X;
        _y.Value = pose.Y;
        _z.Value = pose.Z;
        _yaw.Value = pose.YawDegrees;
        // The flag is set after all four coordinates are written, so it only ever turns on with a
        // complete pose in place.
        _useCustomPosition.Value = true;

        // Written straight away so the position is kept.
        _category.SaveToFile(false);
    }
}
