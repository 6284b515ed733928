/*
 * Contract for one database source: connection checking and status, XML settings load and save,
 * the schema and business object collections, and entry points that build the domain and write
 * code. Preferences, general settings and the field type converter hang off it as get-only
 * properties. Changes are announced through events.
 */
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;

namespace ValtaTo.Interfaces
{
	public interface IDataSource
	{
		// methods
		bool	ValidateConnection(ref string errMsg, bool shortTimeout = false);
		bool	ValidateOutputFilePaths(ref string errMsg);
		/// <summary>
		/// Unlike the ref forms above, errMsg is out, so the implementation must assign it before
		/// any normal return.
		/// </summary>
		bool	RefreshDataSource(out string errMsg);

		void	SaveSettings(XmlTextWriter applicationConfiguration);
		void	LoadSettings(XmlNode settingsNode);

		Tuple<string, string>[] RunAspIdentitySchemaUpdate(string version = null);

		/// <summary>
		/// Returns void, so it offers callers no task to await.
		/// </summary>
		void	GenerateBusinessObjectsAsync();
		void	ShootAsync(ReportResultLineDelegate reportResultLineDelegate, ICodeWriter codeWriter, bool isTrial, ref List<ThingsToDoMessage> arrThingsToDo);



		// properties
		Enums.DataSourceType					DataSourceType				{ get; }
		string									DataSourceTypeName			{ get; }
		string									DataSourceID				{ get; }
		string									SmallImageUrl				{ get; }

		string									DataSourceName				{ get; set; }
		string									DataSourceDescription		{ get; }
		string									TrimmedDataSourceName		{ get; }
		BOPreferences							BOPreferences				{ get; }
		IDAOPreferences							DAOPreferences				{ get; }
		IGeneralSettings						GeneralSettings				{ get; }
		IFieldTypeConverter						FieldTypeConverter			{ get; }

		Enums.ConnectionStatus					ConnectionStatus			{ get; set; }
		int										ConnectionStatusInt			{ get; }
		string									ConnectionStatusDescription	{ get; }
		string									ConnectionString			{ get; }

		bool									DomainBuildingInProgress	{ get; set; }
		int										DomainBuildingProgress		{ get; }


		bool									CodeGenerationInProgress	{ get; }


		ObservableCollection<ISchemaObject>		SchemaObjectCollection		{ get; }
		ObservableCollection<IBusinessObject>	BusinessObjectCollection	{ get; }
		/// <summary>
		/// This is a plain List, unlike the two ObservableCollection properties above, so changes
		/// to it raise no collection notification.
		/// </summary>
		List<IBusinessObject>					ReferencedBusinessObjectCollection { get; }


		// events
		event PropertyChangedEventHandler		OnConnectionStatusChanged;

		event PropertyChangedEventHandler		OnSchemaObjectCollectionChanged;
		event PropertyChangedEventHandler		OnBusinessObjectCollectionChanged;
		event PropertyChangedEventHandler		OnDataObjectCollectionChanged;
		event PropertyChangedEventHandler		OnCodeGenerationStatusChanged;
		event DomainBuildingEventHandler		OnBusinessObjectsRegenerationComplete;





		bool									Registered						{ get; set; }
		bool									ProfessionalFeaturesEnabled		{ get; set; }

		ObservableCollection<string>			DomainWarnings					{ get; }
		ObservableCollection<string>			DomainErrors					{ get; }

		bool									HasWarningsOrErrors				{ get; }
	}
}
