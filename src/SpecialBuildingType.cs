/// <summary>
/// Special building kinds; None is 0 and so the default, ahead of TreeTap.
/// </summary>
public enum SpecialBuildingType
{
    None,
    TreeTap,
    FishTrap,
    Upgraded,
    Keg,
    CookingPot,
    Oven,
    Windmill,
    FermentationRock,
    UsefulBarrel
}
