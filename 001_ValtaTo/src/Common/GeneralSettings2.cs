/*
 * Holds the generator's general option flags, a list of linked project settings and a list of
 * escaped filenames, and writes them to and reads them from XML. SaveSettings writes one element
 * per flag, then a linkedprojects block and an escapedfiles block. LoadSettings first resets state
 * through Initialize, then reads the same element names and builds one settings object per linked
 * project from its linkedprojecttype text. Setters raise PropertyChanged for their own name and
 * for the computed names that depend on them. Several computed Enabled properties turn false when
 * an Mvc linked project is set to generate.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Interfaces;
using System.Xml;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValtaTo.Common {
	//A class that holds various general settings
	public sealed class GeneralSettings2 : INotifyPropertyChanged, IGeneralSettings {
		/// <summary>
		/// Backing field for GenerateInterfaceDefinitions, not for a property named after it.
		/// </summary>
		private bool _generateRepositoryPatternInterfaceDefinitions;
		private bool _generateConcurrencyManagement;
		/// <summary>
		/// Backing field for GenerateRepositoryPattern.
		/// </summary>
		private bool _generateGenericRepositories;
		private bool _generateInjectionAttributes;
		private bool _generateLoggingSupport;
		private bool _generateExceptionHandlingSupport;
		private bool _generateUnitOfWorkSupport;
		/// <summary>
		/// Linked projects in load order. Initialize replaces this list with a new one, and
		/// LoadSettings then appends to it.
		/// </summary>
		private IList<ILinkedProjectSettings> _linkedProjectSettings;
		/// <summary>
		/// Observable, so additions made by LoadSettings or through EscapedFilenames are visible to
		/// bound views.
		/// </summary>
		private ObservableCollection<string> _escapedFilenames;
		/// <summary>
		/// Returned by ConcurrencyField. It is never saved or loaded, so it cannot be changed per
		/// solution.
		/// </summary>
		private const string _concurrencyField = "ctr_version";


		/// <summary>
		/// Raised with null event args by the GenerateConcurrencyManagement setter, after
		/// PropertyChanged.
		/// </summary>
		public event EventHandler OnConcurrencyManagementChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initialize does not reset _generateSamples or _scriptableEnvironment, so LoadSettings
		/// keeps their current values unless the XML has a gensamples element.
		/// ScriptableEnvironment is never read from XML.
		/// </summary>
		private bool _generateSamples = false;
		private bool _autoModifyProjects = true;
		private bool _autoModifyProjectConfigFiles = true;
		private bool _scriptableEnvironment = true;

		public GeneralSettings2() {
			Initialize();
		}

		/// <summary>
		/// Writes fields directly rather than through the setters, so no change notifications fire
		/// and no linked project is touched. Both lists are new instances, so a reference taken
		/// earlier from LinkedProjects or EscapedFilenames stops tracking this object after
		/// LoadSettings.
		/// </summary>
		private void Initialize() {
			_generateRepositoryPatternInterfaceDefinitions = false;
			_generateConcurrencyManagement = false;
			_generateGenericRepositories = false;
			_generateInjectionAttributes = false;
			_generateLoggingSupport = false;
			_generateExceptionHandlingSupport = false;
			_generateUnitOfWorkSupport = false;
			_linkedProjectSettings = new List<ILinkedProjectSettings>();
			this._autoModifyProjects = true;
			this._autoModifyProjectConfigFiles = true;
			this._escapedFilenames = new ObservableCollection<string>();
		}

		//Save important information to be reloaded when this solution is loaded
		public void SaveSettings(XmlTextWriter applicationConfiguration) {
			// Writes child elements into whatever element the caller has already opened; the
			// caller also closes it. bool.ToString yields "True" or "False", which LoadSettings
			// compares against bool.TrueString.
			applicationConfiguration.WriteElementString("automaticallymodifyprojectfiles", AutomaticallyModifyProjectFiles.ToString());
			applicationConfiguration.WriteElementString("automaticallymodifyprojectconfigfiles", AutomaticallyModifyProjectConfigFiles.ToString());
			applicationConfiguration.WriteElementString("geninterfacedefinitions", GenerateInterfaceDefinitions.ToString());
			applicationConfiguration.WriteElementString("genconcurrencymanagement", GenerateConcurrencyManagement.ToString());
			applicationConfiguration.WriteElementString("genrepositorypattern", GenerateRepositoryPattern.ToString());
			applicationConfiguration.WriteElementString("geninjectionattributes", GenerateInjectionAttributes.ToString());
			applicationConfiguration.WriteElementString("genloggingsupport", GenerateLoggingSupport.ToString());
			applicationConfiguration.WriteElementString("genexceptionhandlingsupport", GenerateExceptionHandlingSupport.ToString());
			applicationConfiguration.WriteElementString("genunitofworkpattern", GenerateUnitOfWorkPattern.ToString());
			applicationConfiguration.WriteElementString("gensamples", GenerateSamples.ToString());


			// Each project writes its own content inside its linkedproject element. LoadSettings
			// later expects a linkedprojecttype child in that content.
			applicationConfiguration.WriteStartElement("linkedprojects");
			foreach (var lp in _linkedProjectSettings) {
				applicationConfiguration.WriteStartElement("linkedproject");
				lp.SaveSettings(applicationConfiguration);
				applicationConfiguration.WriteEndElement();
			}
			applicationConfiguration.WriteEndElement();

			// One filename element per entry, in list order.
			applicationConfiguration.WriteStartElement("escapedfiles");
			foreach (var f in _escapedFilenames) {
				applicationConfiguration.WriteElementString("filename", f);
			}
			applicationConfiguration.WriteEndElement();


		}


		/// <summary>
		/// node must be the element that SaveSettings wrote into. Any missing element leaves the
		/// value Initialize set.
		/// </summary>
		public void LoadSettings(string projectRootFolder, XmlNode node) {
			Initialize();

			//Load the settings from the xmlfile
			var autoModifyProjectsNode = node.SelectSingleNode("automaticallymodifyprojectfiles");
			if (autoModifyProjectsNode != null) {
				AutomaticallyModifyProjectFiles = (autoModifyProjectsNode.InnerText == bool.TrueString);
			}
			var autoModifyProjectConfigFilesNode = node.SelectSingleNode("automaticallymodifyprojectconfigfiles");
			if (autoModifyProjectConfigFilesNode != null) {
				AutomaticallyModifyProjectConfigFiles = (autoModifyProjectConfigFilesNode.InnerText == bool.TrueString);
			}

			var genInterfaceDefinitionsNode = node.SelectSingleNode("geninterfacedefinitions");
			if (genInterfaceDefinitionsNode != null) {
				this.GenerateInterfaceDefinitions = (genInterfaceDefinitionsNode.InnerText == bool.TrueString);
			}
			var genConcurrencyManagementNode = node.SelectSingleNode("genconcurrencymanagement");
			if (genConcurrencyManagementNode != null) {
				this.GenerateConcurrencyManagement = (genConcurrencyManagementNode.InnerText == bool.TrueString);
			}
			var genRepositoryPatternNode = node.SelectSingleNode("genrepositorypattern");
			if (genRepositoryPatternNode != null) {
				this.GenerateRepositoryPattern = (genRepositoryPatternNode.InnerText == bool.TrueString);
			}
			var genInjectionAttributesNode = node.SelectSingleNode("geninjectionattributes");
			if (genInjectionAttributesNode != null) {
				this.GenerateInjectionAttributes = (genInjectionAttributesNode.InnerText == bool.TrueString);
			}
			var genLoggingSupportNode = node.SelectSingleNode("genloggingsupport");
			if (genLoggingSupportNode != null) {
				this.GenerateLoggingSupport = (genLoggingSupportNode.InnerText == bool.TrueString);
			}
			var genExceptionHandlingSupportNode = node.SelectSingleNode("genexceptionhandlingsupport");
			if (genExceptionHandlingSupportNode != null) {
				this.GenerateExceptionHandlingSupport = (genExceptionHandlingSupportNode.InnerText == bool.TrueString);
			}
			var genUnitOfWorkNode = node.SelectSingleNode("genunitofworkpattern");
			if (genUnitOfWorkNode != null) {
				this.GenerateUnitOfWorkPattern = (genUnitOfWorkNode.InnerText == bool.TrueString);
			}
			var genSamplesNode = node.SelectSingleNode("gensamples");
			if (genSamplesNode != null) {
				this.GenerateSamples = (genSamplesNode.InnerText == bool.TrueString);
			}

			// Every child of linkedprojects must contain a linkedprojecttype element; otherwise
			// xmlNode is null and reading InnerText throws a NullReferenceException.
			var linkedProjectsNode = node.SelectSingleNode("linkedprojects");
			if (linkedProjectsNode != null) {
				foreach (XmlNode lpNode in linkedProjectsNode.ChildNodes) {
					var xmlNode = lpNode.SelectSingleNode("linkedprojecttype");
					// Lowered so the text matches the lowered enum names whatever its casing.
					var linkedProjectType = xmlNode.InnerText.ToLower();
					ILinkedProjectSettings linkedProjectSetting = null;

					// These five types share the base settings class. Wcf, Wpf and Mvc each get a
					// dedicated class, and any other text leaves linkedProjectSetting null.
					if ((linkedProjectType == LinkedProjectType.Console.ToString().ToLower())
					 || (linkedProjectType == LinkedProjectType.Winf.ToString().ToLower())
					 || (linkedProjectType == LinkedProjectType.Webf.ToString().ToLower())
					 || (linkedProjectType == LinkedProjectType.Microservice.ToString().ToLower())
					 || (linkedProjectType == LinkedProjectType.ClassLib.ToString().ToLower())) {
						// Enum.Parse receives the original, unlowered text and is called without
						// ignoreCase. The stored text must therefore match the enum member's exact
						// spelling, even though the lowered check above accepts any casing.
						linkedProjectSetting = new LinkedProjectSettingsBase(projectRootFolder, (LinkedProjectType)Enum.Parse(typeof(LinkedProjectType), xmlNode.InnerText));
						linkedProjectSetting.LoadSettings(lpNode);
					} else if (linkedProjectType == LinkedProjectType.Wcf.ToString().ToLower()) {
						linkedProjectSetting = new LinkedProjectSettingsWcf(projectRootFolder);
						linkedProjectSetting.LoadSettings(lpNode);
					} else if (linkedProjectType == LinkedProjectType.Wpf.ToString().ToLower()) {
						linkedProjectSetting = new LinkedProjectSettingsWpf(projectRootFolder);
						linkedProjectSetting.LoadSettings(lpNode);
					} else if (linkedProjectType == LinkedProjectType.Mvc.ToString().ToLower()) {
						linkedProjectSetting = new LinkedProjectSettingsMvc(projectRootFolder);
						linkedProjectSetting.LoadSettings(lpNode);
					}


					// Projects of an unrecognised type are dropped without error. Loaded ones take
					// the two auto-modify flags read earlier, because those flags are read before
					// this loop.
					if (linkedProjectSetting != null) {
						linkedProjectSetting.ConfigFileNameRequired = this.AutomaticallyModifyProjectConfigFiles;
						linkedProjectSetting.ProjectFileNameRequired = this.AutomaticallyModifyProjectFiles;
						_linkedProjectSettings.Add(linkedProjectSetting);
					}
				}
			}

			// Adds the InnerText of every child node, whatever its element name.
			var escapedFilesNode = node.SelectSingleNode("escapedfiles");
			if (escapedFilesNode != null) {
				foreach (XmlNode fNode in escapedFilesNode.ChildNodes) {
					this._escapedFilenames.Add(fNode.InnerText);
				}
			}
		}

		/// <summary>
		/// Returns true at once when GenerateSamples is false. Otherwise it asks each linked
		/// project whose Generate is true to validate, in list order. It returns false at the first
		/// failure and leaves that project's message in errMsg. For example, with projects A
		/// (generates, fails) and B (generates), B is never checked.
		/// </summary>
		public bool ValidateOutputFilePaths(ref string errMsg) {
			if (!this.GenerateSamples)
				return true;

			foreach (var lps in this.LinkedProjects) {
				if (lps.Generate)
					if (!lps.ValidateOutputFilePaths(this.AutomaticallyModifyProjectFiles, this.AutomaticallyModifyProjectConfigFiles, ref errMsg))
						return false;
			}
			return true;
		}

	
	
		/// <summary>
		/// True when any linked project has Generate set, whatever the value of GenerateSamples.
		/// With no linked projects it is false.
		/// </summary>
		public bool SampleGenerationRequired {
			get {
				return this.LinkedProjects.Any(lp => lp.Generate);
			}
		}


		//Determines if the sample source code is created
		public bool GenerateSamples {
			get { return this._generateSamples; }
			set {
				this._generateSamples = value;
				// Also notifies the computed names that bound views read, so they re-query them.
				if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateSamples"));
				if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SampleGenerationRequired"));
				if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("OperationsConfigurable"));
			}
		}

		//Determines if we need to update the existing project file else the project file must be manually modified
		public bool AutomaticallyModifyProjectFiles {
			// Only when a PropertyChanged handler is attached are the related names raised and the
			// value copied to each linked project's ProjectFileNameRequired. Without a handler,
			// only the field changes.
			get { return _autoModifyProjects; }
			set {
				this._autoModifyProjects = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("AutomaticallyModifyProjectFiles"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WCFProjectFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WPFProjectFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WINFProjectFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WEBFProjectFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("MVCProjectFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("ConsoleProjectFileNameRequired"));

					foreach (var lp in LinkedProjects) {
						lp.ProjectFileNameRequired = value;
					}
				}
			}
		}

		//Determines if we need to update the existing config/webconfig file else the config file must be manually modified
		public bool AutomaticallyModifyProjectConfigFiles {
			// Same pattern as AutomaticallyModifyProjectFiles, for ConfigFileNameRequired. The
			// copy to projects happens only when a handler is attached.
			get { return _autoModifyProjectConfigFiles; }
			set {
				this._autoModifyProjectConfigFiles = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("AutomaticallyModifyProjectConfigFiles"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WCFConfigFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WPFConfigFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WINFConfigFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("WEBFConfigFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("MVCConfigFileNameRequired"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("ConsoleConfigFileNameRequired"));

					foreach (var lp in LinkedProjects) {
						lp.ConfigFileNameRequired = value;
					}
				}
			}
		}


		/// <summary>
		/// A plain flag. It raises no notification and is neither saved nor loaded.
		/// </summary>
		public bool ScriptableEnvironment {
			get { return this._scriptableEnvironment; }
			set {
				this._scriptableEnvironment = value;
			}
		}

		//Determines if the source code for the interface definitions is created
		public bool GenerateInterfaceDefinitions {
			get { return this._generateRepositoryPatternInterfaceDefinitions; }
			set {
				// Also notifies GenerateRepositoryPattern and both Enabled names, since
				// RepositoryPatternOptionEnabled and InjectionOptionEnabled read this value.
				this._generateRepositoryPatternInterfaceDefinitions = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateInterfaceDefinitions"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateRepositoryPattern"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("RepositoryPatternOptionEnabled"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("InjectionOptionEnabled"));
				}
			}
		}

		//Determines if the source code for concurrency management is created
		public bool GenerateConcurrencyManagement {
			get { return this._generateConcurrencyManagement; }
			set {
				this._generateConcurrencyManagement = value;
				if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateConcurrencyManagement"));
				// The value is set before either notification, so handlers read the new value.
				if (OnConcurrencyManagementChanged != null) this.OnConcurrencyManagementChanged(this, null);
			}
		}


		//Name of the column used for concurrency management
		public string ConcurrencyField {
			get { return _concurrencyField; }
		}

		//Determines if the source code for the Generic Repositories are created
		public bool GenerateRepositoryPattern {
			// Notifies only the Enabled names; it does not raise GenerateInterfaceDefinitions.
			get { return this._generateGenericRepositories; }
			set {
				this._generateGenericRepositories = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateRepositoryPattern"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("RepositoryPatternOptionEnabled"));
					this.PropertyChanged(this, new PropertyChangedEventArgs("InjectionOptionEnabled"));
				}
			}
		}

		/// <summary>
		/// Notifies only its own name; no computed property here reads this value.
		/// </summary>
		public bool GenerateInjectionAttributes {
			get { return this._generateInjectionAttributes; }
			set {
				this._generateInjectionAttributes = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateInjectionAttributes"));
				}
			}
		}

		//Determines if the source code for the logging utilities are created and if the generated logic makes use of these utilities.
		public bool GenerateLoggingSupport {
			get { return this._generateLoggingSupport; }
			set {
				this._generateLoggingSupport = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateLoggingSupport"));
				}
			}
		}

		//Determines if the source code for the exception handling utilities are created and if the generated logic makes use of these utilities.
		public bool GenerateExceptionHandlingSupport {
			get { return this._generateExceptionHandlingSupport; }
			set {
				this._generateExceptionHandlingSupport = value;
				if (this.PropertyChanged != null) {
					this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateExceptionHandlingSupport"));
				}
			}
		}

		//Determines if the source code for the Unit of Work helpers are created and if the generated logic makes use of these utilities.
		public bool GenerateUnitOfWorkPattern {
			get { return this._generateUnitOfWorkSupport; }
			set {
				this._generateUnitOfWorkSupport = value;
				if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("GenerateUnitOfWorkPattern"));
			}
		}

		//Returns the list of escaped filenames
		public ObservableCollection<string> EscapedFilenames {
			get { return _escapedFilenames; }
		}

		/// <summary>
		/// For example, with an Mvc linked project whose Generate is true, this is false even when
		/// GenerateInterfaceDefinitions is true. With no Mvc project, or one that does not
		/// generate, it equals GenerateInterfaceDefinitions.
		/// </summary>
		public bool RepositoryPatternOptionEnabled {
			get {
				return (!this.GenerateLinkedProject(LinkedProjectType.Mvc) && this.GenerateInterfaceDefinitions);
			}
		}

		/// <summary>
		/// Needs both the interface and repository flags on, and no generating Mvc project. Both of
		/// those setters raise this name.
		/// </summary>
		public bool InjectionOptionEnabled {
			get {
				return (!this.GenerateLinkedProject(LinkedProjectType.Mvc) && this.GenerateInterfaceDefinitions && this.GenerateRepositoryPattern);
			}
		}

		/// <summary>
		/// Depends only on the Mvc project. No setter here raises a change notification for this
		/// name.
		/// </summary>
		public bool InterfaceOptionEnabled {
			get {
				return (!this.GenerateLinkedProject(LinkedProjectType.Mvc));
			}
		}

		public bool UnitOfWorkOptionEnabled {
			get {
				return (!this.GenerateLinkedProject(LinkedProjectType.Mvc));
			}
		}

		//Returns the list of linkedprojects
		public IList<ILinkedProjectSettings> LinkedProjects {
			get {
				return this._linkedProjectSettings;
			}
		}

		//Helper functions like wrapping some LINQ stuff. Makes it easier to read code
		public bool GenerateLinkedProject(LinkedProjectType type) {
			return this.HasLinkedProjectOfType(type) && this.LinkedProject(type).Generate;
		}

		//Helper functions like wrapping some LINQ stuff. Makes it easier to read code
		public bool HasLinkedProjectOfType(LinkedProjectType type) {
			return this._linkedProjectSettings.Any(lp => lp.LinkedProjectType == type);
		}

		//Helper functions like wrapping some LINQ stuff. Makes it easier to read code
		public ILinkedProjectSettings LinkedProject(LinkedProjectType type) {
			// Returns null when no project has that type; if several do, the first in list order
			// wins.
			return this.LinkedProjects.FirstOrDefault(lp => lp.LinkedProjectType == type);
		}

		//Helper functions like wrapping some LINQ stuff. Makes it easier to read code
		public object LinkedProjectAdditionalAttribute(LinkedProjectType type, string key) {
			// First throws InvalidOperationException when no project has that type, unlike
			// LinkedProject, which returns null.
			return this._linkedProjectSettings.First(lp => lp.LinkedProjectType == type).AdditionalAttributes[key];
		}
	}
}
