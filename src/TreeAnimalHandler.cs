using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the animals that may walk about the forest's trees. An animal left out of the list is
/// banned: Manager.SetupForest then spawns no creature for its tree.
/// </summary>
public class TreeAnimalHandler : MonoBehaviour
{
    public static TreeAnimalHandler instance;

    public List<Item> treeAnimals = new List<Item>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Finds the animal item with the given item name; false when it is not in the list.
    /// </summary>
    public bool TryGetAnimalFromList(string animalName, out Item item)
    {
        item = treeAnimals.Find(x => x != null && x.itemName == animalName);
        return item != null;
    }
}
