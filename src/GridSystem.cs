using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps objects by the grid cells they cover, parented under holder. The market's grid
/// (isMarketGrid) is reachable through market_instance.
/// </summary>
public class GridSystem : MonoBehaviour
{
    public static GridSystem market_instance;

    public bool isMarketGrid;
    public Transform holder;

    readonly Dictionary<Vector2Int, List<GameObject>> cells = new Dictionary<Vector2Int, List<GameObject>>();

    private void Awake()
    {
        if (isMarketGrid)
        {
            market_instance = this;
        }
        if (holder == null)
        {
            holder = transform;
        }
    }

    /// <summary>
    /// Takes obj into a grid (into, or this one): it goes under that grid's holder, height is added
    /// to its z, and it is inserted with the given radius where it stands.
    /// </summary>
    public void SetUpGrid(Transform obj, float radius = 0f, float height = 0f, GridSystem into = null)
    {
        GridSystem grid = into != null ? into : this;
        if (grid.holder == null)
        {
            grid.holder = grid.transform;
        }
        obj.SetParent(grid.holder, true);
        obj.position += new Vector3(0f, 0f, height);
        grid.InsertObject(obj.position, obj.gameObject, radius);
    }

    /// <summary>
    /// Adds obj to every cell within radius of pos (at least the cell pos is in).
    /// </summary>
    public void InsertObject(Vector3 pos, GameObject obj, float radius)
    {
        int minX = Mathf.FloorToInt(pos.x - radius);
        int maxX = Mathf.FloorToInt(pos.x + radius);
        int minY = Mathf.FloorToInt(pos.y - radius);
        int maxY = Mathf.FloorToInt(pos.y + radius);
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                Vector2Int cell = new Vector2Int(x, y);
                if (!cells.TryGetValue(cell, out List<GameObject> list))
                {
                    list = new List<GameObject>();
                    cells.Add(cell, list);
                }
                if (!list.Contains(obj))
                {
                    list.Add(obj);
                }
            }
        }
    }
}
