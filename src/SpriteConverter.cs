/// <summary>
/// A static class with no members; it holds no state.
/// </summary>
public static class SpriteConverter { }
