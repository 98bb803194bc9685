/*
 * Exposes the sound framework's user parameters as editor properties and performance options, and
 * drives the framework's start and shutdown. The constructor reads the framework's user parameters
 * into a dictionary keyed by parameter name. OnCreate then loads editor setup info for the setup
 * bank path, registers as a performance option applier, initializes the framework and, in the
 * editor, watches the audio resources root for bank files. Property and option setters write
 * values back through the parameter objects. A changed setup bank file triggers a bank reload
 * posted to the application context. In headless mode the constructor and OnCreate skip all of
 * this, and most other members return early with null, false or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.VSS
{
    [Component("Audio/VSS/AudioSettingsComponent", false)]
    [KeepInHeadlessMode(true)]
    public class AudioSettingsComponent : AbstractSettingsComponent, IPerformanceOptionApplier, IPropertyProvider, IVssFileSystemChangeHandler
    {
        #region VSS
        /// <summary>
        /// The choice list comes from LogLevels; the getter reads the framework directly, and the
        /// setter is ignored in headless mode.
        /// </summary>
        [Choice("LogLevels")]
        public LogLevel CurrentLogLevel
        {
            get
            {
                return VoxSoundSystemFramework.GetLogLevel();
            }
            set
            {
                if (GameApplication.Instance.Args.Headless)
                    return;

                VoxSoundSystemFramework.SetLogLevel(value);
            }
        }
        #endregion

        #region Editor
        /// <summary>
        /// Filled only by OnCreate outside headless mode, so LogLevels is null before creation and
        /// in headless mode.
        /// </summary>
        private Dictionary<string, LogLevel> m_logLevels = null;
        private VssFileSystemListener m_fileSystemChangeListener = null;

        [TemplateIgnore(true)]
        public Dictionary<string, LogLevel> LogLevels
        {
            get
            {
                return m_logLevels;
            }
        }

        #endregion

        /// <summary>
        /// Keyed by the name from VssUserParameterHelper.GetUserParameterName, such as
        /// "vss_setup_bank_path"; these keys are both the property names and the performance option
        /// names this component answers to.
        /// </summary>
        private Dictionary<String, IVssUserParameter> m_vssUserParameters = new Dictionary<String, IVssUserParameter>();

        /// <summary>
        /// Parameters are read here, before OnCreate, so that OnCreate can find the setup bank path
        /// before it calls Initialize.
        /// </summary>
        public AudioSettingsComponent()
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            PropertyProviderChanged += OnPropertyProviderChanged;
            GetVssUserParameters();
        }

        protected override void OnCreate()
        {
            if (!GameApplication.Instance.Args.Headless)
            {
                base.OnCreate();

                // The Android VM and main activity are handed over before Initialize runs further
                // down.
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                {
                    VoxSoundSystemFramework.SetAndroidJavaVM(PlatformInfo.AndroidJavaVM);
                    VoxSoundSystemFramework.SetAndroidMainActivity(PlatformInfo.AndroidMainActivity);
                }

                m_logLevels = new Dictionary<string, LogLevel>();
                // One entry per LogLevel value, keyed by its ToString name, e.g. a value named
                // Warning becomes the key "Warning".
                foreach (var enumVal in Enum.GetValues(typeof(LogLevel)))
                {
                    m_logLevels.Add(enumVal.ToString(), (LogLevel)enumVal);
                }

                // Editor setup info for the setup bank path must be loaded before Initialize is
                // called below.
                foreach (var userParam in m_vssUserParameters)
                {
                    if (userParam.Value.GetParameterDefinition() == VssUserParameterDefinition.SetupBankPath)
                    {
                        VoxSoundSystemFramework.LoadEditorSetupInfo((string)(userParam.Value.GetParameterValue()));
                    }
                }

                // The performance option system will call ApplyPerformanceOption with settings
                // named like the dictionary keys.
                World.GetApplicationSystem<PerformanceOptionSystem>().AddApplier(this);

                VoxSoundSystemFramework.Initialize();

                // Bank files under the resources root are watched only in the editor, and only
                // when the framework reports a root folder; otherwise m_fileSystemChangeListener
                // stays null.
                if (MainLoop.IsEditor)
                {
                    string vssRootFolder = VoxSoundSystemFramework.GetAudioResourcesRootFullPath();
                    if (vssRootFolder != null)
                    {
                        m_fileSystemChangeListener = new VssFileSystemListener(vssRootFolder, "*.vssbnk");
                        m_fileSystemChangeListener.RegisterFileSystemChangeHandler(this);
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            // Unsubscribes the handler that the constructor subscribed; both steps are skipped in
            // headless mode.
            PropertyProviderChanged -= OnPropertyProviderChanged;

            // The null check covers an editor run in which no resources root was found in
            // OnCreate.
            if (MainLoop.IsEditor && m_fileSystemChangeListener != null)
                m_fileSystemChangeListener.UnregisterFileSystemChangeHandler(this);

            // The framework is shut down before the base class is destroyed.
            VoxSoundSystemFramework.CleanShutdown();

            m_logLevels.Clear();

            base.OnDestroy();
        }

        /// <summary>
        /// Returns the value of the first parameter whose definition is SetupBankPath, or null when
        /// there is none or in headless mode; OnChanged, OnRenamed and OnError use the null to do
        /// nothing.
        /// </summary>
        private string GetSetupBankRelativeFileName()
        {
            if (GameApplication.Instance.Args.Headless)
                return null;

            foreach (var userParam in m_vssUserParameters)
            {
                if (userParam.Value.GetParameterDefinition() == VssUserParameterDefinition.SetupBankPath)
                {
                    return (string)(userParam.Value.GetParameterValue());
                }
            }

            return null;
        }

        /// <summary>
        /// Reloads both the editor setup info and the data bank from the same relative file name;
        /// OnChanged posts this after the bank file changes on disk.
        /// </summary>
        private void ReloadBank()
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            string relativeFilename = GetSetupBankRelativeFileName();

            if (relativeFilename != null)
            {
                VoxSoundSystemFramework.LoadEditorSetupInfo(relativeFilename);
                VoxSoundSystemFramework.LoadDataBank(relativeFilename);
            }
        }

        /// <summary>
        /// Walks the framework's user parameters by index, wraps each in a typed object and pushes
        /// its value straight back to the framework.
        /// </summary>
        private void GetVssUserParameters()
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            int userParametersCount = VoxSoundSystemFramework.GetUserParametersCount();
            for (int paramIndex = 0; paramIndex < userParametersCount; paramIndex++)
            {
                VssUserParameterType paramType = (VssUserParameterType)VoxSoundSystemFramework.GetUserParameterType(paramIndex);
                VssUserParameterDefinition paramDefinition = (VssUserParameterDefinition)VoxSoundSystemFramework.GetUserParameterDefinition(paramIndex);
                string paramValue = VoxSoundSystemFramework.GetUserParameterValue(paramIndex);

                // An empty setup bank path becomes "Audio/setup.vssbnk" before both the wrapper
                // and the framework see it, so both hold the default.
                if (paramDefinition == VssUserParameterDefinition.SetupBankPath && string.IsNullOrEmpty(paramValue))
                    paramValue = "Audio/setup.vssbnk";

                IVssUserParameter userParameter = VssUserParameterHelper.CreateUserParameter(paramType, paramDefinition, paramValue);

                // Types that CreateUserParameter does not handle give null and are skipped; a
                // later parameter with the same name overwrites an earlier one.
                if (userParameter != null)
                {
                    String paramName = VssUserParameterHelper.GetUserParameterName(paramDefinition);

                    m_vssUserParameters[paramName] = userParameter;

                    VoxSoundSystemFramework.SetUserParameter((int)paramDefinition, (int)paramType, paramValue);
                }
            }
        }

        #region IPerformanceOptionApplier
        /// <summary>
        /// Only settings that match a user parameter name are handled, and true is returned for
        /// them; any other setting gives false.
        /// </summary>
        public bool ApplyPerformanceOption(string setting, object value)
        {
            if (GameApplication.Instance.Args.Headless)
                return false;

            if (m_vssUserParameters.ContainsKey(setting))
            {
                m_vssUserParameters[setting].SetParameterValue(setting, value);

                // A new setup bank path reloads the editor setup info here, but not the data bank.
                if (m_vssUserParameters[setting].GetParameterDefinition() == VssUserParameterDefinition.SetupBankPath)
                {
                    VoxSoundSystemFramework.LoadEditorSetupInfo((string)(m_vssUserParameters[setting].GetParameterValue()));
                }
                return true;
            }
            return false;
        }

        #endregion

        #region IPropertyProvider
        public event EventHandler PropertyProviderChanged;

        public IEnumerable<string> GetPropertyNames()
        {
            // In headless mode the constructor skips filling the dictionary, so this yields no
            // names.
            return m_vssUserParameters.Keys;
        }

        public bool ProvidesAllUnknownProperties()
        {
            return true;
        }

        public bool HasProperty(string name)
        {
            if (GameApplication.Instance.Args.Headless)
                return false;

            return m_vssUserParameters.ContainsKey(name);
        }

        public Type GetPropertyType(string name)
        {
            if (GameApplication.Instance.Args.Headless)
                return null;

            if (m_vssUserParameters.ContainsKey(name))
            {
                return m_vssUserParameters[name].GetPropertyType();
            }
            return null;
        }

        public object GetPropertyValue(string name)
        {
            if (GameApplication.Instance.Args.Headless)
                return null;

            if (m_vssUserParameters.ContainsKey(name))
            {
                return m_vssUserParameters[name].GetParameterValue();
            }
            return null;
        }

        public IEnumerable<Attribute> GetPropertyAttributes(string name)
        {
            if (GameApplication.Instance.Args.Headless)
                return null;

            if (m_vssUserParameters.ContainsKey(name))
            {
                return m_vssUserParameters[name].GetParameterAttributes();
            }
            return null;
        }

        /// <summary>
        /// A null value removes the parameter, so it is no longer a property or an option; a
        /// non-null value for a name that is not in the dictionary makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            if (value != null)
            {
                m_vssUserParameters[name].SetParameterValue(name, value);
            }
            else
            {
                m_vssUserParameters.Remove(name);
            }
        }

        private void OnPropertyProviderChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region IVssFileSystemChangeHandler
        /// <summary>
        /// Receives batched events from the listener's timer thread. A reload happens only for a
        /// Changed event, not Deleted, whose file name matches the setup bank's file name. The
        /// names are compared alone, so a same-named bank in another subfolder also matches. The
        /// reload is posted to the application context rather than run on the calling thread.
        /// </summary>
        public void OnChanged(FileSystemEventArgs e)
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            string setupBankRelativeFileName = GetSetupBankRelativeFileName();

            // Do nothing if no setup bank has been set for the current profile
            if (setupBankRelativeFileName == null)
                return;

            string currentFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(setupBankRelativeFileName);
            // e.Name is relative to the watched root and can include subfolders, because the
            // listener watches subdirectories.
            string changedFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(e.Name);

            if ((currentFileName != null) && (changedFileName != null) &&
                (currentFileName.CompareTo(changedFileName) == 0) &&
                (e.ChangeType == WatcherChangeTypes.Changed))
            {
                GameApplication.Instance.Context.Post(
                    unused => ReloadBank(),
                    null);
            }
        }

        public void OnRenamed(RenamedEventArgs e)
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            string setupBankRelativeFileName = GetSetupBankRelativeFileName();

            // Do nothing if no setup bank has been set for the current profile
            if (setupBankRelativeFileName == null)
                return;

            string currentFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(setupBankRelativeFileName);
            string changedFileName = e.Name;
        }

        public void OnError(ErrorEventArgs e)
        {
            if (GameApplication.Instance.Args.Headless)
                return;

            if (e.GetException() == null)
                return; // No error

            string setupBankRelativeFileName = GetSetupBankRelativeFileName();

            // Do nothing if no setup bank has been set for the current profile
            if (setupBankRelativeFileName == null)
                return;

            string currentFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(setupBankRelativeFileName);
        }

        #endregion
    }
}
