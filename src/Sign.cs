/*
 * Shows on a sign the crop planted in the column of farm cells above it. Start finds the Manager
 * and caches the farm tilemap and the cell under the sign. Each physics step after the manager has
 * started, the sign scans upward for the first planted tile. It then shows that crop's display
 * sprite, or otherwise the sprite of the crop's main output object. The sprite is cleared if the
 * scan runs off the tile data or leaves a run of dirt. Any exception is only logged, and the
 * sprite keeps its previous value.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class Sign : MonoBehaviour
{
    private Vector3Int startPos;

    public SpriteRenderer displayPlantRender;
    public Tilemap        farmTile;

    private Manager manager;

    void Start()
    {
        ManagerNullCheck();
        farmTile = manager.farmTilemap;
        startPos = farmTile.WorldToCell(transform.position);
    }

    /// <summary>
    /// Fills manager lazily, first from Manager.instance and then from a scene search when that is
    /// null.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            var instance = Manager.instance;
            manager = instance != null ? instance : FindAnyObjectByType<Manager>();
        }

        return false;
    }

    void FixedUpdate()
    {
        if (ManagerNullCheck())
        {
            return;
        }

        if (!manager.Started)
        {
            return;
        }

        try
        {
            int offset = 0;
            var isParent = false;

            Manager.FarmTileData tileData;
            Vector2Int currentPosition;

            // Scanning starts one cell above the sign. For a sign at (3,5): if (3,6) is non-dirt
            // it is skipped, (3,7) dirt sets isParent, and a non-dirt (3,8) then clears the
            // sprite. So gaps are allowed only before the first dirt cell.
            do
            {
                offset++;

                currentPosition = new Vector2Int(startPos.x, startPos.y + offset);
                tileData = manager.GetFarmTileAt(currentPosition.x, currentPosition.y);

                if (tileData == null)
                {
                    SetPlantSprite(null);
                    return;
                }

                if (!tileData.isDirt && isParent)
                {
                    SetPlantSprite(null);
                    return;
                }

                isParent = isParent || tileData.isDirt;
            } while (!tileData.isPlanted);

            PlantData cropData = tileData.cropData;
            // When the crop has no displaySprite, this falls back to the sprite on the main output
            // object's SpriteRenderer.
            SetPlantSprite(cropData.displaySprite != null ? cropData.displaySprite : cropData.output_Main.GetComponent<SpriteRenderer>().sprite);
            isParent = true;
        }
        catch (System.Exception)
        {
            Debug.Log("Error in Sign.FixedUpdate");
        }
    }

    private void SetPlantSprite(Sprite sprite)
    {
        displayPlantRender.sprite = sprite;
    }
}
