namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework
{
    /// <summary>
    /// A project's id and the name it is shown and installed under.
    /// </summary>
    public class ProjectIDNameInfo
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
    }
}
