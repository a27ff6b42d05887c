/*
 * Holds data for a detail display: the tile under the hover, progress-level assets, and lists of
 * buildings, requested items and harvestables. It also keeps a lazily found Manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetailShower : MonoBehaviour
{
    public Manager.FarmTileData dataOfHover;
    [ReadOnly]
    public int progressGoalsWithNoBuildings;
    public ProgressLevelData[] allprogresses;

    private Manager manager;
    /// <summary>
    /// Returns true only on the call that did the lookup.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }

        return false;
    }

    private List<BuildingData> buildingsInProgressDatas = new();

    public List<BuildingData> notIncludedBuildings = new();
    public List<BuildingData> duplicateUnlockedBuildings = new();
    public List<Manager.RequestedItem> requestedItems = new();
    public List<Manager.HarvestableObject> brain_HarvestableObjects = new();
}
