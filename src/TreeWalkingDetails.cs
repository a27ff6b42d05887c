using UnityEngine;

/// <summary>
/// What goes with one kind of forest tree (data): the creature that walks about it, found by
/// creatureAnimalName in TreeAnimalHandler, the fish shown with it, the holder that the market
/// building takes, and the flags that say when its available trees are due to be reset.
/// </summary>
[System.Serializable]
public class TreeWalkingDetails
{
    public PlantData data;
    public Transform holderTrans;
    public string creatureAnimalName;
    public GameObject creature;
    public GameObject fish;

    public bool timeToResetWoods;
    public bool timeToResetStone;
    public bool timeToResetMarble;

    /// <summary>
    /// The LifeForm of the tree under treeParent, or null.
    /// </summary>
    public LifeForm GetLifeForm(Transform treeParent)
    {
        return treeParent != null ? treeParent.GetComponentInChildren<LifeForm>() : null;
    }

    /// <summary>
    /// Brings the tree's creature and fish to life.
    /// </summary>
    public void SetupBaseForAnimalGroupsAndMore()
    {
        if (creature != null)
        {
            creature.SetActive(true);
        }
        if (fish != null)
        {
            fish.SetActive(true);
        }
    }
}
