/// <summary>
/// Three rustle kinds: Grass is 0, Bush is 1 and Mushroom is 2.
/// </summary>
public enum RustleType
{
    Grass, Bush, Mushroom
}
