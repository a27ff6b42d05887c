using UnityEngine;

/// <summary>
/// Places a forest tree where Manager.SetupForest picked its spot.
/// </summary>
public class TREEPOS : MonoBehaviour
{
    /// <summary>
    /// Puts the tree at pos plus offset. A tree on a grid (onGrid) first snaps to the corner of
    /// its cell, so an offset of (0.5, 0.5) stands it in the middle of the cell.
    /// </summary>
    public void UniqueStart(Vector3 pos, Vector3 offset, bool onGrid = false)
    {
        Vector3 basePos = onGrid ? new Vector3(Mathf.Floor(pos.x), Mathf.Floor(pos.y), pos.z) : pos;
        transform.position = basePos + offset;
    }
}
