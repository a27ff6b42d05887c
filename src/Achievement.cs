/*
 * This asset comes from the asset menu and describes one achievement: its hidden-state text, icon,
 * the stat and target count it tracks, its display text, and optional cosmetic, building or item
 * rewards.
 */
using UnityEngine;

[CreateAssetMenu()]
public class Achievement : ScriptableObject
{
    public bool hidden;
    public string hiddenTitle = "???";
    public string hiddenDescriptionHint = "";

    [Space(30f)]
    public Sprite a_Icon;

    [Space(30f)]
    public string a_ID;
    public bool a_HasSteamAchievementWithSameID;
    public AchievementStat a_StatToUse;
    public int a_StatTarget;

    [Space(15f)]
    public string a_Name;
    public string a_Description;

    public bool a_UnlockSomethingOnComplete;
    public CosmeticData a_UnlockCosmetic;
    public BuildingData a_UnlockBuilding;
    public ItemUnlock a_UnlockItem;

    [System.Serializable]
    public class ItemUnlock
    {
        /// <summary>
        /// The count defaults to one.
        /// </summary>
        public Item itemRef;
        public int itemAmountToGive = 1;
    }
}
