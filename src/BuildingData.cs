using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class BuildingData : ScriptableObject
{
    public string buildingName;

    public string description;

    public Sprite sprite;

    public bool notPurchasable;

    public int cost;

    public SpecialBuildingType specialBuildingType;

    public int lvlOfUpgrade;

    /// <summary>
    /// Decides whether prefabBuildingObject or the tile fields below are used.
    /// </summary>
    public bool isObject, isTile;

    public bool tile_Ground;

    public bool tile_Fertilizer;

    public bool tile_Flooring;

    public bool tile_Building;

    public bool tile_OverheadBuilding;

    //if isObject,
    public GameObject prefabBuildingObject; //what gets spawned in as a physical game object for the represenation of the object doing its thing.

    public GameObject prefabHungObject; //building that gets returned if you drag it to the menu.

    //if isTile, [only ground layer has seed logic, seed logic is very different from regular building tiles]
    public TileBase buildingTile;

    public TileBase buildingUnderwaterTile;

    public TileBase buildingDeepwaterTile;

    public TileBase waterLayerTile;

    // linked item for easy reminder that the build item does not take in additional resources after it is placed.
    public Item linkedItem;
}
