/*
 * This asset describes one shop entry: title key, display sprite, prefabs, base price and an
 * optional hatch time in seconds.
 */
using UnityEngine;

[CreateAssetMenu()]
public class AnimalPurchaseData : ScriptableObject
{
    public string shopTitleId = "animal.";
    public Sprite shopDisplaySprite;
    public GameObject prefabToSpawn;
    public GameObject prefabAnimal;

    public int basePurchasePrice = 1000;

    [Space(20f)]
    public bool hatchable;

    public float hatchTimeInSeconds = 1f;
}
