/*
 * Holds shared string constants: an auto-start value and an assembly name.
 */
namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    class Constants
    {
        #region
        public const string AUTO_START = "auto";
        public const string ASSEMBLY_NAME = "ExecutorIcons";
        #endregion
    }
}
