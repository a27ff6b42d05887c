/*
 * Asset for one fishing area: its type, background and water sprites, possible fish, floor height
 * and hook drop rate.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class FishingLevelDetails : ScriptableObject
{
    public FishingAreaType areaType;
    public Sprite background, water;
    public List<FishData> allPossibleFish = new List<FishData>();
    public float floorHeight = 3f;
    public float hookDropRate = 0.35f;
}
