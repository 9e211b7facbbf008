/*
 * Plain data holder pairing a port name string with an alias string.
 */
namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    public class COMPortInfo
    {
        public string PortName { get; set; }
        public string AliasName { get; set; }
    }
}
