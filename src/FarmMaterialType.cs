/// <summary>
/// Material names for a farm tile's saved fertilizer. The save stores the fertilizer as
/// Manager.FertilizerType, so Empty is that type's none, the value written for a tile without
/// fertilizer.
/// </summary>
public static class FarmMaterialType
{
    public const Manager.FertilizerType Empty = Manager.FertilizerType.none;
}
