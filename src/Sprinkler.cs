using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Waters the dry farm tiles within range of the sprinkler's cell at a fixed interval. The tiles in
/// range are found once and found again after the sprinkler is moved (scanned cleared).
/// </summary>
public class Sprinkler : MonoBehaviour
{
    /// <summary>
    /// Tiles on each side of the sprinkler's cell: 1 covers a 3x3 square.
    /// </summary>
    [SerializeField] private int range = 1;
    [SerializeField] private float waterInterval = 1f;
    /// <summary>
    /// Shows the covered area while the sprinkler is hovered.
    /// </summary>
    [SerializeField] private GameObject rangeDisplay;

    [HideInInspector] public bool scanned;

    private readonly List<Vector2Int> tilesInRange = new List<Vector2Int>();
    private Manager manager;
    private BuildingRef buildingRef;
    private float timer;

    private void Start()
    {
        manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        buildingRef = GetComponent<BuildingRef>();
    }

    private void Update()
    {
        // Nothing is watered while the sprinkler is held or being moved.
        if (manager == null || (buildingRef != null && !buildingRef.isPlaced))
            return;

        if (!scanned)
            ScanForTiles();

        timer += Time.deltaTime;
        if (timer < waterInterval)
            return;
        timer = 0;

        for (int i = 0; i < tilesInRange.Count; i++)
        {
            Manager.FarmTileData tile = manager.GetFarmTileAt(tilesInRange[i].x, tilesInRange[i].y);
            // Only dry tiles, so a watered tile's evaporation and water count are left alone.
            if (tile != null && !tile.isWatered)
                manager.WaterTile(tile);
        }
    }

    private void ScanForTiles()
    {
        tilesInRange.Clear();
        Vector3Int home = manager.farmTilemap.WorldToCell(transform.position);
        for (int x = -range; x <= range; x++)
        {
            for (int y = -range; y <= range; y++)
            {
                Manager.FarmTileData tile = manager.GetFarmTileAt(home.x + x, home.y + y);
                if (tile != null)
                    tilesInRange.Add(tile.tilePos);
            }
        }
        scanned = true;
    }

    public void CheckSprinklerUIStuff(bool enable)
    {
        if (rangeDisplay != null && rangeDisplay.activeSelf != enable)
            rangeDisplay.SetActive(enable);
    }
}
