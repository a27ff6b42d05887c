/// <summary>
/// The licence check. allLicensesAccepted is false unless the licences have been accepted; nothing
/// in the game sets it, so the version numbers it guards (Manager.PostStartStuff) stay hidden.
/// </summary>
public static class LicenseAgreement
{
    public static bool allLicensesAccepted;
}
