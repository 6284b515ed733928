/*
 * Manages one Oracle data source: its connection settings, the list of schema objects read from
 * the database, and the business and data objects built from the selected ones, and it drives code
 * generation for them. Changing any connection property sets the status back to Unverified.
 * ValidateConnection then builds a connection string and probes the server. RefreshDataSource
 * reloads the schema objects, and GenerateBusinessObjectsAsync builds the domain on a
 * BackgroundWorker: it works on copies of the collections and publishes the results in the
 * completion handler. Selecting a related table pulls in its parent and child tables through the
 * shared foreign-key table. ShootAsync runs the code writers on a second worker, and SaveSettings
 * and LoadSettings round-trip the settings through XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.IO;
using System.Xml;

using ValtaTo.Enums;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.SchemaProviders;
using ValtaTo.DataSources.Common;
using System.Data.SqlClient;
using ValtaTo.Common;


namespace ValtaTo.DataSources
{
    /// <summary>
    /// Every public event below keeps its handlers in a private delegate field and adds or removes
    /// them with a compare-and-exchange retry loop instead of a lock. Raising code copies nothing:
    /// it tests the field for null and then invokes it, so handlers run on whichever thread raises
    /// them. For the domain-building events that thread is the BackgroundWorker's completion
    /// context.
    /// </summary>
    public sealed class OracleSQL1_DataSourceController : INotifyPropertyChanged, IDataSource, IDataOperationNamer
    {
        #region Fields (private or protected)

        /// <summary>
        /// Returned by DataSourceTypeName. It is a fixed label for this data source type and is
        /// never computed.
        /// </summary>
        private const string _dataSourceTypeName = "ORACLE GENERIC";
        private const string _smallImageUrl = "/ValtaTo;component/Images/myoracle.png";
        /// <summary>
        /// Returned unchanged by the DataSourceType property.
        /// </summary>
        private const DataSourceType _dataSourceType = DataSourceType.ORACLEGENERIC;
        /// <summary>
        /// Set to a new GUID string in the constructor and replaced by LoadSettings. SaveSettings
        /// also writes it as the data source name when no name has been set.
        /// </summary>
        private string _dataSourceId;
        private string _dataSourceName;
        /// <summary>
        /// Percentage shown while the domain builds. The worker reports 5, 10, 15, 20, values
        /// between 20 and 100, and then 80. The completion handler resets it to 0.
        /// </summary>
        private int _domainBuildingProgress;
        /// <summary>
        /// Guard flag. GenerateBusinessObjectsAsync returns at once while it is true, and
        /// NotifyConstructorOrPropertyChanged does not flag a rebuild while it is true.
        /// </summary>
        private bool _domainBuildingInProgress;
        private bool _codeGenerationInProgress;
        private ConnectionStatus _connectionStatus;
        // ORACLE fields
        private bool _useWindowsAuthentication;
        /// <summary>
        /// The username and password are only read when UseWindowsAuthentication is false. In that
        /// case GetConnectionString copies them verbatim into the User Id and Password parts.
        /// </summary>
        private string _oracleUsername;
        private string _oraclePassword;

        // state information
        private IDAOPreferences _daoPreferences;
        /// <summary>
        /// Built from the same root folder as the DAO preferences. It is handed to every
        /// BusinessObject created during domain building.
        /// </summary>
        private BOPreferences _boPreferences;

        /// <summary>
        /// Subscribed to in the constructor so that a change of GenerateQueryApi triggers a
        /// refresh. The same settings object supplies the concurrency field, the linked-project
        /// flags and the project-file behaviour.
        /// </summary>
        protected IGeneralSettings _generalSettings2;

        protected DataTable _dtSchema;
        /// <summary>
        /// Passed by ref to every GetSchemaFields call during domain building. It is replaced with
        /// an empty Hashtable only by ConsolidateHashtablesAndDataTables.
        /// </summary>
        protected Hashtable _hashSchemaFields;
        protected Hashtable _hashForeignKeyCount;
        /// <summary>
        /// Holds one row per foreign-key column, with six string columns naming the primary-key
        /// side and the foreign-key side. The two Process methods read it directly, and
        /// BuildForeignKeyReferences reads a copy.
        /// </summary>
        protected DataTable _dtForeignKeyFields;

        // events
        private PropertyChangedEventHandler OnConnectionStatusChangedEvent;
        /// <summary>
        /// This backing delegate is raised with null arguments after RefreshDataSource reloads the
        /// schema list. It is also raised with the schema object's own arguments whenever a loaded
        /// schema object reports a property change.
        /// </summary>
        private PropertyChangedEventHandler OnSchemaObjectCollectionChangedEvent;
        /// <summary>
        /// Raised when any business object created during domain building reports a change, and
        /// once with null arguments at the start of RefreshDataSource.
        /// </summary>
        private PropertyChangedEventHandler OnBusinessObjectCollectionChangedEvent;
        private PropertyChangedEventHandler OnDataObjectCollectionChangedEvent;
        private PropertyChangedEventHandler OnCodeGenerationStatusChangedEvent;
        /// <summary>
        /// Raised when a domain build ends, or at once when no rebuild is needed. In both cases
        /// GenerateBusinessObjectsAsync's caller receives the DomainBuildingCompleteEventArgs this
        /// way rather than as a return value.
        /// </summary>
        private DomainBuildingEventHandler OnBusinessObjectsRegenerationCompleteEvent;
        private EventHandler OnConnectionVerifiedEvent;
        /// <summary>
        /// Raised with null arguments from ResetConnectionToUnverified, which runs on every
        /// connection-property assignment, including ones that do not change the value.
        /// </summary>
        private EventHandler OnClearConnectionStateEvent;

        // object collections
        protected ObservableCollection<IBusinessObject> _businessObjectCollection = new ObservableCollection<IBusinessObject>();
        /// <summary>
        /// Bound to the UI and replaced only in RunWorkerCompleted_UpdateDomainObjects. The worker
        /// builds into its own lists first, so the bound collection is not edited while the build
        /// runs.
        /// </summary>
        protected ObservableCollection<IDataObject> _dataObjectCollection = new ObservableCollection<IDataObject>();
        /// <summary>
        /// Filled by RefreshDataSource, and each entry is subscribed to
        /// NotifyConstructorOrPropertyChanged. The completion handler refills it with the same
        /// instances the worker used.
        /// </summary>
        protected ObservableCollection<ISchemaObject> _schemaObjectCollection = new ObservableCollection<ISchemaObject>();
        /// <summary>
        /// Warnings and errors accumulate across builds without duplicates. Only RefreshDataSource
        /// clears them.
        /// </summary>
        protected ObservableCollection<string> _domainBuildingWarnings = new ObservableCollection<string>();
        protected ObservableCollection<string> _domainBuildingErrors = new ObservableCollection<string>();

        /// <summary>
        /// Starts true so that the first GenerateBusinessObjectsAsync call builds. It becomes false
        /// only after a successful build, and a schema-object change outside a build sets it true
        /// again.
        /// </summary>
        protected bool _businessDomainRebuildReqd = true;

        private PropertyChangedEventHandler OnPropertyChangedEvent;

        /// <summary>
        /// A new worker is created for each domain build, and m_oWorker2 is created anew for each
        /// code-generation run. DoWork_UpdateDomainObjects reports progress through m_oWorker, so
        /// the field must point at the running worker.
        /// </summary>
        private BackgroundWorker m_oWorker;
        private BackgroundWorker m_oWorker2;

        private IFieldTypeConverter _fieldTypeConverter;

        private bool _Registered;
        private bool _ProfessionalFeaturesEnabled;
        #endregion Fields
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleSQL1_DataSourceController"/> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="generalSettings">The general settings.</param>
        /// <param name="fieldTypeConverter">The field type converter.</param>
        public OracleSQL1_DataSourceController(
            string rootFolder, 
            IGeneralSettings generalSettings, 
            IFieldTypeConverter fieldTypeConverter)
        {
            // Both preference objects are rooted at the same folder. They are created before any
            // settings are loaded, so LoadSettings can assign their properties directly.
            _daoPreferences = new DAOPreferences(rootFolder);
            _boPreferences = new BOPreferences(rootFolder);

            _generalSettings2 = generalSettings;
            // ScriptableEnvironment is copied once here, and this class does not copy later
            // changes to it.
            this._daoPreferences.IsScriptableEnvironment = generalSettings.ScriptableEnvironment;
            // The subscription lives as long as the settings object holds this controller. Only
            // the GenerateQueryApi property name is acted on.
            _generalSettings2.PropertyChanged += OnPropertyChanged_GeneralSettings;
            _fieldTypeConverter = fieldTypeConverter;
            // Each new controller gets a fresh identity. LoadSettings overwrites it with the saved
            // one.
            _dataSourceId = Guid.NewGuid().ToString();

            // initialise collections
            ConsolidateHashtablesAndDataTables();

        }
        #endregion Constructors

        #region Events (public - other)

        /// <summary>
        /// The add accessor reads the current delegate, combines the new handler into a new
        /// delegate, and swaps it in only if the field still holds the value that was read. If
        /// another thread changed the field in between, CompareExchange returns that newer value
        /// and the loop retries with it.
        /// </summary>
        public event PropertyChangedEventHandler OnConnectionStatusChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnConnectionStatusChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                // The loop ends when CompareExchange returns the same delegate that was combined
                // from, which means the swap took effect.
                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnConnectionStatusChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            // Delegate.Remove returns the list unchanged when the handler is not subscribed. The
            // exchange then succeeds with an identical value, so removing an unknown handler is a
            // no-op and does not throw.
            remove
            {
                PropertyChangedEventHandler handler = OnConnectionStatusChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnConnectionStatusChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same compare-and-exchange pattern for the schema-object change delegate.
        /// </summary>
        public event PropertyChangedEventHandler OnSchemaObjectCollectionChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnSchemaObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnSchemaObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = OnSchemaObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnSchemaObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same compare-and-exchange pattern for the business-object change delegate.
        /// </summary>
        public event PropertyChangedEventHandler OnBusinessObjectCollectionChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnBusinessObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnBusinessObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = OnBusinessObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnBusinessObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same pattern. Subscribers hear every PropertyChanged raised by any DataObject
        /// created during domain building.
        /// </summary>
        public event PropertyChangedEventHandler OnDataObjectCollectionChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnDataObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnDataObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = OnDataObjectCollectionChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnDataObjectCollectionChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same pattern. The delegate is raised with null arguments whenever
        /// CodeGenerationInProgress actually changes.
        /// </summary>
        public event PropertyChangedEventHandler OnCodeGenerationStatusChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnCodeGenerationStatusChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnCodeGenerationStatusChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = OnCodeGenerationStatusChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnCodeGenerationStatusChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same pattern for the DomainBuildingEventHandler delegate that carries the build
        /// result.
        /// </summary>
        public event DomainBuildingEventHandler OnBusinessObjectsRegenerationComplete
        {
            add
            {
                DomainBuildingEventHandler handler = OnBusinessObjectsRegenerationCompleteEvent;
                DomainBuildingEventHandler newHandler;
                DomainBuildingEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (DomainBuildingEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnBusinessObjectsRegenerationCompleteEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                DomainBuildingEventHandler handler = OnBusinessObjectsRegenerationCompleteEvent;
                DomainBuildingEventHandler newHandler;
                DomainBuildingEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (DomainBuildingEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnBusinessObjectsRegenerationCompleteEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same pattern. Subscribers are told only about successful validations; a failure
        /// only changes ConnectionStatus.
        /// </summary>
        public event EventHandler OnConnectionVerified
        {
            add
            {
                EventHandler handler = OnConnectionVerifiedEvent;
                EventHandler newHandler;
                EventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnConnectionVerifiedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                EventHandler handler = OnConnectionVerifiedEvent;
                EventHandler newHandler;
                EventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnConnectionVerifiedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Uses the same pattern for the event raised whenever a connection setting is assigned.
        /// </summary>
        public event EventHandler OnClearConnectionState
        {
            add
            {
                EventHandler handler = OnClearConnectionStateEvent;
                EventHandler newHandler;
                EventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnClearConnectionStateEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                EventHandler handler = OnClearConnectionStateEvent;
                EventHandler newHandler;
                EventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnClearConnectionStateEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        #endregion Events (public - other)

        #region Events (public - IPropertyChanged)
        /// <summary>
        /// Backs INotifyPropertyChanged. Names raised include ConnectionStatus, DomainWarnings,
        /// DomainErrors, HasWarningsOrErrors, BusinessObjectCollection and the progress flags.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = OnPropertyChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnPropertyChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = OnPropertyChangedEvent;
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler oldHandler;

                do
                {
                    oldHandler = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.
                        Interlocked.CompareExchange(ref OnPropertyChangedEvent, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }
        #endregion Events (public - IPropertyChanged)

        #region Event Handlers (private)
        /// <summary>
        /// Reloads the schema only when a schema has already been loaded. This runs a full
        /// RefreshDataSource, so built business objects and the warning and error lists are cleared
        /// as well.
        /// </summary>
        private void OnPropertyChanged_GeneralSettings(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GenerateQueryApi")
            {
                if ((_schemaObjectCollection != null) && (_schemaObjectCollection.Count > 0))
                {
                    string errMsg;
                    // The error text is discarded and the refresh result is ignored. A failed
                    // validation leaves the collections as they were.
                    RefreshDataSource(out errMsg);
                }
            }
        }
        #endregion Event Handlers

        #region Functions (private)
        /// <summary>
        /// Consolidates the hashtables and data tables.
        /// </summary>
        private void ConsolidateHashtablesAndDataTables()
        {
            // Replaces the work tables with empty ones. It runs from the constructor and at the
            // start of each RefreshDataSource, and it is the only place the foreign-key rows are
            // removed.
            _hashSchemaFields = new Hashtable();
            _hashForeignKeyCount = new Hashtable();
            // The six string columns added next must match the column names read by
            // BuildForeignKeyDetailsDataTable and by the three foreign-key consumers below.
            _dtForeignKeyFields = new DataTable();

            // _dtForeignKeyFields columns
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyColumn", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyColumn", typeof(string));
        }

        /// <summary>
        /// Copies every foreign-key row the schema provider returns for the current schema into
        /// _dtForeignKeyFields. Rows are appended, so calling it again without a
        /// ConsolidateHashtablesAndDataTables in between adds the same rows a second time. A DBNull
        /// in any of the six columns makes the string cast throw.
        /// </summary>
        private void BuildForeignKeyDetailsDataTable()
        {
            // Uses the long-timeout connection string and the SchemaName property.
            DataTable dtFKDetails = OracleSQL1SchemaProvider.GetAllForeignKeyDetails(ConnectionString, SchemaName);
            foreach (DataRow row in dtFKDetails.Rows)
            {
                DataRow workRow = _dtForeignKeyFields.NewRow();
                workRow["PrimaryKeyTableSchema"] = (string)row["PrimaryKeyTableSchema"];
                workRow["PrimaryKeyTable"] = (string)row["PrimaryKeyTable"];
                workRow["PrimaryKeyColumn"] = (string)row["PrimaryKeyColumn"];
                workRow["ForeignKeyTableSchema"] = (string)row["ForeignKeyTableSchema"];
                workRow["ForeignKeyTable"] = (string)row["ForeignKeyTable"];
                workRow["ForeignKeyColumn"] = (string)row["ForeignKeyColumn"];

                _dtForeignKeyFields.Rows.Add(workRow);
            }
        }

        /// <summary>
        /// Builds the foreign key references.
        /// </summary>
        private void BuildForeignKeyReferences(IEnumerable<IBusinessObject> domainClasses)
        {
            // create a local copy of the foreignkey data table
            DataTable _tblForeignKeys = _dtForeignKeyFields.Copy();
            // The loop variable is typed BusinessObject, so every element must be a BusinessObject
            // or the cast throws. The shared table is copied first because matched rows are
            // removed during the scan.
            foreach (BusinessObject boClass in domainClasses)
            {
                foreach (IEntityField efield in boClass.DataObject.Entity.Fields)
                {
                    if (efield.IsForeignKey)
                    {
                        // is there a reference in the temp FK data table?
                        for (int i = 0; i < _tblForeignKeys.Rows.Count; i++)
                        {
                            // A row matches on foreign-key table name and column name only; the
                            // schema columns are not compared here.
                            DataRow fkField = _tblForeignKeys.Rows[i];
                            if (((string)fkField["ForeignKeyTable"] == boClass.DataObject.Entity.EntityName) &&
                                ((string)fkField["ForeignKeyColumn"] == efield.FieldName))
                            {
                                // found it so..
                                // now locate the primary key (s)
                                // that this current business class (plus field) refer to
                                foreach (IBusinessObject bopkClass in domainClasses)
                                {
                                    // The parent class is matched by entity name alone. If two
                                    // schemas hold tables with the same name, every matching class
                                    // is visited and the last one assigned wins for this field.
                                    if (bopkClass.DataObject.Entity.EntityName == (string)fkField["PrimaryKeyTable"])
                                    {
                                        // found the associated business class that this field refers to
                                        // now create a foreign key reference
                                        ForeignKeyReference fkr = new ForeignKeyReference();
                                        // The entity name, stripped name, parameter name and class
                                        // name are taken from the parent class, while the key
                                        // column comes from the foreign-key row.
                                        fkr.PrimaryKeyEntityName = bopkClass.DataObject.Entity.EntityName;
                                        fkr.PrimaryKeyStrippedEntityName = bopkClass.DataObject.StrippedEntityName;
                                        fkr.PrimaryKeyField = (string)fkField["PrimaryKeyColumn"];
                                        fkr.PrimaryKeyDisplayField = (string)fkField["PrimaryKeyColumn"];
                                        fkr.PrimaryKeyParameterName = bopkClass.ParameterName;
                                        // For a parent table CUSTOMER with key column CUSTOMER_ID,
                                        // the description becomes CUSTOMER\CUSTOMER_ID.
                                        fkr.PrimaryKeyDescription = fkr.PrimaryKeyEntityName + @"\" + fkr.PrimaryKeyField;
                                        fkr.PrimaryKeyBusinessClassName = bopkClass.ClassName;
                                        // Every field of the parent entity is offered as display
                                        // text, not just the key column.
                                        foreach (IEntityField bopkClassField in bopkClass.DataObject.Entity.Fields)
                                        {
                                            fkr.DisplayTextFields.Add(bopkClassField.FieldName);
                                        }

                                        // now add the foreign key reference to the current 
                                        // entity field in question
                                        efield.ForeignKeyReference = fkr;
                                    }
                                }
                                // remove the temp foreign key data row, 
                                // as it will stop us being able to locate the other foreign keys
                                // associated with a given field
                                _tblForeignKeys.Rows.Remove(fkField);
                                // Stops after the first matching row for this field. The removal
                                // just above means a later field with the same table and column
                                // name will match the next such row.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the schema provider's identity-schema update against the long-timeout connection
        /// string and returns its result pairs unchanged.
        /// </summary>
        public Tuple<string, string>[] RunAspIdentitySchemaUpdate(string version)
        {
            return OracleSQL1SchemaProvider.RunAspIdentitySchemaUpdate(this.ConnectionString, version);
        }

        /// <summary>
        /// Starts a domain build unless one is already running. If no rebuild is required, it
        /// raises the completion event synchronously with BuildSuccessful true and empty work
        /// objects, and the current collections are left alone.
        /// </summary>
        public void GenerateBusinessObjectsAsync()
        {
            if (DomainBuildingInProgress)
            {
                return;
            }

            if (!_businessDomainRebuildReqd)
            {
                if (OnBusinessObjectsRegenerationCompleteEvent != null)
                {                    
                    OnBusinessObjectsRegenerationCompleteEvent(this, new DomainBuildingCompleteEventArgs() { BuildSuccessful = true });
                }
                return;
            }

            // The flag is set before the worker starts, so a second call made before completion
            // returns immediately at the guard above.
            DomainBuildingInProgress = true;

            // A fresh worker means handlers from an earlier run are not attached twice.
            m_oWorker = new BackgroundWorker();
            m_oWorker.WorkerReportsProgress = true;
            m_oWorker.WorkerSupportsCancellation = true;
            m_oWorker.DoWork += new DoWorkEventHandler(DoWork_UpdateDomainObjects);
            m_oWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_UpdateDomainObjects);
            m_oWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_UpdateDomainObjects);
            // The completion event is raised from RunWorkerCompleted_UpdateDomainObjects, on the
            // context that called RunWorkerAsync.
            m_oWorker.RunWorkerAsync();    // should raise the OnBusinessObjectsRegenerationCompleteEvent once completed        
        }

        /// <summary>
        /// Publishes the worker's results. The visible collections are cleared first, then refilled
        /// from the work lists. If reading the result throws, the collections stay empty and the
        /// exception text becomes a domain error.
        /// </summary>
        private void RunWorkerCompleted_UpdateDomainObjects(object sender, RunWorkerCompletedEventArgs e)
        {
            // update the collections atomically      
            _businessObjectCollection.Clear();                    
            // The schema collection is refilled with the same instances the worker used, which
            // keeps their NotifyConstructorOrPropertyChanged subscriptions from RefreshDataSource.
            _schemaObjectCollection.Clear();            
    

            DomainBuildingCompleteEventArgs completeArgs = null;
            try
            {
                // get the results from the background task
                completeArgs = (DomainBuildingCompleteEventArgs)e.Result;
        
                // When DoWork's inner catch or its finally block ran, the business-object list
                // arrives empty. The schema list still arrives in full, including any Selected
                // flags the worker set.
                foreach (SchemaObject schemaObject in completeArgs.WorkObjects._schemaObjectCollection)
                {                    
                    _schemaObjectCollection.Add(schemaObject);
                }
                foreach (BusinessObject businessObject in completeArgs.WorkObjects._businessObjectCollection)
                {                                 
                    _businessObjectCollection.Add(businessObject);

                }
        
                // Contains is a linear check, so a message repeated across builds is kept once.
                // For example, the same duplicate-class error from two builds appears only once.
                foreach (string warning in completeArgs.Warnings)
                {
                    if (_domainBuildingWarnings.Contains(warning) == false)
                    {
                        _domainBuildingWarnings.Add(warning);
                    }
                }
        
                foreach (string error in completeArgs.Errors)
                {
                    if (_domainBuildingErrors.Contains(error) == false)
                    {
                        _domainBuildingErrors.Add(error);
                    }
                }
            }
            catch (Exception ex)
            {
                // When the message mentions an inner exception, the inner exception's message is
                // recorded instead.
                if (ex.Message.ToLower().Contains("innerexception"))
                {
                    _domainBuildingErrors.Add(ex.InnerException.Message);
                }
                else
                {
                    _domainBuildingErrors.Add(ex.Message);
                }                
            }

            // These notifications are raised after the lists are updated so that bindings re-read
            // the final contents.
            if (OnPropertyChangedEvent != null)
            {
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DomainWarnings"));
            }
            if (OnPropertyChangedEvent != null)
            {
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DomainErrors"));
            }
            if (OnPropertyChangedEvent != null)
            {
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("HasWarningsOrErrors"));
            }

            // Failure or a missing result keeps the rebuild flag set, so the next call builds
            // again. For example, completeArgs with BuildSuccessful false gives true, while a
            // successful build gives false and later calls return at once.
            _businessDomainRebuildReqd = completeArgs == null || !completeArgs.BuildSuccessful;
            DomainBuildingInProgress = false;
            // Resetting to 0 is what hides the 80 that the worker last reported.
            DomainBuildingProgress = 0;
            if (OnPropertyChangedEvent != null)
            {
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("BusinessObjectCollection"));
            }
      
            // Subscribers can receive null arguments here when the worker threw.
            if (OnBusinessObjectsRegenerationCompleteEvent != null)
            {
                OnBusinessObjectsRegenerationCompleteEvent(this, completeArgs);
            }

        }
        
        /// <summary>
        /// ReportProgress events arrive on the starting context, so the property notification
        /// raised by the setter is not raised on the worker thread.
        /// </summary>
        private void ProgressChanged_UpdateDomainObjects(object sender, ProgressChangedEventArgs e)
        {
            DomainBuildingProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the worker thread. It builds the new domain in DomainBuildingWorkObjects copies
        /// and returns them through e.Result. The inner try records failures as errors, while the
        /// outer catch logs them to the console and rethrows so the completion handler sees
        /// e.Error.
        /// </summary>
        private void DoWork_UpdateDomainObjects(object sender, DoWorkEventArgs e)
        {
            // Progress goes 5, 10, 15, 20, then one step per selected schema object up to near
            // 100, then 80, and the completion handler finally resets it to 0.
            m_oWorker.ReportProgress(5);

            #region Update business domain

            try
            {
                // now build the foreign key collection 
                BuildForeignKeyDetailsDataTable();

                // These three default fields are created once per build and shared by every
                // DataObject made in this method. The two Process methods create their own set.
                IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();                               
                IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
                IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

                // e.Result is assigned before any further work. As long as the code below does not
                // throw past the inner catch, the completion handler gets the partial lists and
                // the collected errors.
                DomainBuildingWorkObjects workObjects = new DomainBuildingWorkObjects();
                DomainBuildingCompleteEventArgs completeArgs = new DomainBuildingCompleteEventArgs();
                completeArgs.WorkObjects = workObjects;
                e.Result = completeArgs;

                // The visible collections are read here from the worker thread and copied into
                // plain lists. All edits below touch only these copies.
                foreach (BusinessObject bo in _businessObjectCollection)
                {
                    workObjects._businessObjectCollection.Add(bo);
                }
                foreach (SchemaObject so in _schemaObjectCollection)
                {
                    workObjects._schemaObjectCollection.Add(so);
                }

                try
                {
                    m_oWorker.ReportProgress(10);

                    // remove any old objects     
                    Hashtable oSelectsTempHash = new Hashtable();

                    // Removes business objects whose schema object is no longer Selected and keeps
                    // them in oSelectsTempHash, keyed by entity name, for possible reattachment.
                    // Hashtable.Add throws if two removed objects share an entity name.
                    for (int i = 0; i < workObjects._businessObjectCollection.Count; i++)
                    {
                        IBusinessObject cBusinessObject = workObjects._businessObjectCollection[i];

                        if (workObjects._schemaObjectCollection.ToList<ISchemaObject>().Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(cBusinessObject.DataObject.Entity.EntitySchemaName, 
                            cBusinessObject.DataObject.Entity.EntityName)).Selected == false)
                        {
                            // table has been unselected                        
                            workObjects._businessObjectCollection.Remove(cBusinessObject);

                            // temp unprocessed storage if needed                        
                            oSelectsTempHash.Add(cBusinessObject.DataObject.Entity.EntityName, cBusinessObject);
                            // Stepping back one keeps the index on the element that slid into the
                            // removed slot. For example, removing index 2 of 5 leaves the next
                            // candidate at index 2 of 4.
                            i--;
                        }
                    }

                    m_oWorker.ReportProgress(15);
                                          
                    // Restores removed objects that a kept object still owns through an entity
                    // collection. The reattached object's schema object is marked Selected again
                    // so the next build keeps it.
                    for (int i = 0; i < workObjects._businessObjectCollection.Count; i++)
                    {
                        // update any entity collections owned by an existing business object
                        IBusinessObject cBusinessObject = workObjects._businessObjectCollection[i];                        
                        foreach (CollectionObject colObject in cBusinessObject.EntityCollections)
                        {
                            // do any classes in the collection exist in the 'disposed items' hash?
                            BusinessObject cCollectionBusinessObject = 
                                (BusinessObject)oSelectsTempHash[colObject.BusinessObject.DataObject.Entity.EntityName];
                            // The lookup returns null when the collection's entity was not among
                            // the removed objects, and nothing changes in that case.
                            if (cCollectionBusinessObject != null)
                            {
                                // yes so reattach the business object
                                // and update the selected schema object accordingly
                                if (!workObjects._businessObjectCollection.Contains(cCollectionBusinessObject))
                                {
                                     workObjects._businessObjectCollection.Add(cCollectionBusinessObject);
                                }
                                // Setting Selected here fires NotifyConstructorOrPropertyChanged
                                // on the worker thread. DomainBuildingInProgress is true at that
                                // point, so no rebuild is flagged, but the schema-changed event is
                                // still raised from this thread.
                                workObjects._schemaObjectCollection.ToList<ISchemaObject>().Find(
                                    SearchPredicates.SchemaObjectByDbSchemaAndEntityName(
                                    cCollectionBusinessObject.DataObject.Entity.EntitySchemaName, cCollectionBusinessObject.DataObject.Entity.EntityName)).Selected = true;                               
                                
                            }
                        }
                    }

                    m_oWorker.ReportProgress(20);

                    // ok add any new entity objects for the selected schema objects

                    
                    int progressTotalExtent = 80;
                    // Progress spreads 80 points over the total number of schema objects, not the
                    // selected ones, with integer division. With 3 schema objects all selected,
                    // each step is 80 / 3 = 26, so progress reaches 20 + 78 = 98. With none
                    // selected the division never runs.
                    int currProgress = 20;

                    foreach (SchemaObject schemaObject in workObjects._schemaObjectCollection)
                    {
                        // create the domain building blocks
                        if (schemaObject.Selected == true)
                        {
                            // look for a matching business object in the domain hash
                            if (workObjects._businessObjectCollection.Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(
                                schemaObject.SchemaName, schemaObject.EntityName)) == null)
                            {
                                // build the entity fields
                                DbEntity entity = new DbEntity(schemaObject.SchemaName, schemaObject.EntityName, schemaObject.EntityType);
                                // Field reading may append to the warning and error lists. Any
                                // error added here later makes BuildSuccessful false at the final
                                // check.
                                entity.Fields = OracleSQL1SchemaProvider.GetSchemaFields(this._generalSettings2,
                                    ref this._hashSchemaFields, this.ConnectionString, schemaObject.SchemaName, entity.EntityName,
                                    completeArgs.Warnings, completeArgs.Errors, this._fieldTypeConverter);

                                // Each new DataObject shares the three default fields built above.
                                // The concurrency flag comes from the general settings.
                                DataObject dataObject = new DataObject(this, this.DAOPreferences, entity, errorCodeField, errorMsgField, 
                                    concurrencyField, this._generalSettings2.GenerateConcurrencyManagement, false);

                                // Change events from every created data object and business object
                                // are forwarded through this controller's own collection-changed
                                // events.
                                dataObject.PropertyChanged += OnProperty_DataObjectChanged;
                                // The operation set depends on whether a Wcf linked project is to
                                // be generated.
                                dataObject.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                BusinessObject businessObject = new BusinessObject(this._boPreferences, dataObject);
                                businessObject.PropertyChanged += OnProperty_BusinessObjectChanged;
                                workObjects._businessObjectCollection.Add(businessObject);
                            }

                            currProgress += progressTotalExtent / workObjects._schemaObjectCollection.Count;
                            m_oWorker.ReportProgress(currProgress);
                        }
                    }


                    // process unattached collections

                    int currForeignKeyAssoc = 0;
                    // Both index counters persist across loop passes, so each pass resumes at the
                    // first business object the method has not yet visited. The loop repeats while
                    // either method appended something.
                    int currForeignKeyCollection = 0;
                    bool repeatParents = true;

                    do
                    {
                        // Because of ||, the parent pass is skipped in an iteration where the
                        // child pass added objects; it runs on the next iteration, after the child
                        // pass finds nothing new. For example, if A is selected and B references
                        // A's key, the child pass adds B and returns true, then finds nothing, and
                        // then the parent pass scans from index 0.
                        repeatParents =
                            ProcessUnattachedChildCollections(ref currForeignKeyCollection, 
                                workObjects._businessObjectCollection, 
                                workObjects._schemaObjectCollection, completeArgs) ||
                            ProcessUnattachedFKsAndChildCollections(
                                ref currForeignKeyAssoc, workObjects._businessObjectCollection,
                                workObjects._schemaObjectCollection, completeArgs);
                    } while (repeatParents);

                    // Progress drops back to 80 here, after the per-object steps that may have
                    // gone higher.
                    m_oWorker.ReportProgress(80);

                    // References are resolved only after all related tables have been added, so
                    // every parent class that is going to exist can be found.
                    BuildForeignKeyReferences(workObjects._businessObjectCollection);

                    // give the user an idea about what we expect the limits to be when generating Oracle entities
                    ArrayList alList = new ArrayList();
                    // Records an error for each class name seen before. Three objects sharing one
                    // name produce two errors.
                    foreach (BusinessObject bo in workObjects._businessObjectCollection)
                    {
                        if (alList.Contains(bo.ClassName))
                        {
                            string errMsg3 =
                                "Your 'prefixes to ignore' settings have resulted in one or more classes called " +
                                bo.ClassName + ". Please change your settings.";
                            completeArgs.Errors.Add(errMsg3);
                            completeArgs.BuildSuccessful = false;
                        }

                        // An entity name of 30 characters or more adds an error, while 29
                        // characters passes.
                        if (bo.DataObject.Entity.EntityName.Length > 29)
                        {
                            string errMsg2 =
                                    "Your given schema contains the entity name: '" +
                                    bo.DataObject.Entity.EntityName +
                                    "' which is > 29 characters long. \r\n" +
                                    "CodeTrigger does not support entity names > 29 characters long for the given Oracle data source.";
                            completeArgs.Errors.Add(errMsg2);
                            completeArgs.BuildSuccessful = false;
                        }
                        alList.Add(bo.ClassName);
                    }

                    // This overrides the earlier assignments. Any error from any source, including
                    // field reading, decides the outcome.
                    completeArgs.BuildSuccessful = (completeArgs.Errors.Count == 0);

                }
                catch (Exception ex)
                {
                    // The exception text becomes a domain error, and the finally block below
                    // empties the business-object list.
                    completeArgs.BuildSuccessful = false;
                    completeArgs.Errors.Add(ex.Message);
                    Console.WriteLine(ex.Message);
                    
                }
                finally
                {
                    // On failure the completion handler receives no business objects at all, but
                    // it still receives the schema list.
                    if ((completeArgs.BuildSuccessful == false) || (completeArgs.Errors.Count > 0))
                    {
                        workObjects._businessObjectCollection.Clear();
                    } 
                }

            }
            catch (Exception ex)
            {
                // Errors outside the inner try, such as a failure while reading foreign keys, are
                // written to the console and rethrown. The completion handler then gets them
                // through e.Result.
                if (!(ex.InnerException == null))
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex);
                throw;
            }

            #endregion

        }

        /// <summary>
        /// Processes the unattached FKs and child collections.
        /// </summary>
        /// <param name="i">The index.</param>
        /// <param name="workBusinessObjectCollection">The domain classes.</param>
        /// <param name="workSchemaObjectCollection">The schema collection.</param>
        /// <param name="completeArgs">The domain building results.</param>
        /// <returns></returns>
        private bool ProcessUnattachedFKsAndChildCollections(
            ref int i,            
            List<IBusinessObject> workBusinessObjectCollection, 
            IEnumerable<ISchemaObject> workSchemaObjectCollection,
            DomainBuildingCompleteEventArgs completeArgs)
        {
            // Adds parent tables. For each business object from index i that has foreign keys, it
            // finds the referenced table in _dtForeignKeyFields. If that table has no business
            // object yet but has a schema object, it selects it, builds it and appends it. It
            // returns true if anything was added.
            bool recursionRequired = false;
            // get default fields etc.
            IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();
            // A separate set of default fields is created on each call, unlike in DoWork.
            IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
            IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);


            // Count is re-read on every pass, so parents appended during this call are visited in
            // the same call and their own parents are pulled in too.
            while (i < workBusinessObjectCollection.Count)
            {
                IBusinessObject boClass = workBusinessObjectCollection[i];
                if (((DataObject)boClass.DataObject).HasForeignKeys == true)
                {
                    List<string> fks = ((DataObject)boClass.DataObject).ForeignKeys;
                    foreach (string fk in fks)
                    {
                        // Every matching row is handled, not just the first. A composite foreign
                        // key whose columns all point at the same parent finds it already present
                        // after the first row.
                        foreach (DataRow row in _dtForeignKeyFields.Rows)
                        {
                            // Here the table, schema and column are all compared, unlike in
                            // BuildForeignKeyReferences.
                            if (((string)row["ForeignKeyTable"] == boClass.DataObject.Entity.EntityName) &&
                                ((string)row["ForeignKeyTableSchema"] == boClass.DataObject.Entity.EntitySchemaName) &&
                                ((string)row["ForeignKeyColumn"] == fk))
                            {
                                // found it!
                                string foreignKeyTableSchema = (string)row["PrimaryKeyTableSchema"];
                                // Despite the variable names, these hold the parent (primary-key)
                                // side of the row.
                                string foreignKeyTable = (string)row["PrimaryKeyTable"];

                                // does a parent exist?
                                IBusinessObject foreignBoClass =
                                    workBusinessObjectCollection.Find(
                                    SearchPredicates.BusinessObjectByDbSchemaAndEntityName(foreignKeyTableSchema, foreignKeyTable));

                                // The parent is added only when it is missing. An existing parent
                                // object is left untouched and no collection link is made here.
                                if (foreignBoClass == null)
                                {
                                    // ok create new business object                                                                    
                                    ISchemaObject schemaObj = workSchemaObjectCollection.ToList<ISchemaObject>().Find(
                                        SearchPredicates.SchemaObjectByDbSchemaAndEntityName(foreignKeyTableSchema, foreignKeyTable));

                                    // A referenced table that is missing from the schema object
                                    // list is skipped without any warning.
                                    if (schemaObj != null)
                                    {
                                        // Setting Selected raises
                                        // NotifyConstructorOrPropertyChanged. It does not flag a
                                        // rebuild because the build is in progress.
                                        schemaObj.Selected = true;
                                        DbEntity entityObject2 = new DbEntity(schemaObj.SchemaName, schemaObj.EntityName, schemaObj.EntityType);
                                        entityObject2.Fields = OracleSQL1SchemaProvider.GetSchemaFields(
                                            this._generalSettings2, ref _hashSchemaFields, this.ConnectionString, schemaObj.SchemaName, schemaObj.EntityName,
                                            completeArgs.Warnings, completeArgs.Errors, this._fieldTypeConverter);

                                        DataObject dataObject2 = new DataObject(this, this.DAOPreferences, 
                                            entityObject2, errorCodeField, errorMsgField, concurrencyField, this._generalSettings2.GenerateConcurrencyManagement, false);
                                        dataObject2.PropertyChanged += OnProperty_DataObjectChanged;
                                        dataObject2.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                        foreignBoClass = new BusinessObject(this._boPreferences, dataObject2);
                                        foreignBoClass.PropertyChanged += OnProperty_BusinessObjectChanged;
                                        workBusinessObjectCollection.Add(foreignBoClass);
                                        recursionRequired = true;
                                    }
                                }                                                                
                            }
                        }
                    }
                }

                // The caller's counter advances with i, so the next call starts after the last
                // business object visited.
                i++;

            }

            return recursionRequired;
        }

        /// <summary>
        /// Processes the unattached child collections.
        /// </summary>
        /// <param name="i">The index.</param>
        /// <param name="workBusinessObjectCollection">The domain classes.</param>
        /// <param name="workSchemaObjectCollection">The schema collection.</param>
        /// <param name="completeArgs">The domain building results.</param>
        /// <returns></returns>
        private bool ProcessUnattachedChildCollections(
            ref int i, 
            List<IBusinessObject> workBusinessObjectCollection, 
            IEnumerable<ISchemaObject> workSchemaObjectCollection,
            DomainBuildingCompleteEventArgs completeArgs)
        {
            // Adds child tables and links them as entity collections. For each business object
            // with a single-column primary key, it scans foreign-key rows whose primary-key table
            // and schema match it, creates any missing child business object and adds a
            // CollectionObject once per child table. It returns true if any object was appended.
            bool recursionRequired = false;
            // get default fields etc.
            IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();
            // A separate set of default fields is created on each call.
            IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
            IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);


            while (i < workBusinessObjectCollection.Count)
            {
                IBusinessObject boClass = workBusinessObjectCollection[i];
                // Tables with composite or no primary keys are skipped entirely, so they get no
                // child collections.
                if (((DataObject)boClass.DataObject).HasSinglePrimaryKey == true)
                {
                    string primaryKey = ((DataObject)boClass.DataObject).SinglePrimaryKey;
                    // The shared foreign-key table is only read here, so indexing over its rows
                    // does not disturb other passes.
                    for (int j = 0; j < _dtForeignKeyFields.Rows.Count; j++)
                    {
                        DataRow row = _dtForeignKeyFields.Rows[j];
                        // Every child table that references this table produces a row here, so one
                        // parent can collect several children.
                        if (((string)row["PrimaryKeyTable"] == boClass.DataObject.Entity.EntityName) &&
                            ((string)row["PrimaryKeyTableSchema"] == boClass.DataObject.Entity.EntitySchemaName))
                        {
                            // found it!
                            string foreignKeyTableSchema = (string)row["ForeignKeyTableSchema"];
                            // These are the child side of the relation. foreignKeyField is the
                            // child column that is looked up for the collection link below.
                            string foreignKeyTable = (string)row["ForeignKeyTable"];
                            string foreignKeyField = (string)row["ForeignKeyColumn"];

                            // check for parent object
                            IBusinessObject foreignBoClass =
                                workBusinessObjectCollection.Find(
                                SearchPredicates.BusinessObjectByDbSchemaAndEntityName(foreignKeyTableSchema, foreignKeyTable));
                            // The child is appended to the list being iterated, so the outer while
                            // loop reaches it later in the same call.
                            if (foreignBoClass == null)
                            {
                                // ok create new object
                                ISchemaObject schemaObj = workSchemaObjectCollection.ToList<ISchemaObject>().Find(
                                    SearchPredicates.SchemaObjectByDbSchemaAndEntityName(foreignKeyTableSchema, foreignKeyTable));
                                // A child table without a schema object is skipped, and it also
                                // gets no collection link because foreignBoClass stays null.
                                if (schemaObj != null)
                                {
                                    schemaObj.Selected = true;
                                    DbEntity entityObject2 = new DbEntity(schemaObj.SchemaName, schemaObj.EntityName, schemaObj.EntityType);
                                    entityObject2.Fields = OracleSQL1SchemaProvider.GetSchemaFields(
                                        this._generalSettings2, ref _hashSchemaFields, this.ConnectionString, schemaObj.SchemaName, schemaObj.EntityName,
                                        completeArgs.Warnings, completeArgs.Errors, this._fieldTypeConverter);

                                    DataObject dataObject2 = new DataObject(this, this.DAOPreferences, 
                                        entityObject2, errorCodeField, errorMsgField, concurrencyField, this._generalSettings2.GenerateConcurrencyManagement, false);
                                    dataObject2.PropertyChanged += OnProperty_DataObjectChanged;
                                    dataObject2.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                    foreignBoClass = new BusinessObject(this._boPreferences, dataObject2);
                                    foreignBoClass.PropertyChanged += OnProperty_BusinessObjectChanged;
                                    workBusinessObjectCollection.Add(foreignBoClass);                                    
                                    recursionRequired = true;
                                }
                            }

                            // Collections are de-duplicated by child entity name. A second foreign
                            // key from the same child table to this parent adds no second
                            // collection.
                            if ((foreignBoClass != null) &&
                                (boClass.EntityCollections.FirstOrDefault(collObj => collObj.Entity.EntityName == foreignKeyTable) == null))
                            {
                                // ok collect the fields and add new entity collection
                                boClass.AddCollectionObject(new CollectionObject(foreignBoClass,
                                    boClass.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(primaryKey)),
                                    foreignBoClass.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(foreignKeyField))));
                            }
                        }
                    }
                }

                // The index persists through the ref parameter, so the caller's next call resumes
                // after the last visited object.
                i++;

            }
            return recursionRequired;
        }

        private void ResetConnectionToUnverified()
        {
            // The status setter notifies only on change, but the clear event below fires on every
            // call.
            ConnectionStatus = ConnectionStatus.Unverified;
            if (OnClearConnectionStateEvent != null)
            {
                OnClearConnectionStateEvent(this, null);
            }
        }

        #endregion 

        #region Properties (public - implements IDataSource)
        public string ScriptOutputFileName
        {
            // For an SP output path of C:\out and a data source named Sales, this returns
            // C:\out\Sales.sql. RunDatabaseScript reads from this path during code generation.
            get { return DAOPreferences.SPOutputFilePathLocal + "\\" + DataSourceName + ".sql"; }
        }

        /// <summary>
        /// These field initializers are the defaults a new data source starts with: host localhost,
        /// SID xe, SID mode on, and port 1521.
        /// </summary>
        private string _Host = "localhost";
        public string Host
        {
            get { return _Host; }
            // Every assignment resets the status, even when the value does not change, as
            // LoadSettings does for each field.
            set { _Host = value; ResetConnectionToUnverified(); }
        }

        private string _ServiceName = "";
        public string ServiceName
        {
            get { return _ServiceName; }
            set { _ServiceName = value; ResetConnectionToUnverified(); }
        }

        private string _SID = "xe";
        public string SID
        {
            get { return _SID; }
            set { _SID = value; ResetConnectionToUnverified(); }
        }

        /// <summary>
        /// UseSID and UseServiceName share this one flag, so one is always the negation of the
        /// other.
        /// </summary>
        private bool _UseSID = true;
        public bool UseSID
        {
            get { return _UseSID; }
            set
            {
                // Both names are notified so that bindings to either property refresh. The
                // connection reset runs even when the value does not change.
                if (_UseSID != value)
                {
                    _UseSID = value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("UseSID"));
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("UseServiceName"));
                    }
                }
                ResetConnectionToUnverified();
            }
        }

        public bool UseServiceName
        {
            get { return !_UseSID; }
            set
            {
                // The stored flag holds the opposite of the assigned value. Setting UseServiceName
                // to true while _UseSID is true compares true with false, so it stores false and
                // notifies.
                if (_UseSID != !value)
                {
                    _UseSID = !value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("UseServiceName"));
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("UseSID"));
                    }
                }
                ResetConnectionToUnverified();
            }
        }

        private string _SchemaName = "";
        public string SchemaName
        {
            get { return this._SchemaName; }
            set { this._SchemaName = value; ResetConnectionToUnverified(); }
        }

        private string _Port = "1521";
        public string Port
        {
            get { return _Port; }
            set { _Port = value; ResetConnectionToUnverified(); }
        }

        public bool UseWindowsAuthentication
        {
            get { return _useWindowsAuthentication; }
            set
            {
                _useWindowsAuthentication = value;
                ResetConnectionToUnverified();
            }
        }

        public string OracleUsername
        {
            get { return _oracleUsername; }
            set { _oracleUsername = value; ResetConnectionToUnverified(); }
        }
        public string OraclePassword
        {
            get { return _oraclePassword; }
            set { _oraclePassword = value; ResetConnectionToUnverified(); }
        }

        /// <summary>
        /// Builds an Oracle descriptor connection string from the current properties. With the
        /// defaults and SID mode it yields Data
        /// Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=1521))(CONNECT_DATA=(SID=xe)));
        /// followed by the credentials and the timeout.
        /// </summary>
        private string GetConnectionString(bool shortTimeout = false)
        {
            string host = this.Host;
            string username = this.OracleUsername;
            string password = this.OraclePassword;
            string port = this.Port;
            // Only one of the SID or SERVICE_NAME is used, chosen by UseSID. The value of the
            // other is kept but ignored.
            string sid = (UseSID) ? "SID=" + this.SID : "SERVICE_NAME=" + this.ServiceName;
            // Only ValidateConnection asks for the 30-second timeout. Every other caller goes
            // through ConnectionString and gets 120 seconds.
            string timeout = (shortTimeout) ? "Connection Timeout=30;" : "Connection Timeout=120;";
            string connString = null;         

            // Integrated security leaves out the User Id and Password parts entirely.
            if (this.UseWindowsAuthentication == true)
            {
                connString =
                    @"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + 
                    ")(PORT=" + port + 
                    "))(CONNECT_DATA=(" + sid + 
                    "))); Integrated Security=Yes;" +
                    timeout;
            }
            else
            {

                // Values are concatenated without quoting, so a semicolon inside the username or
                // password becomes part of the string's own syntax.
                connString =
                    @"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + ")(PORT=" + port +
                    "))(CONNECT_DATA=(" + sid + ")));User Id=" + username + ";Password=" + password + ";" + timeout;
            }

            return connString;
        }

        /// <summary>
        /// Attached to each schema object loaded by RefreshDataSource. A selection change made
        /// outside a build marks the domain for rebuild, while changes the worker makes during a
        /// build do not.
        /// </summary>
        private void NotifyConstructorOrPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DomainBuildingInProgress == false)
            {
                _businessDomainRebuildReqd = true;
            }
            // The event is forwarded with the schema object's own arguments, although the sender
            // passed on is this controller.
            if (OnSchemaObjectCollectionChangedEvent != null)
            {
                OnSchemaObjectCollectionChangedEvent(this, e);
            }
        }

        /// <summary>
        /// Re-raises a business object's change as this controller's event, keeping the original
        /// property name.
        /// </summary>
        private void OnProperty_BusinessObjectChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnBusinessObjectCollectionChangedEvent != null)
            {
                OnBusinessObjectCollectionChangedEvent(this, e);
            }                   
        }

        /// <summary>
        /// Re-raises a data object's change as this controller's event, keeping the original
        /// property name.
        /// </summary>
        private void OnProperty_DataObjectChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnDataObjectCollectionChangedEvent != null)
            {
                OnDataObjectCollectionChangedEvent(this, e);
            }                  
        }

        #endregion

        #region IDataSource Methods and Properties
        public IGeneralSettings GeneralSettings
        {
            get
            {
                return this._generalSettings2;
            }
        }

        public IDAOPreferences DAOPreferences
        {
            get
            {
                return this._daoPreferences;
            }
        }

        public BOPreferences BOPreferences
        {
            get
            {
                return this._boPreferences;
            }
        }

        public IFieldTypeConverter FieldTypeConverter
        {
            get
            {
                return this._fieldTypeConverter;
            }
        }

        /// <summary>
        /// Gets the type of the data source.
        /// </summary>
        /// <value>The type of the data source.</value>
        public DataSourceType DataSourceType
        {
            get
            {
                return _dataSourceType;
            }
        }

        /// <summary>
        /// Gets the name of the data source type.
        /// </summary>
        /// <value>The name of the data source type.</value>
        public string DataSourceTypeName
        {
            get
            {
                return _dataSourceTypeName;
            }
        }
        
        /// <summary>
        /// Gets or sets the data source ID.
        /// </summary>
        /// <value>The data source ID.</value>
        public string DataSourceID
        {
            // Assigning the ID raises no notification, unlike assigning DataSourceName.
            get
            {
                return _dataSourceId;
            }
            set
            {
                _dataSourceId = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the data source.
        /// </summary>
        /// <value>The name of the data source.</value>
        public string DataSourceName
        {
            get
            {
                return _dataSourceName;
            }
            // The notification fires on every assignment, even when the name does not change.
            set
            {
                _dataSourceName = value;
                if (OnPropertyChangedEvent != null)
                {
                    OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DataSourceName"));
                }             
            }
        }


        /// <summary>
        /// Removes spaces and dots only. For example, "My.Data Source" becomes "MyDataSource". A
        /// null DataSourceName throws.
        /// </summary>
        public string TrimmedDataSourceName
        {
            get
            {
                string tmpDataSourceName = DataSourceName.Replace(" ","");
                tmpDataSourceName = tmpDataSourceName.Replace(".","");
                return tmpDataSourceName;
            }
        }

        /// <summary>
        /// Gets the data source description.
        /// </summary>
        /// <value>The data source description.</value>
        public string DataSourceDescription
        {
            get
            {
                // For the defaults this gives localhost\1521. The SID or service name is not
                // included.
                return Host + @"\" + Port;
            }
        }

        /// <summary>
        /// Gets the small image URL.
        /// </summary>
        /// <value>The small image URL.</value>
        public string SmallImageUrl
        {
            get { return _smallImageUrl; }
        }

        /// <summary>
        /// Gets the schema object collection.
        /// </summary>
        /// <value>The schema object collection.</value>
        public ObservableCollection<ISchemaObject> SchemaObjectCollection
        {
            get { return _schemaObjectCollection; }
        }

        /// <summary>
        /// Gets the business object collection.
        /// </summary>
        /// <value>The business object collection.</value>
        public ObservableCollection<IBusinessObject> BusinessObjectCollection
        {
            get
            {               
                return _businessObjectCollection;
            }
        }

        /// <summary>
        /// Returns the selected business objects plus, one level deep, the classes their
        /// foreign-key fields point to. Each object appears once, in the order it is first found.
        /// </summary>
        public List<IBusinessObject> ReferencedBusinessObjectCollection
        {
            get
            {
                List<IBusinessObject> referencedBOC = new List<IBusinessObject>();
                // Only Selected objects are scanned. For example, if a selected ORDER references
                // CUSTOMER and CUSTOMER references REGION, CUSTOMER is added but REGION is not,
                // unless REGION is itself selected.
                foreach (IBusinessObject boClass in _businessObjectCollection)
                {
                    if (boClass.Selected)
                    {
                        if (!referencedBOC.Contains(boClass))
                        {
                            referencedBOC.Add(boClass);
                        }

                        // also check associated foreign key references                        
                        foreach(IEntityField field in boClass.DataObject.Entity.Fields)
                        {
                            // Fields whose reference was never resolved by
                            // BuildForeignKeyReferences are skipped.
                            if (field.IsForeignKey && field.ForeignKeyReference != null)
                            {
                                string fkClassName = field.ForeignKeyReference.PrimaryKeyBusinessClassName;
                                // The parent is found by class name. If no class has that name,
                                // nothing is added for the field.
                                IBusinessObject fkBO =
                                    _businessObjectCollection.ToList<IBusinessObject>().Find(SearchPredicates.BusinessObjectByClassName(fkClassName));

                                if ((fkBO != null) && (!referencedBOC.Contains(fkBO)))
                                {
                                    referencedBOC.Add(fkBO);
                                }
                            }
                        }
                    }
                }

                return referencedBOC;
            }
        }
        
        /// <summary>
        /// Refreshes the data source.
        /// </summary>
        /// <param name="errMsg">The err MSG.</param>
        /// <returns>true if successful (errMsg will also be set on success); otherwise, false (errMsg has details)</returns>
        public bool RefreshDataSource(out string errMsg)
        {
            // errMsg starts empty and may be filled by ValidateConnection even when validation
            // succeeds, as the summary above notes.
            errMsg = "";

            // revalidate the connection
            if (ValidateConnection(ref errMsg) == false)
            {
                // On a failed validation nothing is cleared, and the previous schema and domain
                // stay in place.
                return false;
            }

            // Everything from here on rebuilds from scratch: the foreign-key table and field
            // cache, the business objects, and the warnings and errors. The schema list is then
            // reloaded.
            try
            {
                // start fresh
                ConsolidateHashtablesAndDataTables();

                // clear the businessobject map - we'll have to rebuild it                
                _businessObjectCollection.Clear();

                // Only a refresh clears these lists; domain builds only add to them.
                _domainBuildingWarnings.Clear();
                _domainBuildingErrors.Clear();

                // Listeners receive null arguments here and must not read PropertyName.
                if (OnBusinessObjectCollectionChangedEvent != null)
                {
                    OnBusinessObjectCollectionChangedEvent(this, null);
                }

                // Old schema objects are dropped without unsubscribing this controller, so any
                // change they still raise is forwarded as usual.
                _schemaObjectCollection.Clear();
                // Uses the long-timeout connection string and the current SchemaName.
                List<SchemaObject> objCol = OracleSQL1SchemaProvider.RetrieveSchemaObjects(
                    this.ConnectionString, this.SchemaName);
                // Each loaded schema object is wired to NotifyConstructorOrPropertyChanged before
                // it becomes visible, so selection changes flag a rebuild.
                foreach (SchemaObject schemaObject in objCol)
                {
                    // capture any changes on the object
                    schemaObject.PropertyChanged += NotifyConstructorOrPropertyChanged;
                    _schemaObjectCollection.Add(schemaObject);
                }

                // Raised once after the whole list is loaded, again with null arguments.
                if (OnSchemaObjectCollectionChangedEvent != null)
                {
                    OnSchemaObjectCollectionChangedEvent(this, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the connection status.
        /// </summary>
        /// <value>The connection status.</value>
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return this._connectionStatus;
            }
            set
            {
                // Notifications fire only on an actual change: three property names for bindings
                // plus the dedicated status event.
                if (this._connectionStatus != value)
                {
                    this._connectionStatus = value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("ConnectionStatus"));
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("ConnectionStatusDescription"));
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("ConnectionStatusInt"));
                    }
                    if (OnConnectionStatusChangedEvent != null)
                    {
                        OnConnectionStatusChangedEvent(this, new PropertyChangedEventArgs("ConnectionStatus"));
                    }
                }
            }
        }

        public string ConnectionStatusDescription
        {
            get
            {
                // Any status other than Successful or Unsuccessful, including Unverified, falls
                // through to the Unverified text.
                if (this._connectionStatus == ConnectionStatus.Successful)
                {
                    return "Connection Status: Successful";
                }
                else if (this._connectionStatus == ConnectionStatus.Unsuccessful)
                {
                    return "Connection Status: Unsuccessful";
                }
                else
                {
                    return "Connection Status: Unverified";
                }
            }
        }

        public int ConnectionStatusInt
        {
            get
            {
                // Exposes the enum's underlying number for bindings that need an integer.
                return (int)this.ConnectionStatus;
            }
        }

        public string ConnectionString
        {
            // The string is rebuilt on every read from the current properties, with the 120-second
            // timeout.
            get { return GetConnectionString(); }
        }

        public bool ValidateConnection(ref string errMsg, bool shortTimeout = false)
        {
            // Validation can use the 30-second timeout, while the version queries below always use
            // the long-timeout ConnectionString.
            string connectionString = GetConnectionString(shortTimeout);
            if (OracleSQL1SchemaProvider.ValidateConnection(connectionString, ref errMsg))
            {
                // The field type converter receives the server version and a macro derived from it
                // on each successful validation.
                this._fieldTypeConverter.ServerVersion = OracleSQL1SchemaProvider.GetSqlServerVersion(this.ConnectionString);
                this._fieldTypeConverter.ServerVersionMacro =
                    OracleSQL1SchemaProvider.GetSqlServerVersionMacro(this._fieldTypeConverter.ServerVersion);
                // The status is set before the verified event is raised, so handlers already see
                // Successful.
                this.ConnectionStatus = Enums.ConnectionStatus.Successful;
                if (OnConnectionVerifiedEvent != null)
                {
                    OnConnectionVerifiedEvent(this, null);
                }
                return true;
            }
            else
            {
                // A failure updates the status only; errMsg carries whatever the schema provider
                // wrote.
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }
        }       
        /// <summary>
        /// Validates the output file paths.
        /// </summary>
        /// <param name="errMsg">The err MSG.</param>
        /// <returns>True if path is valid. Else, false.</returns>
        public bool ValidateOutputFilePaths(ref string errMsg)
        {
            // Checks run in a fixed order and the first failure returns with its message: the data
            // source name, then the project files when automatic project editing is on, then the
            // DAO paths, then the BO paths.
            errMsg = "";
            
            // The name must pass the class-name check, presumably because generated code uses it.
            // An empty name fails here too if the check rejects it.
            if (!StringExtension.IsValidClassName(DataSourceName))
            {
                errMsg = @"Invalid data source name: " + DataSourceName + " - Possible invalid characters in name";
                return false;
            }

            // Project-file checks apply only when generation edits .csproj files automatically.
            if (_generalSettings2.AutomaticallyModifyProjectFiles)  
            {
                if (BOPreferences.Enabled && string.IsNullOrEmpty(BOPreferences.ProjectFileName))
                {
                    errMsg = @"Please select business layer project file name";
                    return false;
                }

                // The FileInfo is built even when the business layer is disabled, but its
                // existence matters only when the layer is enabled.
                FileInfo projFile = new FileInfo(BOPreferences.ProjectFileNameLocal);
                if (this.BOPreferences.Enabled && !projFile.Exists)
                {
                    errMsg = "Invalid business layer project filename. Have you created the business layer project? " +
                        "Create the project on disk or deselect 'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";
                    return false;
                }

                if (DAOPreferences.Enabled && string.IsNullOrEmpty(DAOPreferences.ProjectFileName))
                {
                    errMsg = @"Please select data layer project file name";
                    return false;
                }

                projFile = new FileInfo(DAOPreferences.ProjectFileNameLocal);
                if (this.DAOPreferences.Enabled && !projFile.Exists)
                {
                    errMsg = "Invalid data layer project filename. Have you created the data layer project? " +
                        "Create the project on disk or deselect 'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";
                    return false;
                }
            }

            // The preference objects apply their own path rules and write their own message into
            // errMsg.
            if (!this.DAOPreferences.ValidateOutputFilePaths(ref errMsg))
            {
                return false;
            }

            if (!this.BOPreferences.ValidateOutputFilePaths(ref errMsg))
            {
                return false;
            }           

            return true;            
        }

        public ObservableCollection<string> DomainWarnings
        {
            get
            {
                return _domainBuildingWarnings;
            }
        }

        public ObservableCollection<string> DomainErrors
        {
            get
            {
                return _domainBuildingErrors;
            }
        }

        public bool HasWarningsOrErrors
        {
            get
            {
                // True if either list has at least one entry.
                return (this._domainBuildingErrors.Count > 0 || this._domainBuildingWarnings.Count > 0);
            }
        }

        public void SaveSettings(XmlTextWriter appConfig)
        {
            // Writes one element holding all settings as text. Booleans go through ToString and
            // come out as True or False, which bool.Parse in LoadSettings reads back.
            appConfig.WriteStartElement("oraclesql1datasource");                                    // <datasource>
            appConfig.WriteElementString("datasourceid", DataSourceID);                             //  <datasourceid>
            // An empty name is saved as the ID, so a reloaded data source always has a non-empty
            // name.
            appConfig.WriteElementString("datasourcename",                                          //  <datasourcename>
                                        (string.IsNullOrEmpty(DataSourceName)) ? DataSourceID : DataSourceName);  
            appConfig.WriteElementString("host", Host);                                             //  <host>
            appConfig.WriteElementString("port", Port);                                             //  <port>
            appConfig.WriteElementString("schemaname", SchemaName);                                 //  <schemaname>
            // Both the SID and the service name are saved along with the flag choosing between
            // them.
            appConfig.WriteElementString("usesid", UseSID.ToString());                              //  <usesid>
            appConfig.WriteElementString("sid", SID);                                               //  <sid>
            appConfig.WriteElementString("servicename", ServiceName);                               //  <servicename>
            appConfig.WriteElementString("usewindowsauthentication", UseWindowsAuthentication.ToString()); // <usewinauth>

            appConfig.WriteElementString("oracleusername", OracleUsername);                         //  <oracleusername>
            appConfig.WriteElementString("oraclepassword", OraclePassword);                         //  <oraclepassword>            
            appConfig.WriteElementString("dao_enabled", DAOPreferences.Enabled.ToString());         //  <dao_enabled>
            appConfig.WriteElementString("dao_interfacescope", DAOPreferences.InterfaceScope.ToString());       //  <dao_interfacescope>
            appConfig.WriteElementString("dao_implementationscope", DAOPreferences.ImplementationScope.ToString()); //  <dao_implementationscope>
            appConfig.WriteElementString("dao_classprefix", DAOPreferences.ClassPrefix);                        //  <dao_classprefix>
            appConfig.WriteElementString("dao_classnamespace", DAOPreferences.ClassNamespace);                  //  <dao_classnamespace>
            appConfig.WriteElementString("dao_classoutputfolder", DAOPreferences.ClassOutputFolder);            //  <dao_classoutputfolder>
            appConfig.WriteElementString("dao_interfaceoutputfolder", DAOPreferences.InterfaceOutputFolder);            //  <dao_interfaceoutputfolder>
            appConfig.WriteElementString("dao_classoutputfilepath", DAOPreferences.ClassOutputFilePath);        //  <dao_classoutputfilepath>
            appConfig.WriteElementString("dao_projectfilename", DAOPreferences.ProjectFileName);                //  <dao_projectfilename>
            appConfig.WriteElementString("dao_spautoscriptdatabase", DAOPreferences.SPAutoScriptDatabase.ToString());   //  <dao_spautoscriptdatabase>
            appConfig.WriteElementString("dao_sptblprefixestoignore", DAOPreferences.TblPrefixesToIgnore);               //  <dao_sptblprefixestoignore>
            appConfig.WriteElementString("dao_spprefix", DAOPreferences.SPPrefix);                              //  <dao_spprefix>
            appConfig.WriteElementString("dao_spreturnerrorcode", DAOPreferences.SPReturnErrorCode.ToString());         //  <dao_spreturnerrorcode>
            appConfig.WriteElementString("dao_spprefixparameters", DAOPreferences.SPPrefixParameters.ToString());       //  <dao_spprefixparameters>
            appConfig.WriteElementString("dao_spincludedropifexists", DAOPreferences.SPIncludeDropIfExists.ToString()); //  <dao_spincludedropifexists>
            appConfig.WriteElementString("dao_spincludenocount", DAOPreferences.SPIncludeNoCount.ToString());     //  <dao_spincludenocount>
            appConfig.WriteElementString("dao_spoutputfilepath", DAOPreferences.SPOutputFilePath);              //  <dao_spoutputfilepath>
            appConfig.WriteElementString("bo_enabled", BOPreferences.Enabled.ToString());                           //  <bo_enabled>
            appConfig.WriteElementString("bo_interfacescope", BOPreferences.InterfaceScope.ToString());         //  <bo_interfacescope>
            appConfig.WriteElementString("bo_implementationscope", BOPreferences.ImplementationScope.ToString()); //  <bo_implementationscope>
            appConfig.WriteElementString("bo_includewcfattributes", BOPreferences.IncludeWcfAttributes.ToString());   //  <bo_includewcfattributes>
            appConfig.WriteElementString("bo_classprefix", BOPreferences.ClassPrefix);                          //  <bo_classprefix>
            appConfig.WriteElementString("bo_classnamespace", BOPreferences.ClassNamespace);                    //  <bo_classnamespace>
            appConfig.WriteElementString("bo_classoutputfolder", BOPreferences.ClassOutputFolder);                    //  <bo_classoutputfolder>
            appConfig.WriteElementString("bo_interfaceoutputfolder", BOPreferences.InterfaceOutputFolder);                    //  <bo_interfaceoutputfolder>
            appConfig.WriteElementString("bo_classoutputfilepath", BOPreferences.ClassOutputFilePath);          //  <bo_classoutputfilepath>            
            appConfig.WriteElementString("bo_projectfilename", BOPreferences.ProjectFileName);                  //  <bo_projectfilename>           
            appConfig.WriteEndElement();                                                                        // </datasource>
        }

        public void LoadSettings(XmlNode node)
        {
            // Each connection setter below resets the status to Unverified, so a loaded data
            // source always starts unverified. Nodes read without a null test must exist, or
            // SelectSingleNode returns null and the InnerText access throws.
            DataSourceID = node.SelectSingleNode("datasourceid").InnerText;
            DataSourceName = node.SelectSingleNode("datasourcename").InnerText;
            Host = node.SelectSingleNode("host").InnerText;
            SchemaName = node.SelectSingleNode("schemaname").InnerText;
            Port = node.SelectSingleNode("port").InnerText;
            // bool.Parse accepts True and False in any letter case and throws on anything else.
            UseSID = bool.Parse(node.SelectSingleNode("usesid").InnerText);
            SID = node.SelectSingleNode("sid").InnerText;
            ServiceName = node.SelectSingleNode("servicename").InnerText;
            UseWindowsAuthentication = bool.Parse(node.SelectSingleNode("usewindowsauthentication").InnerText);

            OracleUsername = node.SelectSingleNode("oracleusername").InnerText;
            OraclePassword = node.SelectSingleNode("oraclepassword").InnerText;            
            // Only the nodes tested for null are optional. Missing Enabled or scope flags default
            // to true.
            DAOPreferences.Enabled = (node.SelectSingleNode("dao_enabled") != null) ? bool.Parse(node.SelectSingleNode("dao_enabled").InnerText) : true;
            DAOPreferences.InterfaceScope = (node.SelectSingleNode("dao_interfacescope") != null) ? bool.Parse(node.SelectSingleNode("dao_interfacescope").InnerText) : true;
            DAOPreferences.ImplementationScope = (node.SelectSingleNode("dao_implementationscope") != null) ? bool.Parse(node.SelectSingleNode("dao_implementationscope").InnerText) : true;
            DAOPreferences.ClassPrefix = node.SelectSingleNode("dao_classprefix").InnerText;
            DAOPreferences.ClassNamespace = node.SelectSingleNode("dao_classnamespace").InnerText;
            // A missing folder node falls back to \Implementation, and a missing interface folder
            // node falls back to \Interfaces.
            DAOPreferences.ClassOutputFolder = (node.SelectSingleNode("dao_classoutputfolder") != null) ? node.SelectSingleNode("dao_classoutputfolder").InnerText : @"\Implementation";
            DAOPreferences.InterfaceOutputFolder = (node.SelectSingleNode("dao_interfaceoutputfolder") != null) ? node.SelectSingleNode("dao_interfaceoutputfolder").InnerText : @"\Interfaces";
            DAOPreferences.ClassOutputFilePath = node.SelectSingleNode("dao_classoutputfilepath").InnerText;
            DAOPreferences.ProjectFileName = node.SelectSingleNode("dao_projectfilename").InnerText;            
            DAOPreferences.TblPrefixesToIgnore = node.SelectSingleNode("dao_sptblprefixestoignore").InnerText;
            DAOPreferences.SPAutoScriptDatabase = bool.Parse(node.SelectSingleNode("dao_spautoscriptdatabase").InnerText);
            DAOPreferences.SPPrefix = node.SelectSingleNode("dao_spprefix").InnerText;
            DAOPreferences.SPReturnErrorCode = bool.Parse(node.SelectSingleNode("dao_spreturnerrorcode").InnerText);
            DAOPreferences.SPPrefixParameters = bool.Parse(node.SelectSingleNode("dao_spprefixparameters").InnerText);
            DAOPreferences.SPIncludeDropIfExists = bool.Parse(node.SelectSingleNode("dao_spincludedropifexists").InnerText);
            DAOPreferences.SPIncludeNoCount = bool.Parse(node.SelectSingleNode("dao_spincludenocount").InnerText);
            DAOPreferences.SPOutputFilePath = node.SelectSingleNode("dao_spoutputfilepath").InnerText;            
            BOPreferences.Enabled = (node.SelectSingleNode("bo_enabled")!=null) ? bool.Parse(node.SelectSingleNode("bo_enabled").InnerText) : true;
            BOPreferences.InterfaceScope = (node.SelectSingleNode("bo_interfacescope") != null) ? bool.Parse(node.SelectSingleNode("bo_interfacescope").InnerText) : true;
            BOPreferences.ImplementationScope = (node.SelectSingleNode("bo_implementationscope") != null) ? bool.Parse(node.SelectSingleNode("bo_implementationscope").InnerText) : true;
            BOPreferences.IncludeWcfAttributes = bool.Parse(node.SelectSingleNode("bo_includewcfattributes").InnerText);
            BOPreferences.ClassPrefix = node.SelectSingleNode("bo_classprefix").InnerText;
            BOPreferences.ClassNamespace = node.SelectSingleNode("bo_classnamespace").InnerText;
            BOPreferences.ClassOutputFolder = (node.SelectSingleNode("bo_classoutputfolder") != null) ? node.SelectSingleNode("bo_classoutputfolder").InnerText : @"\Implementation";
            BOPreferences.InterfaceOutputFolder = (node.SelectSingleNode("bo_interfaceoutputfolder") != null) ? node.SelectSingleNode("bo_interfaceoutputfolder").InnerText : @"\Interfaces";
            BOPreferences.ClassOutputFilePath = node.SelectSingleNode("bo_classoutputfilepath").InnerText;
            BOPreferences.ProjectFileName = node.SelectSingleNode("bo_projectfilename").InnerText;
        }

        public bool DomainBuildingInProgress
        {
            get
            {
                return _domainBuildingInProgress;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises once.
                if (value != _domainBuildingInProgress)
                {
                    _domainBuildingInProgress = value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DomainBuildingInProgress"));
                    }                 
                }
            }
        }

        public int DomainBuildingProgress
        {
            get
            {
                return _domainBuildingProgress;
            }
            set
            {
                if (value != _domainBuildingProgress)
                {
                    _domainBuildingProgress = value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DomainBuildingProgress"));
                    }                    
                }
            }
        }

        public bool CodeGenerationInProgress
        {
            get
            {
                return _codeGenerationInProgress;
            }
            set
            {
                // Both the generic property notification and the dedicated status event fire, and
                // only on an actual change.
                if (value != _codeGenerationInProgress)
                {
                    _codeGenerationInProgress = value;
                    if (OnPropertyChangedEvent != null)
                    {
                        OnPropertyChangedEvent(this, new PropertyChangedEventArgs("CodeGenerationInProgress"));
                    }
                    if (OnCodeGenerationStatusChangedEvent != null)
                    {
                        OnCodeGenerationStatusChangedEvent(this, null);
                    }
                }
            }
        }

        public void ShootAsync(ReportResultLineDelegate reportResultLineDelegate,
            ICodeWriter codeWriter, bool isTrial, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            // Set before the worker starts so that the UI sees generation as running. The flag is
            // cleared only in RunWorkerCompleted_GenerateCode.
            CodeGenerationInProgress = true;

            // A new worker is created per run, and no progress handler is attached.
            m_oWorker2 = new BackgroundWorker();
            m_oWorker2.WorkerReportsProgress = true;
            m_oWorker2.WorkerSupportsCancellation = true;
            m_oWorker2.DoWork += new DoWorkEventHandler(DoWork_GenerateCode);

            // The list reference is boxed together with the other arguments, so messages the
            // worker adds land in the caller's list object. The ref itself is not written back.
            object[] args = new object[] { reportResultLineDelegate, codeWriter, isTrial, arrThingsToDo };

            m_oWorker2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_GenerateCode);
            // Completion reports a finish line through the delegate and clears
            // CodeGenerationInProgress.
            m_oWorker2.RunWorkerAsync(args);    // should raise the CodeGenerationCompletedEvent once completed

        }

        private void DoWork_GenerateCode(object sender, DoWorkEventArgs e)
        {
            // The argument order must match the array built in ShootAsync: reporter, writer, trial
            // flag, then the message list.
            object[] args = (object[])e.Argument;

            ReportResultLineDelegate reportResultLine = (ReportResultLineDelegate)args[0];
            ICodeWriter codeWriter = (ICodeWriter)args[1];
            bool isTrial = (bool)args[2];
            List<ThingsToDoMessage> arrThingsToDo = (List<ThingsToDoMessage>)args[3];
            reportResultLine("Code generation for data source: " + DataSourceName + "...\r\n");

            // Exceptions inside ShootInternal are caught and reported there, so the worker
            // normally completes without an error.
            ShootInternal(reportResultLine, codeWriter, isTrial, ref arrThingsToDo);

            // The arguments are passed back as the result so that the completion handler can reach
            // the report delegate.
            e.Result = e.Argument;

        }


        private void RunWorkerCompleted_GenerateCode(object sender, RunWorkerCompletedEventArgs e)
        {
            // If DoWork threw, reading e.Result throws. The empty catch then skips the completion
            // line, and the finally block still clears the flag.
            try
            {
                object[] args = (object[])e.Result;
                ReportResultLineDelegate reportResultLine = (ReportResultLineDelegate)args[0];    
                reportResultLine("Code generation for data source: " + DataSourceName + "...complete.\r\n");                
            }
            catch(Exception)
            {

            }
            finally
            {
                CodeGenerationInProgress = false;
            }               

        }

        /// <summary>
        /// Writes the data layer and then the business layer, each only when enabled. After each
        /// layer it updates that layer's project file and marks the matching to-do messages
        /// handled. Any exception stops the remaining steps and is reported through the delegate.
        /// </summary>
        private void ShootInternal(ReportResultLineDelegate reportResultLine,
            ICodeWriter codeWriter, bool isTrial, 
            ref List<ThingsToDoMessage> arrThingsToDo)
        {
            try
            {
                // When a Wcf linked project is generated, WCF attributes are turned on in the BO
                // preferences, and this change persists after generation.
                if (_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf))
                {
                    // backward compatibility with LinkedProjectType enums
                    BOPreferences.IncludeWcfAttributes = true;
                }

                // The .NET version comes from the Mvc linked project if there is one, otherwise
                // from ClassLib, otherwise it is an empty string.
                string dotNetVersion = "";
                if (_generalSettings2.HasLinkedProjectOfType(LinkedProjectType.Mvc))
                {
                    dotNetVersion = ((LinkedProjectSettingsBase)_generalSettings2.LinkedProject(LinkedProjectType.Mvc)).DotNetVersion;
                }
                else if (_generalSettings2.HasLinkedProjectOfType(LinkedProjectType.ClassLib))
                {
                    dotNetVersion = ((LinkedProjectSettingsBase)_generalSettings2.LinkedProject(LinkedProjectType.ClassLib)).DotNetVersion;
                }

                // All four writers are obtained up front, even when a layer is disabled.
                IWriterBusinessObject businessObjectWriter = codeWriter.GetBusinessObjectWriter(); 
                IWriterDataObject dataObjectWriter = codeWriter.GetDataObjectWriter();
                IWriterDataLayerConfig dataLayerConfigWriter = codeWriter.GetDataLayerConfigWriter();
                IWriterProjectFile projFileWriter = codeWriter.GetProjectFileWriter();

                // The project-file writer is told which .NET version to target before any files
                // are included.
                projFileWriter.Version = dotNetVersion;

                // A single list collects the compiled file names for both layers. It is cleared
                // after each project update so that files are not added to the wrong project.
                List<string> compileFiles = new List<string>();
                if (DAOPreferences.Enabled)
                {
                    // The writer fills compileFiles and may add to-do messages.
                    dataObjectWriter.WriteDataLayerClasses(this, reportResultLine, ref compileFiles, ref arrThingsToDo, false);
                    if (_generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        // When automatic editing is off, compileFiles is not cleared, so the
                        // data-layer files stay in the list the business writer receives.
                        projFileWriter.IncludeCompileFiles(DAOPreferences.ProjectFileNameLocal, compileFiles.ToArray(), null);
                        compileFiles.Clear();
                        // Every project-file message is marked handled, including ones not
                        // produced by this data source.
                        foreach (ThingsToDoMessage msg in arrThingsToDo)
                        {
                            if (msg.IsProjectFileUpdate)
                            {
                                msg.Handled = true;
                            }
                        }
                    }

                    // The database is scripted only when auto-scripting and implementation scope
                    // are both on. Success marks every database-update message handled.
                    if ((DAOPreferences.SPAutoScriptDatabase) && (DAOPreferences.ImplementationScope))
                    {
                        reportResultLine("Auto scripting oracle database..\r\n");
                        // The script is read from ScriptOutputFileName and run over the
                        // long-timeout connection, and the returned text is reported as it is.
                        string reportText =
                            OracleSQL1SchemaProvider.RunDatabaseScript(GetConnectionString(), ScriptOutputFileName);
                        reportResultLine(reportText);
                        reportResultLine("Finished auto scripting oracle database\r\n");
                        foreach (ThingsToDoMessage msg in arrThingsToDo)
                        {
                            if (msg.IsDatabaseUpdate)
                            {
                                msg.Handled = true;
                            }
                        }
                    }
                }

                if (BOPreferences.Enabled)
                {
                    // The business writer appends to the same compileFiles list.
                    businessObjectWriter.WriteBusinessObjects(this, reportResultLine, ref compileFiles, ref arrThingsToDo, false);
                    if (_generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        projFileWriter.IncludeCompileFiles(BOPreferences.ProjectFileNameLocal, compileFiles.ToArray(), null);
                        compileFiles.Clear();
                        // WCF attributes require the System.Runtime.Serialization assembly
                        // reference in the business project.
                        if (BOPreferences.IncludeWcfAttributes)
                        {
                            projFileWriter.IncludeReferenceAssemblies(BOPreferences.ProjectFileNameLocal, "System.Runtime.Serialization");
                        }
                        // The business project references the data project only when the two paths
                        // differ, compared case-insensitively. For example, C:\A\Biz.csproj and
                        // c:\a\biz.csproj count as the same project.
                        if (BOPreferences.ProjectFileNameLocal.ToLower() != DAOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            projFileWriter.IncludeReferenceProjects(
                                BOPreferences.ProjectFileNameLocal, DAOPreferences.ProjectFileNameLocal);
                        }
                        foreach (ThingsToDoMessage msg in arrThingsToDo)
                        {
                            if (msg.IsProjectFileUpdate)
                            {
                                msg.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        // Without automatic editing, the needed assembly reference becomes a
                        // manual to-do message instead.
                        if (BOPreferences.IncludeWcfAttributes)
                        {
                            arrThingsToDo.Add(new ThingsToDoMessage(false, true, false,
                                "Add the assembly System.Runtime.Serialization as a project reference in the project where the '" + DataSourceName + "' business layer classes are defined"));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception message is reported and generation for this data source stops.
                // Nothing is rethrown, so the worker completes normally.
                reportResultLine("..Error occurred.\r\n");
                reportResultLine(ex.Message + "\r\n");
                reportResultLine("..terminating code generation for data source " + DataSourceName + "\r\n");                
            }

        }

        public string GetProcedureName(string schemaName, string entityName,
            OperationTypeCode eOpCode, string procedurePrefix, string constraintField)
        {
            try
            {
                // The prefix and the constraint field are upper-cased. A null prefix or field
                // stays null and concatenates as empty text.
                if (!string.IsNullOrEmpty(procedurePrefix))
                {
                    procedurePrefix = procedurePrefix.ToUpper();
                }
                if (!string.IsNullOrEmpty(constraintField))
                {
                    constraintField = constraintField.ToUpper();
                }
                // The schema and entity names do not enter the result. The name is made only from
                // the prefix, a fixed operation word and, for some cases, the constraint field.
                switch (eOpCode)
                {
                    case OperationTypeCode.SelectOneByPrimaryKey:
                        return procedurePrefix + "GETONE";

                    case OperationTypeCode.UpdateOneByPrimaryKey:
                        return procedurePrefix + "UPDATEONE";

                    case OperationTypeCode.DeleteOneByPrimaryKey:
                        return procedurePrefix + "DELETEONE";

                    case OperationTypeCode.InsertOne:
                        return procedurePrefix + "INSERTONE";

                    case OperationTypeCode.SelectAll:
                        return procedurePrefix + "GETALL";

                    case OperationTypeCode.SelectAllByForeignKey:
                        // With the prefix pkg_ and the constraint customer_id, this gives
                        // PKG_GETBYCUSTOMER_ID.
                        return procedurePrefix + "GETBY" + constraintField;

                    case OperationTypeCode.DeleteAllByForeignKey:
                        return procedurePrefix + "DELETEBY" + constraintField;

                    case OperationTypeCode.SelectOneByUniqueConstraint:
                        return procedurePrefix + "GETONEBY" + constraintField;

                    case OperationTypeCode.DeleteOneByUniqueConstraint:
                        return procedurePrefix + "DELETEONEBY" + constraintField;

                    case OperationTypeCode.SelectAllCount:
                        return procedurePrefix + "GETALLCOUNT";

                    case OperationTypeCode.SelectAllByForeignKeyCount:
                        // With the same inputs, this gives PKG_GETBYCUSTOMER_IDCOUNT.
                        return procedurePrefix + "GETBY" + constraintField + "COUNT";

                    case OperationTypeCode.SelectAllBySearchFields:
                        return procedurePrefix + "GETBYSEARCHFIELDS";

                    case OperationTypeCode.SelectAllBySearchFieldsCount:
                        return procedurePrefix + "GETBYSEARCHFIELDSCOUNT";

                    case OperationTypeCode.SelectAllByCriteria:
                        return procedurePrefix + "GETCRITERIA";

                    case OperationTypeCode.SelectAllByCriteriaCount:
                        return procedurePrefix + "GETCRITERIACOUNT";

                    case OperationTypeCode.SelectAllByCriteriaProjection:
                        return procedurePrefix + "GETPROJECTION";

                }
                // Operation codes not listed above give null, and callers must handle that.
                return null;
            }
            catch (Exception)
            {

                // The catch rethrows unchanged, so exceptions pass through as though there were no
                // try block.
                throw;
            }
        }

        public bool Registered
        {
            get { return this._Registered; }
            set { this._Registered = value; }
        }

        public bool ProfessionalFeaturesEnabled
        {
            get { return this._ProfessionalFeaturesEnabled; }
            set { this._ProfessionalFeaturesEnabled = value; }
        }

        #endregion
    }
}
