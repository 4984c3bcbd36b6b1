using System;

namespace RouletteRevival.Placement;

/// <summary>
/// Where the roulette table lives in the world, with a yaw-only rotation.
/// </summary>
public readonly struct TablePose : IEquatable<TablePose>
{
    /// <summary>
    /// Coordinates outside this are not treated as a place on the map (for example a corrupt save).
    /// </summary>
    public const float MaxCoordinate = 10000f;

    public TablePose(float x, float y, float z, float yawDegrees)
    {
        X = x;
        Y = y;
        Z = z;
        YawDegrees = yawDegrees;
    }

    public float X { get; }

    public float Y { get; }

    public float Z { get; }

    public float YawDegrees { get; }

    /// <summary>
    /// Yaw is only required to be finite, not inside [0, 360). Coordinates must also lie within
    /// ±MaxCoordinate.
    /// </summary>
    public bool IsValid
        => IsUsable(X) && IsUsable(Y) && IsUsable(Z) && !float.IsNaN(YawDegrees) && !float.IsInfinity(YawDegrees);

    public TablePose WithY(float y) => new(X, y, Z, YawDegrees);

    /// <summary>
    /// float.Equals treats NaN as equal to NaN, so equality and the hash code agree even for
    /// invalid poses.
    /// </summary>
    public bool Equals(TablePose other)
        => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z) && YawDegrees.Equals(other.YawDegrees);

    public override bool Equals(object? obj) => obj is TablePose pose && Equals(pose);

    public override int GetHashCode() => HashCode.Combine(X, Y, Z, YawDegrees);

    /// <summary>
    /// Rounded for display, so two different poses can print the same.
    /// </summary>
    public override string ToString() => $"({X:0.0}, {Y:0.0}, {Z:0.0}) yaw {YawDegrees:0}";

    private static bool IsUsable(float value)
        => !float.IsNaN(value) && !float.IsInfinity(value) && Math.Abs(value) <= MaxCoordinate;
}
