/// <summary>
/// The version number of the save-file loader: the save format this build reads and writes.
/// </summary>
public static class VersionNoData
{
    public static readonly GameSaveVersion versionNoFileLoader = new GameSaveVersion(1, 0, 0);
}
