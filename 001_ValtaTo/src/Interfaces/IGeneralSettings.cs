/*
 * Solution-wide generation switches, project-file modification flags and linked project settings.
 * Each Generate option is settable, while the four OptionEnabled properties are get-only.
 * OnConcurrencyManagementChanged is a separate plain EventHandler alongside PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ValtaTo.Interfaces
{
	public interface IGeneralSettings
	{
		bool GenerateSamples						{ get; set; }
		bool GenerateExceptionHandlingSupport		{ get; set; }
		bool GenerateInterfaceDefinitions			{ get; set; }
		bool GenerateConcurrencyManagement			{ get; set; }
		bool GenerateLoggingSupport					{ get; set; }
		bool GenerateInjectionAttributes			{ get; set; }
		bool GenerateUnitOfWorkPattern				{ get; set; }
		bool GenerateRepositoryPattern				{ get; set; }

		ObservableCollection<string>				EscapedFilenames { get; }

        bool AutomaticallyModifyProjectFiles		{ get; set; }
        bool AutomaticallyModifyProjectConfigFiles  { get; set; }

	    bool ScriptableEnvironment                  { get; set; }
		/// <summary>
		/// Get-only, unlike the GenerateConcurrencyManagement switch.
		/// </summary>
		string										ConcurrencyField							{ get; }

		/// <summary>
		/// LinkedProjects is an IList; the three methods below look projects up by
		/// LinkedProjectType.
		/// </summary>
		System.Collections.Generic.IList<ILinkedProjectSettings> LinkedProjects { get; }
		bool GenerateLinkedProject(LinkedProjectType type);
		bool HasLinkedProjectOfType(LinkedProjectType type);
		ILinkedProjectSettings LinkedProject(LinkedProjectType type);

		event EventHandler							OnConcurrencyManagementChanged;
		event PropertyChangedEventHandler			PropertyChanged;

		bool RepositoryPatternOptionEnabled { get; }
		bool InjectionOptionEnabled { get; }
		bool InterfaceOptionEnabled { get; }
		bool UnitOfWorkOptionEnabled { get; }
	}
}
