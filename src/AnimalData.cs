/*
 * This asset describes one animal kind: an ID that selects its sounds, one animator controller per
 * growth stage, and its produce and growth settings.
 */
using UnityEngine;

[CreateAssetMenu()]
public class AnimalData : ScriptableObject
{
    public int ID;

    public RuntimeAnimatorController[] growthStages_0;

    public bool produceOnHarvest;
    public GameObject[] itemsOnHarvest;
    public GameObject[] itemToProduce;

    public GameObject prefabAnimal;
    public float produceTime = 10f;
    public int foodChunksToFullGrown = 2;
}
