using RouletteRevival.Placement;
using UnityEngine;

namespace RouletteRevival.Spawning;

/// <summary>
/// Finds the ground below a pose so the table is not left floating (or buried) when the spot's stored height
/// is stale.
/// </summary>
public static class GroundSnapper
{
    private const float CastHeightAbove = 3f;
    private const float CastDistance = 8f;

    /// <summary>
    /// The ray starts 3 above the stored height and travels 8 down, so ground from 3 above to 5
    /// below is found. When nothing is hit, the pose is returned unchanged. Only Y ever changes.
    /// </summary>
    public static TablePose Snap(TablePose pose)
    {
        // Raycast against the default raycast layers, ignoring triggers.
        var origin = new Vector3(pose.X, pose.Y + CastHeightAbove, pose.Z);
        if (!Physics.Raycast(origin, Vector3.down, out var hit, CastDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            return pose;

        return pose.WithY(hit.point.y);
    }
}
