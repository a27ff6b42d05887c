/// <summary>
/// Which display group a deselect applies to; all clears every group.
/// </summary>
public enum DisplayType
{
    all
}
