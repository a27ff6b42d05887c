using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The river below the farm: finds its shore cells for fishing and clears the river-bank
/// decorations (the children of this object) from farm tiles as they are unlocked.
/// </summary>
public class RiverDetailManager : MonoBehaviour
{
    public static RiverDetailManager instance;

    [ReadOnly] public List<Vector3Int> shoreTilePositions = new List<Vector3Int>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Rebuilds shoreTilePositions: every water cell of the river tilemap (a tile that is not the
    /// forest tile) with a side neighbour that is not river water.
    /// </summary>
    public void RiverShoreChecked()
    {
        Manager manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        UnityEngine.Tilemaps.Tilemap river = manager.riverTilemap;

        shoreTilePositions.Clear();
        BoundsInt bounds = river.cellBounds;
        for (int x = bounds.xMin; x < bounds.xMax; x++)
        {
            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                if (!IsRiverWater(river, manager, x, y)) continue;

                if (!IsRiverWater(river, manager, x, y + 1) || !IsRiverWater(river, manager, x, y - 1) ||
                    !IsRiverWater(river, manager, x - 1, y) || !IsRiverWater(river, manager, x + 1, y))
                {
                    shoreTilePositions.Add(new Vector3Int(x, y, 0));
                }
            }
        }
    }

    private static bool IsRiverWater(UnityEngine.Tilemaps.Tilemap river, Manager manager, int x, int y)
    {
        UnityEngine.Tilemaps.TileBase tile = river.GetTile(new Vector3Int(x, y, 0));
        return tile != null && tile != manager.forestTile;
    }

    /// <summary>
    /// Hides the river-bank decorations standing in the given farm cell, so an unlocked tile is
    /// clear.
    /// </summary>
    public void CheckFarmTileForRiverObjects(Vector2Int tilePos)
    {
        foreach (Transform child in transform)
        {
            Vector3 p = child.position;
            if (Mathf.FloorToInt(p.x) == tilePos.x && Mathf.FloorToInt(p.y) == tilePos.y && child.gameObject.activeSelf)
                child.gameObject.SetActive(false);
        }
    }
}
