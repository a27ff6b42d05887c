/*
 * An asset, made from the Create menu, describing one progress level: its string ID, the reward
 * items, the shop items, buildings, cosmetics and animals it unlocks, and the items required to
 * complete it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Autofill;


[CreateAssetMenu]
public class ProgressLevelData : ScriptableObject
{
    [Header("New String Based ID")]
    public string progressId;

    /// <summary>
    /// Marked Obsolete, so code that reads it gets a compiler warning; progressId is the identifier
    /// meant for use.
    /// </summary>
    [Header("Goal Number ID")]
    [Obsolete]
    public int progressOrderID;

    [Header("Reward Items")]
    public List<ProgressLevelItem> rewards;

    [Space(15), Header("Shop Items to Unlock")]
    public List<Item> itemsToUnlock = new List<Item> { };
    public List<BuildingData> buildingsToUnlock = new List<BuildingData> { };
    public List<CosmeticData> cosmeticsToUnlock = new List<CosmeticData> { };
    
    [Header("Animals")]
    public List<AnimalData> animalsToUnlock = new List<AnimalData> { };

    [Space(30), Header("Required Items to Complete")]
    public List<ProgressLevelItem> requiredItemsToUnlock = new List<ProgressLevelItem> { };
}

/// <summary>
/// An item paired with a count, used for both rewards and requirements.
/// </summary>
[Serializable]
public class ProgressLevelItem
{
    public Item item;
    public int quantityNeeded;
}
