/*
 * Settings for one project identified by LinkedProjectType, with XML save and load. Most folder
 * and file names have a settable form and a get-only Local form. ValidateOutputFilePaths checks
 * project and config paths selectively through two flags.
 */
using System.Collections.Generic;
using System.Xml;

namespace ValtaTo.Interfaces
{
	/// <summary>
	/// Wcf is 0 and the default value.
	/// </summary>
	public enum LinkedProjectType
	{
		Wcf,
		Wpf,
		Winf,
		Webf,
		Mvc,
		Console,
		Microservice,
		ClassLib
	}

	public interface ILinkedProjectSettings
	{
		// methods
		void SaveSettings(XmlTextWriter applicationConfiguration);
		void LoadSettings(XmlNode node);
		/// <summary>
		/// Returns object, so callers must cast; AdditionalAttributes is likewise untyped.
		/// </summary>
		object Attribute(string key);
		bool ValidateOutputFilePaths(bool includeProject, bool includeConfig, ref string errMsg);

		// properties
		LinkedProjectType LinkedProjectType { get; set; }

		bool Generate { get; set; }
		string ProjectNamespace { get; set; }
		string ProjectFolder { get; set; }
		string ProjectRootFolder { get; set; }
		string ProjectFolderLocal { get; }
		string ProjectFileName { get; set; }
		string ProjectFileNameLocal { get; }
		string ProjectConfigFileName { get; set; }
		string ProjectConfigFileNameLocal { get; }
		string ProjectDbConfigFileName { get; set; }
		string ProjectDbConfigFileNameLocal { get; }
		bool ProjectFileNameRequired { get; set; }
		bool ConfigFileNameRequired { get; set; }

		string DotNetVersion { get; set; }

		Dictionary<string, object> AdditionalAttributes { get; }
	}
}
