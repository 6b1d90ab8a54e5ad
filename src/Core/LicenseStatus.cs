/*
 * Names eight license states, from NotActivated through Trial and Active to Expired.
 */
namespace WelbeLix.VSTO.Core
{
    public enum LicenseStatus
    {
        NotActivated,
        Trial,
        TrialExpired,
        Active,
        Cancelled,
        GracePeriod,
        OfflineLimit,
        Expired
    }
}
