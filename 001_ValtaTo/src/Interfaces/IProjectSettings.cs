/*
 * One project's settings: name, language, general settings, its data sources as an
 * ObservableCollection, and save overloads with and without a caller-supplied XmlTextWriter.
 * ProjectRootFolder is write-only. UniqueProjectFilenames takes flags for auto-configured-only and
 * local paths.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace ValtaTo.Interfaces
{
	public interface IProjectSettings
	{
		// methods
		bool			ValidateOutputFilePaths(ref string msg);
		void			Save();
		void			Save(XmlTextWriter applicationConfiguration);
		void			LicenseUpdated();

		// properties
		string			ProjectRootFolder { set; }
		string			ProjectName { get; set; }
		string			CodeLanguage { get; set; }
		string			DefaultParentFolder { get; }
		bool IsNonTrialLicense { get; }
		bool IsTrialLicense { get; }
		bool IsProfessionalLicense { get; }


		IGeneralSettings GeneralSettings { get; }

		ObservableCollection<IDataSource>	ListDataSources	{ get; }

		IList<string> UniqueProjectFilenames(bool onlyAutoConfigured, bool localPath);
	}
}
