/// <summary>
/// Lists achievement stats with forceUnlockOnly set to -1, so the rest count upward from 0,
/// totalHarvests being 0.
/// </summary>
public enum AchievementStat
{
    forceUnlockOnly = -1,
    totalHarvests,
    itemsSold,
    moneyMade,
    timesWobbled,
    plantsShook,
    lifetime,
    squeaks,
    taskCompleted,
    cropsUnlocked,
    weedsPulled,
    fellas,
    decorationsPlaced,
    tilesExpanded,
    shakePlantByHand,
    baking,
    cooking,
    juicing,
    milling,
    pies,
    fishingfella
}
