using UnityEngine;

/// <summary>
/// The settings half of the crowd generator: how many members Rebuild places, how far apart, and
/// under which object. The members it creates are the children a BillboardCrowd on that object
/// merges into one mesh.
/// </summary>
public partial class CrowdGenerator
{
    /// <summary>
    /// Members along the x axis.
    /// </summary>
    public int Width;

    /// <summary>
    /// Members along the z axis.
    /// </summary>
    public int Height;

    /// <summary>
    /// Distance between neighbouring members, on both axes.
    /// </summary>
    public float Spacing;

    /// <summary>
    /// Full span of the random offset on x and z; 0 gives an exact grid.
    /// </summary>
    public float Wobble;

    /// <summary>
    /// The object the members are created under, centred on its position. Its children are
    /// destroyed on each Rebuild.
    /// </summary>
    public Transform ParentForChilds;
}
