/*
 * Reasons the login window is shown. Values start at 1, so a default of 0 matches none of them.
 */
namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    public enum LoginWindowSource
    {
        InitialLogin = 1,
        AfterLogout = 2,
        AfterTimeout = 3,
        NO_PRIMARY_TERMINAL_CONNECTED = 4
    }
}
