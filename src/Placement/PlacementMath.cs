using System;

namespace RouletteRevival.Placement;

public static class PlacementMath
{
    public const float RelocateDistance = 2.5f;
    public const float SideBySideYawOffset = 90f;

    /// <summary>
    /// 0.01745 radians per degree; sin gives the X step and cos the Z step.
    /// </summary>
    private const float DegToRad = (float)(Math.PI / 180.0);

    /// <summary>
    /// The default spawn spot, used when no valid custom pose is configured.
    /// </summary>
    public static readonly TablePose DefaultPose = new(2.32f, 31.39f, 125.85f, 327.56f);

    /// <summary>
    /// Yaw 0 faces +Z and 90 faces +X. For example, yaw 90 at distance 2.5 gives x+2.5 with z
    /// unchanged and table yaw 180.
    /// </summary>
    public static TablePose InFrontOf(float x, float y, float z, float playerYawDegrees, float distance = RelocateDistance)
    {
        // The separate NaN test is needed because NaN < 0 is false.
        if (distance < 0f || float.IsNaN(distance))
            throw new ArgumentOutOfRangeException(nameof(distance), distance, "Distance must be zero or positive.");

        var yawRad = playerYawDegrees * DegToRad;
        var nx = x + (float)Math.Sin(yawRad) * distance;
        var nz = z + (float)Math.Cos(yawRad) * distance;
        // Face perpendicular to the player: the +90 offset turns the table sideways to the player's view.
        return new TablePose(nx, y, nz, NormalizeYaw(playerYawDegrees + SideBySideYawOffset));
    }

    /// <summary>
    /// Wraps into <c>[0, 360)</c>. Non-finite input returns <c>0</c>.
    /// </summary>
    public static float NormalizeYaw(float yawDegrees)
    {
        if (float.IsNaN(yawDegrees) || float.IsInfinity(yawDegrees))
            return 0f;

        // C# % keeps the dividend's sign. For example, -30 % 360 is -30, which becomes 330, and
        // 725 becomes 5.
        var wrapped = yawDegrees % 360f;
        return wrapped < 0f ? wrapped + 360f : wrapped;
    }

    /// <summary>
    /// Decides the configured spawn pose from a saved custom pose and the settings flag. A custom pose is
    /// used only when <paramref name="useCustom"/> is true and the pose is valid; otherwise the default is
    /// returned.
    /// </summary>
    public static TablePose ResolveConfigured(bool useCustom, TablePose custom)
        => useCustom && custom.IsValid ? custom : DefaultPose;
}
