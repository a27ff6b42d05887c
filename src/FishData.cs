/*
 * Asset describing one fish species. GetSize draws a size from a triangular spread between minSize
 * and maxSize that peaks at averageSize, then maps the size onto six ratings.
 */
using UnityEngine;

[CreateAssetMenu]
public class FishData : ScriptableObject
{
    public int fishID;
    public string fishName;
    public string fishDescription;
    public Sprite fishSprite;
    public Item linkedItem;
    public int catchableWaterSize = 4;
    [Range(0f, 1f)] public float rarity = 0.5f;
    public int fellaLevelRequiredToCatch;
    public FishingAreaType fellaAreaType;
    [Header("Size in CM")]
    public float minSize = 5;
    public float averageSize = 6;
    public float maxSize = 10;

    public float GetSize(out FishRating rating)
    {
        var random = Random.value;

        float result = 0;

        // Uses the inverse triangular CDF, split at (avg - min) / (max - min). With the defaults
        // 5/6/10 the split is 0.2, and 0.6 gives 10 - √(0.4·5·4) ≈ 7.17.
        if (random < (averageSize - minSize) / (maxSize - minSize))
        {
            result = minSize + Mathf.Sqrt(random * (maxSize - minSize) * (averageSize - minSize));
        }
        else
        {
            result = maxSize - Mathf.Sqrt((1 - random) * (maxSize - minSize) * (maxSize - averageSize));
        }

        // The rating uses the size before rounding. For 7.17, floor(2.17 / 5 · 6) = 2.
        int weightRating = Mathf.FloorToInt((result - minSize) / (maxSize - minSize) * 6);
        weightRating = Mathf.Clamp(weightRating, 0, 5);

        result = Mathf.Round(result * 10f) / 10f;

        rating = (FishRating)weightRating;

        return result;
    }
}
