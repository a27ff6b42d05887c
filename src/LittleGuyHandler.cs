/// <summary>
/// The little guys' list. SortGuyType is how the list is sorted; ByName is 0, the value that
/// SortingHandler.LGH_SortLittleGuys takes for the whole list sorted by name.
/// </summary>
public static class LittleGuyHandler
{
    public enum SortGuyType
    {
        ByName = 0,
    }
}
