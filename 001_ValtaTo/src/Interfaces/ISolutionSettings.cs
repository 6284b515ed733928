/*
 * Solution-level state: the project list and the selected project, loading from a configuration
 * file with an upgrade check, saving, path validation and licence flags. Changes to
 * SelectedProject have their own EventHandler event, OnSelectedProjectChanged.
 */
using System;
using System.Collections.ObjectModel;

namespace ValtaTo.Interfaces
{
	public interface ISolutionSettings
	{
		// methods
		void			Save();
		/// <summary>
		/// forceUpgrade is a separate argument, and ProjectUpgradeRequired takes the same
		/// configuration file path.
		/// </summary>
		void			Load(string configurationFile, bool forceUpgrade);
		bool			ProjectUpgradeRequired(string configurationFile);
		bool			ValidateOutputFilePaths(ref string msg);
		void			LicenseUpdated();
		void			DeleteProjectSettings(IProjectSettings project);

		// properties
		ObservableCollection<IProjectSettings>	Projects	{ get; }
		IProjectSettings								SelectedProject
		                                                    {
		                                                        get;
		                                                        set;
		                                                    }

	    /// <summary>
	    /// Get-only guard exposed next to DeleteProjectSettings.
	    /// </summary>
	    bool CanDeleteProject { get; }
		event EventHandler			OnSelectedProjectChanged;

		// properties
		bool IsVisualStudioEnvironment { get; }

		Enums.Environment Environment { get; }

		bool BuildSolution { get; set; }
		bool RefreshServices { get; set; }
		string SolutionLocation { get; set; }
		string SolutionName { get; set; }
		string SolutionFileName { get; }

		bool IsNonTrialLicense { get; }
		bool IsTrialLicense { get; }
		bool IsProfessionalLicense { get; }

		ValtaTo.Common.License Licence { get; }
	}
}
