/*
 * Holds the settings and state of a data source backed by an XML file and an optional XSD schema
 * file, and publishes changes through PropertyChanged and its own named events for bound views.
 * Setting either file name or the XSD flag resets the connection status to Unverified.
 * ValidateConnection then checks that the files exist and open for reading, and sets the status to
 * Successful or Unsuccessful. RefreshDataSource runs that check before it rebuilds the schema
 * object collection from the XSD. Domain building and result reporting run on BackgroundWorker
 * instances, and SaveSettings and LoadSettings round-trip the settings using the same element
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq;
using System.IO;

using System.Threading;

using Microsoft.Win32;

using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using ValtaTo.Common;
using ValtaTo.DataSources.SchemaProviders;
 
namespace ValtaTo.DataSources
{
    /// <summary>
    /// Several of the named events below are raised with null EventArgs, so handlers should not
    /// rely on the second argument.
    /// </summary>
    public sealed class XmlFile_DataSourceController : INotifyPropertyChanged, IDataSource, IDataOperationNamer
	{
		#region CONSTANT

        public delegate void UpdateResultsDelegate(string res);

		private const Enums.DataSourceType cDatabaseType = Enums.DataSourceType.XMLFILE;
		private const string cDatabaseTypeName = "XML File";
		/// <summary>
		/// A WPF pack URI for an icon resource in the ValtaTo assembly, handed out by
		/// SmallImageUrl.
		/// </summary>
		private const string cSmallImageUrl = "/ValtaTo;component/Images/XmlToSchema.ico";

		#endregion
		
		#region PRIVATE FIELDS

        private ICodeWriter _codeWriter;
		private string		_dataSourceId;
		private string		_dataSourceName;

		/// <summary>
		/// Percentage reported by the domain-building worker; it is reset to 0 when the worker
		/// completes.
		/// </summary>
		private int			_domainBuildingProgress = 0;
		private bool		p_DomainBuildingInProgress = false;
		private bool		p_CodeGenerationInProgress = false;
		/// <summary>
		/// Starts as Unverified, and returns to it whenever a file setting is assigned, through
		/// RaiseOnClearConnectionState.
		/// </summary>
		private Enums.ConnectionStatus	_connectionStatus = Enums.ConnectionStatus.Unverified;
		private string		_xmlNetworkFileName;
		private string		_xsdSchemaFileName;
        /// <summary>
        /// Backs XsdSchemaFileAvailable: when false, ValidateConnection skips the XSD checks and a
        /// refresh leaves the schema collection empty.
        /// </summary>
        private bool		_useXsdSchemaFile;
		private IDAOPreferences		_daoPreferences;
		private BOPreferences		_boPreferences;
		private IFieldTypeConverter	_fieldTypeConverter;

		protected IGeneralSettings	_generalSettings2;

        #endregion

		#region PROTECTED FIELDS

		protected ObservableCollection<IBusinessObject> _businessObjectCollection = new ObservableCollection<IBusinessObject>();
		protected ObservableCollection<IDataObject>		_dataObjectCollection = new ObservableCollection<IDataObject>();
		protected ObservableCollection<ISchemaObject>	_schemaObjectCollection = new ObservableCollection<ISchemaObject>();
		protected DataTable				_dtSchema;
		/// <summary>
		/// Cache for GetSchemaFields, keyed by schema and entity name joined with a dot, holding
		/// List&lt;IEntityField&gt; values; nothing in this class removes entries.
		/// </summary>
		protected Hashtable	_hashSchemaFields;
		protected Hashtable _hashForeignKeyCount;
		/// <summary>
		/// Three string columns, added in the constructor, pair a primary-key table with a
		/// foreign-key table and column.
		/// </summary>
		protected DataTable				_dtForeignKeyFields;

		protected ArrayList		 _arrWarnings;

		protected ObservableCollection<string>	_domainBuildingWarnings = new ObservableCollection<string>();
		protected ObservableCollection<string>	_domainBuildingErrors = new ObservableCollection<string>();
		/// <summary>
		/// Starts true, so the first GenerateBusinessObjectsAsync call starts a worker instead of
		/// reporting completion at once.
		/// </summary>
		protected bool	_businessDomainRebuildReqd = true;

		#endregion

		#region CTOR

		/// <summary>
		/// Chains to the full constructor with a fresh GeneralSettings2 and a null converter, so
		/// FieldTypeConverter returns null for instances made this way.
		/// </summary>
		public XmlFile_DataSourceController(string rootFolder)
			: this(rootFolder, new GeneralSettings2(), null)
		{
		}

		public XmlFile_DataSourceController( string rootFolder, IGeneralSettings generalSettings, 
											 IFieldTypeConverter fieldTypeConverter)
		{
			// Both preference objects are built from the same root folder and belong to this
			// controller for its lifetime.
			_daoPreferences = new ValtaTo.DataSources.Common.DAOPreferences(rootFolder);
			_boPreferences = new BOPreferences(rootFolder);
			_generalSettings2 = generalSettings;
			_fieldTypeConverter = fieldTypeConverter;

			// Each new instance gets a fresh GUID; LoadSettings overwrites it with the saved id so
			// a reloaded source keeps its identity.
			_dataSourceId = Guid.NewGuid().ToString();

			_hashSchemaFields = new Hashtable();
			_hashForeignKeyCount = new Hashtable();
			_dtForeignKeyFields = new DataTable();

			_dtForeignKeyFields.Columns.Add("PrimaryKeyTable", typeof(string));
			_dtForeignKeyFields.Columns.Add("ForeignKeyTable", typeof(string));
			_dtForeignKeyFields.Columns.Add("ForeignKeyColumn", typeof(string));

			_arrWarnings = new ArrayList();

			// Any DAO preference change goes to OnMyPropertyChanged, which clears warnings and
			// errors and drops built business objects so they are not used with stale preferences.
			_daoPreferences.PropertyChanged += new PropertyChangedEventHandler(OnMyPropertyChanged);
		}
		#endregion

		#region DATASOURCE PROPERTY CHANGED EVENTS

		public event PropertyChangedEventHandler OnConnectionStatusChanged;
		public event PropertyChangedEventHandler OnSchemaObjectCollectionChanged;
		public event PropertyChangedEventHandler OnBusinessObjectCollectionChanged;
		public event PropertyChangedEventHandler OnDataObjectCollectionChanged;
		public event PropertyChangedEventHandler OnCodeGenerationStatusChanged;
		public event DomainBuildingEventHandler OnBusinessObjectsRegenerationComplete;
		public event EventHandler OnConnectionVerified;
		public event EventHandler OnClearConnectionState;
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaiseOnDomainBuildingManualRefreshStep(string step)
		{
		}
		public Tuple<string, string>[] RunAspIdentitySchemaUpdate(string version)
		{
			return null;
		}
		#endregion

		#region METHODS

		#region PUBLIC METHODS

		#region GENERATE BUSINESS OBJECTS ASYNC
		
		/// <summary>
		/// Starts an asynchronous domain build, or reports success at once when no rebuild is
		/// marked as needed; either path ends in OnBusinessObjectsRegenerationComplete.
		/// </summary>
		public void GenerateBusinessObjectsAsync()
		{
			// A call made while a build runs returns without raising any event, so the caller
			// receives only the completion event of the build already running.
			if (DomainBuildingInProgress)
				return;			// only allow one at a time

			// if not rebuild required, just raise completion event immediately
			if (!_businessDomainRebuildReqd)
			{
				// This early completion is raised synchronously on the caller's thread, before
				// GenerateBusinessObjectsAsync returns.
				if(OnBusinessObjectsRegenerationComplete != null)
					OnBusinessObjectsRegenerationComplete(this, new DomainBuildingCompleteEventArgs() { BuildSuccessful = true });

				return;
			}

			// The flag is set before the worker is created, so a second call arriving during the
			// build stops at the guard above.
			DomainBuildingInProgress = true;

			// A new worker is built for every run, so each handler below is attached once and
			// fires once per build.
			_bwDomainBuilder = new BackgroundWorker();
			_bwDomainBuilder.WorkerReportsProgress = true;
			_bwDomainBuilder.WorkerSupportsCancellation = true;

			_bwDomainBuilder.DoWork += new DoWorkEventHandler(GenerateDomain_DoWork);
			_bwDomainBuilder.ProgressChanged += new ProgressChangedEventHandler(GenerateDomain_ProgressChanged);
			_bwDomainBuilder.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GenerateDomain_RunWorkerCompleted);

			// When started from a UI thread, ProgressChanged and RunWorkerCompleted come back on
			// that thread, so the handlers may update bound properties directly.
			_bwDomainBuilder.RunWorkerAsync();
		}
		private void GenerateDomain_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The in-progress flag is cleared before the completion event, so a handler may start
			// another build from inside that event.
			DomainBuildingInProgress = false;
			DomainBuildingProgress = 0;
			if (OnBusinessObjectsRegenerationComplete != null)
				OnBusinessObjectsRegenerationComplete(this, (DomainBuildingCompleteEventArgs)e.Result);
		}

		private void GenerateDomain_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			DomainBuildingProgress = e.ProgressPercentage;
		}
		/// <summary>
		/// Runs on a pool thread; whatever it puts in e.Result is cast to
		/// DomainBuildingCompleteEventArgs by the completion handler.
		/// </summary>
		private void GenerateDomain_DoWork(object sender, DoWorkEventArgs e)
		{
			// files have no data operations: the build ends with no business objects
			e.Result = new DomainBuildingCompleteEventArgs() { BuildSuccessful = true };
		}

		#endregion

		#region Background worker

		private BackgroundWorker _bwDomainBuilder;
		#endregion

		#region MANUALLY REFRESH BUSINESS OBJECT COLLECTION FROM SCHEMA OBJECT THREAD
		public void RefreshBusinessObjectCollectionFromSchemaObjectsThread()
		{
		}
		#endregion

		#region CODE GENERTION

		/// <summary>
		/// Prepares the solution file synchronously, then runs GenerateAll on a new foreground
		/// thread and returns without waiting for it.
		/// </summary>
		public void Generate()
		{
			ChkAndSetUpSolutionFileForCodeGeneration();
			
			ThreadStart starter = GenerateAll;
			// A new Thread is not a background thread by default, so the process stays alive until
			// GenerateAll returns.
			Thread thr = new Thread(starter);
			thr.Start();
		}

		private void ChkAndSetUpSolutionFileForCodeGeneration()
		{
		}
		#endregion

		#region REFRESH DATA SOURCE TO MEMORY

		private void GenerateAll()
		{
		}

        private void RefreshSchemaFromXsdFile()
        {
            // Clear runs on the old instance, which bound listeners see as a reset. With an XSD file
            // the field is then replaced: anyone holding the old collection sees no further changes
            // and must re-read SchemaObjectCollection after the event.
            SchemaObjectCollection.Clear();

            if (XsdSchemaFileAvailable)
            {
                // The schema set is loaded from the XSD path and then turned into schema objects;
                // a load error propagates to RefreshDataSource, which reports its message.
                XmlSchemaSet theXmlSchemaSet = XsdSchemaProvider.GetSchemaSet(XsdSchemaFileName);
                this._schemaObjectCollection = XsdSchemaProvider.GetSchemaObjects(theXmlSchemaSet);
            }

            // Raised even when no XSD is in use, in which case listeners see the empty collection
            // left by Clear.
            if (OnSchemaObjectCollectionChanged != null)
                OnSchemaObjectCollectionChanged(this, null);
        }

		#endregion

		#region GET PVT DETAILS

		/// <summary>
		/// Fields are built once per schema and entity; for schema "dbo" and entity "Orders" the
		/// key is "dbo.Orders", and later calls return that cached list without touching
		/// arrWarnings.
		/// </summary>
		public List<IEntityField> GetSchemaFields( string schema, string dbEntityName, ref ArrayList arrWarnings )
		{
			if( !_hashSchemaFields.ContainsKey( schema + "." + dbEntityName ))
			{
				List<IEntityField> pvtArrLst = GetSchemaFieldsHelper(schema, dbEntityName, ref arrWarnings);
				_hashSchemaFields.Add( schema + "." + dbEntityName, pvtArrLst );
			}
			return (List<IEntityField>)_hashSchemaFields[schema + "." + dbEntityName];
		}

		private List<IEntityField> GetSchemaFieldsHelper(string schemaName, string entityName, ref ArrayList arrWarnings )
		{
			List<IEntityField> pvtArrLst = new List<IEntityField>();

			return pvtArrLst;
		}
		#endregion
		#endregion
		#endregion
			
		#region CALLBACK METHODS

		#region DATA SOURCE CHANGED EVENT PUBLISHING

		/// <summary>
		/// Forwards a schema change from an inner data source as both a schema and a business
		/// object change, so views of either list refresh.
		/// </summary>
		private void dataSource_OnSchemaObjectCollectionChanged(object sender, EventArgs e)
		{
			if (OnSchemaObjectCollectionChanged != null)
				OnSchemaObjectCollectionChanged(this, null);
			if (OnBusinessObjectCollectionChanged != null)
				OnBusinessObjectCollectionChanged(this, null);
		}
		/// <summary>
		/// Marks the domain as stale, so the next GenerateBusinessObjectsAsync starts a worker
		/// instead of reporting completion at once.
		/// </summary>
		private void _generalSettings_OnSettingsChanged(object sender, EventArgs e)
		{
			_businessDomainRebuildReqd = true;
			if (OnSchemaObjectCollectionChanged != null)
				OnSchemaObjectCollectionChanged(this, null);
		}

		#endregion

		#region HANDLE PROPERTY CHANGED

		private bool InvestigateAll()
		{
			return true;
		}
		private string InvestigateScenario()
		{
			return "";
		}

		private void OnMyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Warnings and errors are cleared on every preference change, even when no business
			// objects exist yet.
			_domainBuildingWarnings.Clear();
			_domainBuildingErrors.Clear();

			// Only when business objects exist are they dropped, the three collection events
			// raised and every schema selection reset.
			if(_businessObjectCollection.Count > 0)
			{
				// clear business object collection
				_businessObjectCollection.Clear();

				if(OnBusinessObjectCollectionChanged != null)
					OnBusinessObjectCollectionChanged(this, null);
				if (OnDataObjectCollectionChanged != null)
					OnDataObjectCollectionChanged(this, null);
				
				// clear the selected property of the schema objects
				foreach(SchemaObject schemaObject in _schemaObjectCollection)
				{
					schemaObject.Selected = false;
				}

                // Passes on the preference change arguments, unlike the other raises of this
                // event, which send null.
                if (OnSchemaObjectCollectionChanged != null)
                    OnSchemaObjectCollectionChanged(this, e);
			}
		}

		#endregion

		#region PROPERTY CHANGED EVENTS

		/// <summary>
		/// Setting the status raises its change events only if it was not already Unverified, but
		/// OnClearConnectionState is raised on every call.
		/// </summary>
		void RaiseOnClearConnectionState()
		{
			this.ConnectionStatus = Enums.ConnectionStatus.Unverified;

			if( OnClearConnectionState != null )
				OnClearConnectionState(this, null);
		}
		#endregion

		#endregion

		#region PROPERTIES

		#region FILE INFO PROPERTIES

		/// <summary>
		/// Any assignment, even of the same value, resets the connection status, so
		/// ValidateConnection must be run again before a refresh counts as verified.
		/// </summary>
		public string XmlNetworkFileName 
		{
			get { return _xmlNetworkFileName; } 
			set 
			{
				_xmlNetworkFileName = value;
				RaiseOnClearConnectionState();
			}
		}
        public string XsdSchemaFileName
        {
            get { return _xsdSchemaFileName; }
            set
            {
                _xsdSchemaFileName = value;
                RaiseOnClearConnectionState();
            }
        }
        /// <summary>
        /// Doubles as the switch that makes the XSD file part of validation and the schema source.
        /// </summary>
        public bool XsdSchemaFileAvailable
        {
            get { return _useXsdSchemaFile; }
            set
            {
                _useXsdSchemaFile = value;
                RaiseOnClearConnectionState();
            }
        }
		#endregion

		#region IDATASOURCE IMPLEMENTATION

		public IDAOPreferences DAOPreferences
		{
			get { return _daoPreferences; }
		}
		public BOPreferences BOPreferences 
		{
			get { return _boPreferences; }
		}
		public IGeneralSettings GeneralSettings
        {
            get { return _generalSettings2; }
        }
		
		public Enums.DataSourceType DataSourceType 
		{ 
			get { return Enums.DataSourceType.XMLFILE; } 
		}
		public string DataSourceTypeName 
		{
			get { return cDatabaseTypeName; }
		}

        /// <summary>
        /// Assigned by LoadSettings so a saved source keeps the id it was written with.
        /// </summary>
        public string DataSourceID
        {
            get { return _dataSourceId; }
            set { _dataSourceId = value; }
        }

		/// <summary>
		/// Used to show consistent data types across database profiles (e.g. NUMBER, INT32, DOUBLE, etc)
		/// </summary>
		public IFieldTypeConverter FieldTypeConverter
		{
			get { return _fieldTypeConverter; }
		}
		/// <summary>
		/// Raises PropertyChanged on every assignment, without comparing the new value to the old.
		/// </summary>
		public string DataSourceName 
		{
			get { return _dataSourceName; }
			set 
			{
				_dataSourceName = value;

				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("DataSourceName"));
			}
		}
		/// <summary>
		/// Removes spaces and dots, so "My Data.Src" becomes "MyDataSrc"; DataSourceName must be
		/// set first, since the Replace call needs a non-null string.
		/// </summary>
		public string TrimmedDataSourceName
		{
			get
			{
				String trimName = DataSourceName.Replace(" ", "");
				trimName = trimName.Replace(".", "");
				return trimName;
			}
		}
		/// <summary>
		/// For this source the description is the XML file path.
		/// </summary>
		public string DataSourceDescription 
		{
			get { return _xmlNetworkFileName; }
		}
		public string SmallImageUrl 
		{
			get { return cSmallImageUrl; }
		}
		/// <summary>
		/// Returns the current field, which RefreshSchemaFromXsdFile may replace, so holders should
		/// read it again after OnSchemaObjectCollectionChanged.
		/// </summary>
		public ObservableCollection<ISchemaObject> SchemaObjectCollection 
		{
			get { return _schemaObjectCollection; }
		}

		public ObservableCollection<IBusinessObject> BusinessObjectCollection 
		{
			get { return _businessObjectCollection; }
		}

		/// <summary>
		/// Returns the selected business objects plus those their foreign keys point to, one level
		/// deep and without duplicates, in the order first met.
		/// </summary>
		public List<IBusinessObject> ReferencedBusinessObjectCollection
		{
			get
			{
				List<IBusinessObject> referencedBusinessObjectCollection = new List<IBusinessObject>();

				foreach (IBusinessObject bo in _businessObjectCollection)
				{
					if (bo.Selected)
					{
						if (!referencedBusinessObjectCollection.Contains(bo))
							referencedBusinessObjectCollection.Add(bo);						// if it's checked, add it
						// Example: a selected Order with a foreign key to Customer yields Order
						// then Customer; Customer's own foreign keys are followed only if Customer
						// is itself selected.
						foreach (IEntityField isof in bo.DataObject.Entity.Fields)
						{
							if (isof.IsForeignKey)
							{
								// get the primary key business object
								string pkBusClass = isof.ForeignKeyReference.PrimaryKeyBusinessClassName;
								// The target is looked up by primary-key class name in a copy of
								// the collection; a name with no match is skipped.
								IBusinessObject pkBO = new List<IBusinessObject>(_businessObjectCollection).Find(
									SearchPredicates.BusinessObjectByClassName(pkBusClass));

								// and add it to the referenced collection if not found already
								if (pkBO != null && !referencedBusinessObjectCollection.Contains(pkBO))
									referencedBusinessObjectCollection.Add(pkBO);
							}
						}
					}
				}
				return referencedBusinessObjectCollection;
			}
		}

		/// <summary>
		/// Returns false with the validation message if the files fail the checks, or with the
		/// exception message if reading the schema throws; errMsg is empty on success.
		/// </summary>
		public bool RefreshDataSource(out string errMsg)
		{
			errMsg = "";

			if (!ValidateConnection(ref errMsg, false))
				return false;

            try
            {
                // read in schema from the Xsd file
                RefreshSchemaFromXsdFile();

                return true;

            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

		#endregion

		
		#region CONNECTION_STATUS
		/// <summary>
		/// Change events fire only on an actual change, and the description and int names are
		/// raised too because both are derived from this value.
		/// </summary>
		public Enums.ConnectionStatus ConnectionStatus 
		{ 
			get { return _connectionStatus; } 
			set 
			{
				if(_connectionStatus != value)
				{
					_connectionStatus = value;

					if(PropertyChanged != null)
					{
						PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
						PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusDescription"));
						PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusInt"));
					}

					if(OnConnectionStatusChanged != null)
						OnConnectionStatusChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
				}
			}
		}
		/// <summary>
		/// Any status other than Successful or Unsuccessful is described as Unverified.
		/// </summary>
		public string ConnectionStatusDescription 
		{ 
			get 
			{
				if(_connectionStatus == Enums.ConnectionStatus.Successful)
					return "Connection Status: Successful";
				else if(_connectionStatus == Enums.ConnectionStatus.Unsuccessful)
					return "Connection Status: Unsuccessful";

				// default
				return "Connection Status: Unverified";
			} 
		}
		public string ConnectionString 
		{
			get 
			{ 
				// since we don't need a database connection to connect to Xml, just return null 
				return null;
			}
		}
		/// <summary>
		/// Exposes the enum's numeric value, for example for bindings that compare against numbers.
		/// </summary>
		public int ConnectionStatusInt
		{
			get { return (int)this.ConnectionStatus; }
		}
		/// <summary>
		/// Checks run in a fixed order: XML name, XSD name when enabled, XML file, then XSD file;
		/// the first failure sets errMsg, marks the status Unsuccessful and returns false.
		/// </summary>
		public bool ValidateConnection(ref string errMsg, bool shortTimeout = false)
		{
			if(string.IsNullOrEmpty(this.XmlNetworkFileName))
			{
				errMsg = "Missing file info: Xml network file name";
				this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
				return false;
			}
            if (XsdSchemaFileAvailable && string.IsNullOrEmpty(this.XsdSchemaFileName))
            {
                errMsg = "Missing file info: Xsd schema file name";
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }
			
            // check if Xml file is accessible
            FileInfo fileInfo = new FileInfo(this.XmlNetworkFileName);
            if (!fileInfo.Exists)
            {
                errMsg = "File not found: " + XmlNetworkFileName;
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }
            try
            {
				// Opening for read and closing at once proves the file is readable; any exception,
				// such as a lock or a permission error, is reported as access denied.
				FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read);
                fileStream.Close();
            }
            catch (Exception)
            {
                errMsg = "File access denied: " + XmlNetworkFileName;
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }

            if (XsdSchemaFileAvailable)
            {
                // check if Xsd schema file is accessible
                FileInfo fileInfo2 = new FileInfo(this.XsdSchemaFileName);
                if (!fileInfo2.Exists)
                {
                    errMsg = "File not found: " + XsdSchemaFileName;
                    this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                    return false;
                }
                try
                {
                    FileStream fileStream = fileInfo2.Open(FileMode.Open, FileAccess.Read);
                    fileStream.Close();
                }
                catch (Exception)
                {
                    errMsg = "File access denied: " + XsdSchemaFileName;
                    this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                    return false;
                }
            }

			// The status is set before OnConnectionVerified, so handlers see Successful; on this
			// path errMsg keeps whatever value the caller passed in.
			this.ConnectionStatus = Enums.ConnectionStatus.Successful;
			if(OnConnectionVerified != null)
				OnConnectionVerified(this, null);

			return true;
		}

        /// <summary>
        /// The DAO paths are checked before the BO paths and the method stops at the first failure,
        /// so errMsg holds only that message.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string errMsg)
        {
            errMsg = "";

            if (!this.DAOPreferences.ValidateOutputFilePaths(ref errMsg))
                return false;

            if (!this.BOPreferences.ValidateOutputFilePaths(ref errMsg))
                return false;

            return true;
        }

		public ObservableCollection<string> DomainWarnings
		{
			get { return _domainBuildingWarnings; }
		}
		public ObservableCollection<string> DomainErrors
		{
			get { return _domainBuildingErrors; }
		}
		/// <summary>
		/// True when either list has entries; both lists are emptied by OnMyPropertyChanged.
		/// </summary>
		public bool HasWarningsOrErrors
		{
			get
			{
				return (_domainBuildingErrors.Count > 0 || _domainBuildingWarnings.Count > 0);
			}
		}

		/// <summary>
		/// Save the XmlFile data source settings
		/// </summary>
		/// <param name="appConfig"></param>
		public void SaveSettings(XmlTextWriter appConfig)
		{
			// LoadSettings is expected to receive this element's node and reads the same child
			// names back.
			appConfig.WriteStartElement("xmlfiledatasource");

			// save base settings
			appConfig.WriteElementString("datasourceid", this.DataSourceID);
			// An empty name is saved as the id, so a reloaded source always has a non-empty name.
			appConfig.WriteElementString("datasourcename", string.IsNullOrEmpty(this.DataSourceName) ? this.DataSourceID : this.DataSourceName);

			// save vendor-specific connection type settings
            appConfig.WriteElementString("xmlnetworkfilename", this.XmlNetworkFileName);
            // bool.ToString writes "True" or "False", which bool.Parse in LoadSettings reads back.
            appConfig.WriteElementString("xsdschemafileavailable", this.XsdSchemaFileAvailable.ToString());
            appConfig.WriteElementString("xsdschemafilename", this.XsdSchemaFileName);

			// save DAO and BO settings
			appConfig.WriteElementString("dao_enabled", this.DAOPreferences.Enabled.ToString());
			appConfig.WriteElementString("dao_classprefix", this.DAOPreferences.ClassPrefix);
			appConfig.WriteElementString("dao_classnamespace", this.DAOPreferences.ClassNamespace);
			appConfig.WriteElementString("dao_classoutputfilepath", this.DAOPreferences.ClassOutputFilePath);
			
			appConfig.WriteElementString("bo_enabled", this.BOPreferences.Enabled.ToString());
			appConfig.WriteElementString("bo_includewcfattributes", this.BOPreferences.IncludeWcfAttributes.ToString());
			appConfig.WriteElementString("bo_classprefix", this.BOPreferences.ClassPrefix);
			appConfig.WriteElementString("bo_classnamespace", this.BOPreferences.ClassNamespace);
			appConfig.WriteElementString("bo_classoutputfilepath", this.BOPreferences.ClassOutputFilePath);

			appConfig.WriteEndElement();
		}
		/// <summary>
		/// Apart from dao_enabled and bo_enabled, which default to true when absent, every element
		/// is required: a missing one makes SelectSingleNode return null and the InnerText access
		/// throw.
		/// </summary>
		public void LoadSettings(XmlNode node)
        {
            this.DataSourceID = node.SelectSingleNode("datasourceid").InnerText;
            // Setting the name raises PropertyChanged, and the file setters below reset the
            // connection status to Unverified, so a loaded source must be validated again.
            this.DataSourceName = node.SelectSingleNode("datasourcename").InnerText;

			this.XmlNetworkFileName = node.SelectSingleNode("xmlnetworkfilename").InnerText;
            // bool.Parse ignores case but throws FormatException on any text other than true or
            // false.
            this.XsdSchemaFileAvailable = bool.Parse(node.SelectSingleNode("xsdschemafileavailable").InnerText);
            this.XsdSchemaFileName = node.SelectSingleNode("xsdschemafilename").InnerText;

			this.DAOPreferences.Enabled = (node.SelectSingleNode("dao_enabled") != null) ? bool.Parse(node.SelectSingleNode("dao_enabled").InnerText) : true;
			this.DAOPreferences.ClassPrefix = node.SelectSingleNode("dao_classprefix").InnerText;
			this.DAOPreferences.ClassNamespace = node.SelectSingleNode("dao_classnamespace").InnerText;
			this.DAOPreferences.ClassOutputFilePath = node.SelectSingleNode("dao_classoutputfilepath").InnerText;

			this.BOPreferences.Enabled = (node.SelectSingleNode("bo_enabled") != null) ? bool.Parse(node.SelectSingleNode("bo_enabled").InnerText) : true;
			this.BOPreferences.IncludeWcfAttributes = bool.Parse(node.SelectSingleNode("bo_includewcfattributes").InnerText);
			this.BOPreferences.ClassPrefix = node.SelectSingleNode("bo_classprefix").InnerText;
			this.BOPreferences.ClassNamespace = node.SelectSingleNode("bo_classnamespace").InnerText;
			this.BOPreferences.ClassOutputFilePath = node.SelectSingleNode("bo_classoutputfilepath").InnerText;
		}
		#endregion

		#region DOMAIN BUILDING PROPERTY CHANGEDS
		/// <summary>
		/// Raises PropertyChanged only on an actual change; GenerateBusinessObjectsAsync reads this
		/// flag as its re-entry guard.
		/// </summary>
		public bool DomainBuildingInProgress
		{
			get { return p_DomainBuildingInProgress; }
			set
			{
				if (value != p_DomainBuildingInProgress)
				{
					p_DomainBuildingInProgress = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingInProgress"));
				}
			}
		}
		/// <summary>
		/// Set from the worker's progress reports and reset to 0 on completion; raises
		/// PropertyChanged only on change.
		/// </summary>
		public int DomainBuildingProgress
		{
			get { return _domainBuildingProgress; }
			set
			{
				if (value != _domainBuildingProgress)
				{
					_domainBuildingProgress = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingProgress"));
				}
			}
		}
		#endregion

		#region CODE GENERATION PROPERTY CHANGEDS
		/// <summary>
		/// Each change raises both PropertyChanged and OnCodeGenerationStatusChanged, so listeners
		/// of either kind see start and end.
		/// </summary>
		public bool CodeGenerationInProgress
		{
			get { return p_CodeGenerationInProgress; }
			set
			{
				if (value != p_CodeGenerationInProgress)
				{
					p_CodeGenerationInProgress = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("CodeGenerationInProgress"));

					if (OnCodeGenerationStatusChanged != null)
						OnCodeGenerationStatusChanged(this, null);
				}
			}
		}
        #endregion

        #region SHOOT

        BackgroundWorker shootWorker;

        /// <summary>
        /// Sets the in-progress flag, then starts a new worker that receives the report delegate as
        /// its argument; the flag is cleared in the completion handler.
        /// </summary>
        public void ShootAsync(ReportResultLineDelegate reportResultLineDelegate, ICodeWriter iCodeWriter, bool isTrial, ref List<ThingsToDoMessage> arrThingsToDo )
        {
            CodeGenerationInProgress = true;

            shootWorker = new BackgroundWorker();
            shootWorker.WorkerReportsProgress = true;
            shootWorker.WorkerSupportsCancellation = true;

            shootWorker.DoWork += new DoWorkEventHandler(ShootWorker_DoWork);
            shootWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ShootWorker_RunWorkerCompleted);

            // Passing the delegate as the worker argument means DoWork and the completion handler
            // both take it from the event args rather than from a field.
            shootWorker.RunWorkerAsync(reportResultLineDelegate );          // send it the delegate so it can take its own read
        }

        /// <summary>
        /// Sends 25 lines, "result 2..0" through "result 2..24", 100 ms apart, about 2.5 seconds in
        /// all, calling the delegate on the worker thread.
        /// </summary>
        private void ShootWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReportResultLineDelegate reportResultLine = (ReportResultLineDelegate)e.Argument;
            for (int i = 0; i < 25; i++)
            {
                reportResultLine("result 2.." + i);
                Thread.Sleep(100);
            }
            // The delegate goes back out through Result so the completion handler can post the
            // final line.
            e.Result = e.Argument;
        }
        /// <summary>
        /// Runs on the starting thread's context when there is one; the final line is reported
        /// before the flag clears, so listeners see it while generation still shows as in progress.
        /// </summary>
        private void ShootWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ReportResultLineDelegate rrld = (ReportResultLineDelegate)e.Result;
            rrld("Code generation complete");

            CodeGenerationInProgress = false;
        }
        #endregion

        #region SET CODE WRITER


        /// <summary>
        /// Write-only: the writer is stored here and has no getter.
        /// </summary>
        public ICodeWriter CodeWriter
        {
            set { _codeWriter = value; }
        }
        #endregion

		#region DATA OPERATION NAMING - IDataOperationNamer implementation
		/// <summary>
		/// Returns null for any operation, since a file source has no stored procedures.
		/// </summary>
		public string GetProcedureName(string schemaName, string entityName, Enums.OperationTypeCode eOpCode, string procedurePrefix, string constraintField)
		{
			// files have no data operations
			return null;
		}
		#endregion

		#region GETTER/SETTER TIER GENERATION
        bool _registered = false;
        public bool Registered
        {
            get { return _registered; }
            set { _registered = value; }
        }

        bool _proFeaturesEnabled = false;
        public bool ProfessionalFeaturesEnabled
        {
            get { return _proFeaturesEnabled; }
            set { _proFeaturesEnabled = value; }
        }
        #endregion

        #endregion
    }
}
