/*
 * Holds one shared settings object for the terminal and moves its persisted part to and from an
 * XML file. Every property setter goes through SetField, so changes reach PropertyChanged
 * listeners of the shared instance. Load deserializes a temporary object and then copies the
 * persisted properties onto the shared one, so existing subscribers stay attached to the object
 * that changes. Save serializes the shared object directly. Both directions use the same rule for
 * what is stored: public writable properties without XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework
{
    /// <summary>
    /// The settings of this terminal. The public properties without XmlIgnore are what the
    /// settings file holds; the others live only while the program runs. Every change is raised
    /// through PropertyChanged.
    /// </summary>
    public class ExecutorApplicationSettings : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Built once when the type initializes. The class keeps its implicit public constructor,
        /// which XmlSerializer needs to create the temporary object in Load.
        /// </summary>
        private static readonly ExecutorApplicationSettings _Instance = new ExecutorApplicationSettings();
        private string _ExecutionMode = "Run";
        private string _CurrentCulture = "en-US";
        private int _SessionTimeoutIntervalInMin = 15;
        private int _LoginWindowTimeoutIntervalInMin = 5;
        private long _AutoStartProjectID;
        private string _AutoStartTaskId;
        private string _Username;
        private string _PreviousLoggedInUser;
        private bool _IsPrimaryTerminal;
        /// <summary>
        /// Every new instance starts read-only, including the temporary one Load creates. The
        /// property is XmlIgnore, so Load never copies it and a settings file cannot change it.
        /// </summary>
        private bool _IsReadOnlyTerminal = true;
        private bool _IsSetupValid;
        private long _ProjectId;
        private string _ProjectName = string.Empty;
        private bool _BtnConnectToIFServiceVisibility;
        private int _RunningTasksCount;
        private bool _SwitchToRunModePrivilege;
        private bool _SlavePreparationPrivilege;

        public static ExecutorApplicationSettings Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Set by the start from its arguments; a settings file neither holds nor changes it.
        /// </summary>
        [XmlIgnore]
        public string ExecutionMode { get { return _ExecutionMode; } set { SetField(ref _ExecutionMode, value); } }
        public string CurrentCulture { get { return _CurrentCulture; } set { SetField(ref _CurrentCulture, value); } }
        public int SessionTimeoutIntervalInMin { get { return _SessionTimeoutIntervalInMin; } set { SetField(ref _SessionTimeoutIntervalInMin, value); } }
        public int LoginWindowTimeoutIntervalInMin { get { return _LoginWindowTimeoutIntervalInMin; } set { SetField(ref _LoginWindowTimeoutIntervalInMin, value); } }
        public long AutoStartProjectID { get { return _AutoStartProjectID; } set { SetField(ref _AutoStartProjectID, value); } }
        public string AutoStartTaskId { get { return _AutoStartTaskId; } set { SetField(ref _AutoStartTaskId, value); } }

        [XmlIgnore]
        public string Username { get { return _Username; } set { SetField(ref _Username, value); } }
        [XmlIgnore]
        public string PreviousLoggedInUser { get { return _PreviousLoggedInUser; } set { SetField(ref _PreviousLoggedInUser, value); } }
        [XmlIgnore]
        public bool IsPrimaryTerminal { get { return _IsPrimaryTerminal; } set { SetField(ref _IsPrimaryTerminal, value); } }
        [XmlIgnore]
        public bool IsReadOnlyTerminal { get { return _IsReadOnlyTerminal; } set { SetField(ref _IsReadOnlyTerminal, value); } }
        [XmlIgnore]
        public bool IsSetupValid { get { return _IsSetupValid; } set { SetField(ref _IsSetupValid, value); } }
        [XmlIgnore]
        public long ProjectId { get { return _ProjectId; } set { SetField(ref _ProjectId, value); } }
        [XmlIgnore]
        public string ProjectName { get { return _ProjectName; } set { SetField(ref _ProjectName, value); } }
        [XmlIgnore]
        public bool BtnConnectToIFServiceVisibility { get { return _BtnConnectToIFServiceVisibility; } set { SetField(ref _BtnConnectToIFServiceVisibility, value); } }
        [XmlIgnore]
        public int RunningTasksCount { get { return _RunningTasksCount; } set { SetField(ref _RunningTasksCount, value); } }
        [XmlIgnore]
        public bool SwitchToRunModePrivilege { get { return _SwitchToRunModePrivilege; } set { SetField(ref _SwitchToRunModePrivilege, value); } }
        [XmlIgnore]
        public bool SlavePreparationPrivilege { get { return _SlavePreparationPrivilege; } set { SetField(ref _SlavePreparationPrivilege, value); } }

        /// <summary>
        /// Puts every privilege back to what the loaded security configuration grants.
        /// </summary>
        public void ResetAllPrivileges()
        {
            // Each privilege is read again from the security agent and assigned through its
            // setter, replacing whatever value it held before.
            SwitchToRunModePrivilege = SecurityManager.Instance.SecurityAgent.IsPrivilegeGranted(SecurityAgent.SWITCH_TO_RUN_MODE);
            SlavePreparationPrivilege = SecurityManager.Instance.SecurityAgent.IsPrivilegeGranted(SecurityAgent.SLAVE_PREPARATION);
        }

        /// <summary>
        /// Raises the change for AutoStartTaskId without setting it, so listeners re-read the
        /// current value even when no setter ran.
        /// </summary>
        public void NotifyAutoStartTaskIDProperty()
        {
            OnPropertyChanged(nameof(AutoStartTaskId));
        }

        /// <summary>
        /// Reads a settings file into this instance, so that every listener sees the loaded values.
        /// </summary>
        public void Load(string filePath)
        {
            ExecutorApplicationSettings loaded;
            using (var reader = new StreamReader(filePath))
            {
                // The serializer builds a new object, not this one, so any element absent from the
                // file keeps that new object's field default.
                loaded = (ExecutorApplicationSettings)new XmlSerializer(typeof(ExecutorApplicationSettings)).Deserialize(reader);
            }
            // Copying through each setter raises the changes on the shared instance, which is
            // where listeners subscribe. A missing element therefore resets a value: if the file
            // has no SessionTimeoutIntervalInMin element, this instance goes back to 15 even if it
            // held 30.
            foreach (var property in GetPersistedProperties())
            {
                property.SetValue(this, property.GetValue(loaded));
            }
        }

        public void Save(string filePath)
        {
            // Creates the target folder first, so saving to a path whose folder does not exist yet
            // still works.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // A StreamWriter opened with only a path replaces any existing file rather than
            // appending to it.
            using (var writer = new StreamWriter(filePath))
            {
                new XmlSerializer(typeof(ExecutorApplicationSettings)).Serialize(writer, this);
            }
        }

        /// <summary>
        /// Matches what XmlSerializer writes: public properties with a setter and no XmlIgnore. Of
        /// those declared here, CurrentCulture, the two timeout intervals, AutoStartProjectID and
        /// AutoStartTaskId qualify. The static Instance has only a getter, so CanWrite excludes it.
        /// </summary>
        private static IEnumerable<System.Reflection.PropertyInfo> GetPersistedProperties()
        {
            foreach (var property in typeof(ExecutorApplicationSettings).GetProperties())
            {
                if (property.CanWrite && !Attribute.IsDefined(property, typeof(XmlIgnoreAttribute)))
                {
                    yield return property;
                }
            }
        }
    }
}
