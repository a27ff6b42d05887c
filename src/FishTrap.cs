using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trap placed on water. It fills over trapFillTime seconds, then registers itself as
/// harvestable with the Manager; a little guy's harvest drops one fish picked by rarity.
/// </summary>
public class FishTrap : MonoBehaviour
{
    /// <summary>
    /// Seconds of FixedUpdate time to fill once.
    /// </summary>
    public static readonly float trapFillTime = 600f;

    public List<Item> catchableFish = new List<Item>();

    [ReadOnly, SerializeField] private bool filled;
    [ReadOnly] public float timer;

    [SerializeField] private GameObject popupMain;

    private Manager manager;

    private void FixedUpdate()
    {
        if (filled) return;

        timer += Time.deltaTime;
        if (timer >= trapFillTime)
        {
            timer = 0f;
            filled = true;
            popupMain.SetActive(true);
            CheckHarvestableObject();
        }
    }

    public void HarvestTrap()
    {
        Item fish = PickFish();
        if (fish != null)
            manager.SpawnItemWithBounce(0f, transform.position, Random.Range(0.15f, 0.25f), null, fish);

        filled = false;
        popupMain.SetActive(false);
        CheckHarvestableObject();
    }

    /// <summary>
    /// Weighted pick: a higher rarity value makes a fish more likely. Null when nothing is set.
    /// </summary>
    private Item PickFish()
    {
        float totalWeight = 0f;
        foreach (Item fish in catchableFish)
            totalWeight += fish.linkedFishData.rarity;

        float randomPoint = Random.value * totalWeight;
        foreach (Item fish in catchableFish)
        {
            if (randomPoint < fish.linkedFishData.rarity) return fish;
            randomPoint -= fish.linkedFishData.rarity;
        }
        return catchableFish.Count > 0 ? catchableFish[0] : null;
    }

    /// <summary>
    /// Creates the Manager entry for this trap on first call and afterwards only updates its
    /// availability.
    /// </summary>
    private void CheckHarvestableObject()
    {
        if (manager == null)
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        if (manager.findHarvestableObject == null)
            manager.findHarvestableObject = new();
        if (manager.brain_HarvestableObjects == null)
            manager.brain_HarvestableObjects = new();

        GameObject gob = gameObject;
        if (manager.findHarvestableObject.TryGetValue(gob, out var hO))
        {
            hO.availableForHarvest = filled;
            return;
        }

        hO = new Manager.HarvestableObject()
        {
            scriptToAccess = this,
            objectRef = gob,
            transformRef = transform,
            availableForHarvest = filled,
        };
        manager.brain_HarvestableObjects.Add(hO);
        manager.findHarvestableObject.Add(gob, hO);
    }
}
