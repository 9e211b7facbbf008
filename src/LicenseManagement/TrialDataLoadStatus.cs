/*
 * Outcomes of loading trial data. FIRST_RUN is zero, which makes it the enum's default.
 */
namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL.LicenseManagement
{
    public enum TrialDataLoadStatus
    {
        FIRST_RUN = 0,

        TAMPERED,

        VALID
    };
}
