/// <summary>
/// Declares an empty static class with no members, so nothing is stored here.
/// </summary>
public static class DialogueDataHolder { }
