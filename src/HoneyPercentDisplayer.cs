using TMPro;
using UnityEngine;

/// <summary>
/// Shown while a beehive is hovered: covers the hive's bee range and shows the percentage of its
/// tiles holding a planted crop, the chance that a bee outing finds a plant to pollinate.
/// </summary>
public class HoneyPercentDisplayer : MonoBehaviour
{
    [SerializeField] private SpriteRenderer rangeArea;
    [SerializeField] private TMP_Text percentText;

    private Manager manager;

    /// <summary>
    /// size is twice the bee radius; the square checked runs from centre - size/2 to
    /// centre + size/2 inclusive, the same cells Manager.GetRandomPointInBeehiveRadius picks from.
    /// With onlyWatered only watered plants count (bees boost only those).
    /// </summary>
    public void CheckOnTiles(Vector3Int centre, bool onlyWatered, int size)
    {
        if (manager == null)
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        int radius = size / 2;
        int total = 0;
        int planted = 0;
        for (int x = centre.x - radius; x <= centre.x + radius; x++)
        {
            for (int y = centre.y - radius; y <= centre.y + radius; y++)
            {
                total++;
                Manager.FarmTileData tile = manager.GetFarmTileAt(x, y);
                if (tile != null && tile.valuesSet && tile.isPlanted && (!onlyWatered || tile.isWatered))
                    planted++;
            }
        }

        transform.position = new Vector3(centre.x + 0.5f, centre.y + 0.5f, transform.position.z);
        rangeArea.size = new Vector2(size + 1, size + 1);
        percentText.SetText(Mathf.RoundToInt(planted * 100f / total) + "%");
    }
}
