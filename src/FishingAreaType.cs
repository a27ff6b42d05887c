/// <summary>
/// Two kinds of fishing area: Pond is 0 and River is 1.
/// </summary>
public enum FishingAreaType
{
    Pond,
    River
}
