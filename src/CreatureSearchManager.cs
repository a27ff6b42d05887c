using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns creatures found while shaking plants and records the ones the player catches by
/// clicking them. allFoundCreatures is what the save keeps.
/// </summary>
public class CreatureSearchManager : MonoBehaviour
{
    public static CreatureSearchManager instance;

    public List<FoundCreatureData> allFoundCreatures = new List<FoundCreatureData>();

    [SerializeField] private GameObject creaturePrefab;

    private readonly Dictionary<GameObject, FoundCreatureData> spawnedCreatures = new Dictionary<GameObject, FoundCreatureData>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Places a random creature not yet found at pos, tagged "Creature" so a click catches it.
    /// Nothing spawns once every creature has been found.
    /// </summary>
    public void SpawnFindableCreature(PlantData plant, Vector2 pos)
    {
        List<FoundCreatureData> notFound = new List<FoundCreatureData>();
        foreach (FoundCreatureData creature in Resources.LoadAll<FoundCreatureData>("Creatures"))
        {
            if (!allFoundCreatures.Contains(creature))
                notFound.Add(creature);
        }
        if (notFound.Count == 0) return;

        GameObject ob = Instantiate(creaturePrefab, pos, Quaternion.identity);
        ob.tag = "Creature";
        spawnedCreatures.Add(ob, notFound[Random.Range(0, notFound.Count)]);
    }

    public void CatchCreature(GameObject creatureOb)
    {
        if (!spawnedCreatures.TryGetValue(creatureOb, out FoundCreatureData data)) return;

        spawnedCreatures.Remove(creatureOb);
        if (!allFoundCreatures.Contains(data))
            allFoundCreatures.Add(data);
        Destroy(creatureOb);
    }
}
