/*
 * Holds the choices made in a project-creation wizard (project name and folder, which kind of
 * project to generate, the database type and the selected environment) and reports changes to
 * bound views through PropertyChanged. The constructor fixes the license, the triggering
 * environment and the code language. The license decides which project kinds are offered, and the
 * selected environment decides whether the AspCore2 option stays open. Setting the name or
 * location also raises a change for the derived ProjectFileName, and changing SelectedEnvironment
 * can clear the AspCore2 flag. WizardProjectType reduces the separate flags to a single project
 * kind.
 */
using System.ComponentModel;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    public sealed class WizardWrapperData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both environment fields start from env. Afterwards only SelectedEnvironment can change,
        /// so CodeTriggerEnvironment keeps the value the wizard was opened with.
        /// </summary>
        public WizardWrapperData(License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage)
        {
            _license = license;
            _codeTriggerEnvironment = env;
            _selectedEnvironment = env;
            _eCodeLanguage = eCodeLanguage;
        }

        private string _projectName;
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // ProjectFileName is built from this name, so a second change is raised for it and
                // bound views refresh the path too.
                _projectName = value.UppercaseFirst();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProjectName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProjectFileName"));
            }
        }

        private string _projectLocation;
        public string ProjectLocation
        {
            get { return _projectLocation; }
            set
            {
                // Like ProjectName, a new location also changes ProjectFileName, so both names are
                // announced.
                _projectLocation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProjectLocation"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProjectFileName"));
            }
        }

        public string ProjectFileName
        {
            get
            {
                // Each part is added only when non-empty. For example, location "C:\Work" and name
                // "Shop" give "C:\Work\Shop.cdp", a location with no name gives "C:\Work\", and a
                // name with no location gives "Shop.cdp". With both null the result is null.
                string fileName = ProjectLocation;

                if (!string.IsNullOrEmpty(ProjectLocation))
                {
                    fileName += @"\";
                }

                if (!string.IsNullOrEmpty(ProjectName))
                {
                    fileName += ProjectName + ".cdp";
                }
                return fileName;
            }
        }

        /// <summary>
        /// The project-kind flags below only store their value and raise no change event. Nothing
        /// here keeps just one of them true; WizardProjectType decides which one wins.
        /// </summary>
        private bool _dbToClassLibrary;
        public bool DBToClassLibrary
        {
            get { return _dbToClassLibrary; }
            set
            {
                _dbToClassLibrary = value;
            }
        }

        private bool _dbToWPF;
        public bool DBToWPF
        {
            get { return _dbToWPF; }
            set
            {
                _dbToWPF = value;
            }
        }

        private bool _dbToASP;
        public bool DBToASP
        {
            get { return _dbToASP; }
            set
            {
                _dbToASP = value;
            }
        }


        private bool _dbToWINF;
        public bool DBToWINF
        {
            get { return _dbToWINF; }
            set
            {
                _dbToWINF = value;
            }
        }

        private bool _dbToMicroservice;
        public bool DBToMicroservice
        {
            get { return _dbToMicroservice; }
            set
            {
                _dbToMicroservice = value;
            }
        }

        private bool _dbToRestApi;
        public bool DBToRestApi
        {
            get { return _dbToRestApi; }
            set
            {
                _dbToRestApi = value;
            }
        }

        private bool _dbToAspCore2;
        public bool DBToAspCore2
        {
            get { return _dbToAspCore2; }
            set
            {
                _dbToAspCore2 = value;
            }
        }

        private bool _dbToNetCore2ClassLib;
        public bool DBToNetCore2ClassLib
        {
            get { return _dbToNetCore2ClassLib; }
            set
            {
                _dbToNetCore2ClassLib = value;
            }
        }

        /// <summary>
        /// The two multi-tier flags follow the same plain pattern as the DBTo flags.
        /// </summary>
        private bool _multiTierWcfProject;
        public bool MultiTierWcfProject
        {
            get { return _multiTierWcfProject; }
            set { _multiTierWcfProject = value; }
        }

        private bool _multiTierMvcProject;
        public bool MultiTierMvcProject
        {
            get { return _multiTierMvcProject; }
            set { _multiTierMvcProject = value; }
        }

        public string SafeProjectName
        {
            get
            {
                // Spaces and hyphens become underscores, so "My-Shop App" gives "My_Shop_App".
                // ProjectName must be set first, since calling Replace on a null string throws
                // NullReferenceException.
                string safeProjectName = ProjectName.Replace(" ", "_");
                safeProjectName = safeProjectName.Replace("-", "_");
                return safeProjectName;
            }
        }

        /// <summary>
        /// A Professional or Trial license unlocks the multi-tier, REST API, microservice and class
        /// library kinds. A Standard license additionally gets only the Wpf, Webf and Winf
        /// single-project kinds further down.
        /// </summary>
        public bool IsMultiMvcProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial;
            }
        }

        public bool IsAspCore2ProjectAvailable
        {
            get
            {
                // AspCore2 needs both a Professional or Trial license and VisualStudio2017 as the
                // selected environment. A Standard license returns false whatever the environment.
                if (!_license.IsProfessional && !_license.IsTrial)
                {
                    return false;
                }
                return SelectedEnvironment == Enums.Environment.VisualStudio2017;
            }
        }

        public bool IsMultiWcfProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial;
            }
        }

        public bool IsRestApiProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial;
            }
        }

        public bool IsMicroserviceProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial;
            }
        }


        public bool IsClassLibProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial;
            }
        }

        public bool IsSingleWpfProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial || _license.IsStandard;
            }
        }

        public bool IsSingleWebfProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial || _license.IsStandard;
            }
        }

        public bool IsSingleWinfProjectAvailable
        {
            get
            {
                return _license.IsProfessional || _license.IsTrial || _license.IsStandard;
            }
        }

        /// <summary>
        /// Starts as "SQLSERVER" and keeps that value until the setter is called.
        /// </summary>
        private string _DBTYPE = "SQLSERVER";
        public string DBTYPE
        {
            get { return _DBTYPE; }
            set { _DBTYPE = value; }
        }

        public WizardProjectType WizardProjectType
        {
            get
            {
                // The flags are checked in a fixed order and the first true one is returned, so if
                // several are set the earlier check wins. With DBToWPF and MultiTierMvcProject
                // both true the result is Wpf, not Mvc. Unknown is returned only when every flag
                // is false.
                if (DBToClassLibrary)
                {
                    return WizardProjectType.ClassLib;
                }
                if (DBToWINF)
                {
                    return WizardProjectType.Winf;
                }
                if (DBToASP)
                {
                    return WizardProjectType.Webf;
                }
                if (DBToWPF)
                {
                    return WizardProjectType.Wpf;
                }
                if (DBToMicroservice)
                {
                    return WizardProjectType.Microservice;
                }
                if (DBToRestApi)
                {
                    return WizardProjectType.RestApi;
                }
                if (MultiTierMvcProject)
                {
                    return WizardProjectType.Mvc;
                }
                if (MultiTierWcfProject)
                {
                    return WizardProjectType.Wcf;
                }
                if (DBToAspCore2)
                {
                    return WizardProjectType.AspCore2;
                }
                if (DBToNetCore2ClassLib)
                {
                    return WizardProjectType.NetCore2ClassLib;
                }

                return WizardProjectType.Unknown;
            }
        }

        public Enums.Environment SelectedEnvironment
        {
            get { return _selectedEnvironment; }
            set 
            { 
                _selectedEnvironment = value;
                // The field is cleared directly rather than through DBToAspCore2. Both change
                // events below are then raised so views re-read the availability and the flag.
                // They fire on every set, even when the environment is unchanged.
                if(_selectedEnvironment != Enums.Environment.VisualStudio2017)
                {
                    _dbToAspCore2 = false; // if visual studio environment wasn't set to VS2017, asp core 2 should not even be an option
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAspCore2ProjectAvailable"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DBToAspCore2"));
            }
        }

        private License _license;
        /// <summary>
        /// Read-only, so the license given to the constructor decides every availability check for
        /// the life of this object.
        /// </summary>
        public License License
        {
            get { return _license; }
        }

        private Enums.Environment _codeTriggerEnvironment;
        /// <summary>
        /// Fixed at construction, unlike SelectedEnvironment, which the wizard may change.
        /// </summary>
        public Enums.Environment CodeTriggerEnvironment
        {
            get { return _codeTriggerEnvironment; }
        }

        private Enums.CodeLanguage _eCodeLanguage;
        /// <summary>
        /// Supplied by the constructor and never changed here.
        /// </summary>
        public Enums.CodeLanguage eCodeLanguage
        {
            get { return _eCodeLanguage; }
        }

        public bool IsCodeTriggerVisualStudioEnvironment
        {
            get
            {
                // Looks at the triggering environment, not SelectedEnvironment. Only the six
                // listed Visual Studio values give true; any other environment value gives false.
                return _codeTriggerEnvironment == Enums.Environment.VisualStudio2010
                    || _codeTriggerEnvironment == Enums.Environment.VisualStudio2012
                    || _codeTriggerEnvironment == Enums.Environment.VisualStudio2013
                    || _codeTriggerEnvironment == Enums.Environment.VisualStudio2014
                    || _codeTriggerEnvironment == Enums.Environment.VisualStudio2015
                    || _codeTriggerEnvironment == Enums.Environment.VisualStudio2017;
            }
        }

        /// <summary>
        /// Backing field for SelectedEnvironment. It is set in the constructor without going
        /// through the setter, so no events fire then and the AspCore2 flag keeps its default of
        /// false.
        /// </summary>
        private Enums.Environment _selectedEnvironment;
    }
}
