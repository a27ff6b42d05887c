using UnityEngine;

/// <summary>
/// One crop, weed or forest tree: its growth, sprites, harvest outputs and yields. Loaded from
/// Resources/Plants and Resources/Weeds.
/// </summary>
[CreateAssetMenu]
public class PlantData : ScriptableObject
{
    public float growthTimeInSeconds;
    /// <summary>
    /// Waterings the plant needs while growing; the growth time is split into waterAmount + 1 marks.
    /// </summary>
    public int waterAmount;
    public bool isWaterPlant;
    public int regrowthStages;
    public bool infiniteRegrow;

    [Space(20)]
    public bool producer;
    public float produceTimeInSeconds;
    public int produceAmount;
    public int growthIndexToHopBackToOnProduce;

    [Space(20)]
    public Sprite displaySprite;
    public Sprite[] growthSprites;
    public int growthSpriteLength;
    public bool hasTrunk;
    public bool hasShadow;
    public Sprite treeTrunkSprite;
    public Sprite treeShadowSprite;

    [Space(20)]
    public GameObject output_Main;
    public GameObject output_Secondary;
    public GameObject output_Extra;
    public GameObject output_Produce;
    public GameObject output_Sap;

    /// <summary>
    /// Whole-item yield ranges, drawn with Random.Range at harvest.
    /// </summary>
    public int yield_Main_Min, yield_Main_Max;
    public int yield_Secondary_Min, yield_Secondary_Max;
    public int yield_Extra_Min, yield_Extra_Max;

    [Space(20)]
    public float shakeAmount;
    public RustleType rustleType;
    public Manager.PollenType pollenType;

    [Space(20)]
    public GameObject prefab;
    public string treeName;
    public bool forest;
    public int startTreeStat;
}
