using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws cloud bounds and the spatial grid cells in the Scene view. It draws nothing until both
/// collections are assigned.
/// </summary>
public class CloudDebugVisualizer : MonoBehaviour
{
    // Debugging: Draw the spatial grid in the Scene view
    public Color gridColor = new Color(0, 1, 0, 0.2f); // Grid color (transparent green)
    public Color cloudBoundsColor = new Color(1, 0, 0, 0.4f); // Cloud bounds color (transparent red)
    public float gridSize = 1f; // Size of each grid cell
    public Dictionary<Vector2Int, List<CloudData>> spatialGrid;
    public List<CloudData> cloudDataList;

    private void OnDrawGizmos()
    {
        if (spatialGrid == null || cloudDataList == null) return;

        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = cloudBoundsColor;

        // Draw cloud bounds
        foreach (var cloud in cloudDataList)
        {
            if (cloud?.cloudSpriteRenderer == null) continue;
            Bounds cloudBounds = cloud.cloudSpriteRenderer.bounds;
            Gizmos.DrawWireCube(cloudBounds.center, cloudBounds.size);
        }

        // Draw the grid cells
        foreach (var cell in spatialGrid)
        {
            Vector2Int gridCoord = cell.Key;
            // Cell (x,y) spans x*gridSize to (x+1)*gridSize. With gridSize 1, cell (2,3) is
            // centred at (2.5,3.5).
            Vector3 center = new Vector3(gridCoord.x * gridSize + gridSize / 2, gridCoord.y * gridSize + gridSize / 2, 0);
            Vector3 size = new Vector3(gridSize, gridSize, 0);
            // Cells with at least one cloud are drawn yellow; empty ones use gridColor.
            Gizmos.color = cell.Value.Count > 0 ? Color.yellow : gridColor; // Highlight occupied cells
            Gizmos.DrawWireCube(center, size);
        }
    }
}
