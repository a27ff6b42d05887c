using UnityEngine.Tilemaps;

/// <summary>
/// Links a fertilizer type to the building data and tile it is placed with, so a saved fertilizer
/// can be rebuilt on its tile when a save is loaded.
/// </summary>
[System.Serializable]
public class FertilizerHolder
{
    public Manager.FertilizerType fertilizerType;
    public BuildingData dataRef;
    public TileBase fertilizerTile;
}
