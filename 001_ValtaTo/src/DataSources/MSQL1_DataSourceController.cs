/*
 * Manages one SQL Server data source: it holds the connection details, loads the schema objects a
 * user can select, builds business and data objects for that selection on a background worker, and
 * writes generated classes, project entries and a database script on a second worker.
 * RefreshDataSource has to run before a build, because it validates the connection, recreates the
 * foreign key table and fills SchemaObjectCollection. GenerateBusinessObjectsAsync works on copies
 * of the two collections, adds related tables through the foreign key rows, and swaps the results
 * back into the live collections when its worker completes. ShootAsync then passes this object to
 * the supplied code writer. Connection and preference values round-trip through SaveSettings and
 * LoadSettings as XML elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Data;
using ValtaTo.Common;
using ValtaTo.DataSources.SchemaProviders;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.DataSources
{
    /// <summary>
    /// Serves as the data source, the procedure namer and a change-notifying object at once.
    /// Property changes reach bindings through PropertyChanged by property name. The On... events
    /// give listeners coarser notice of schema, business object, data object, connection and code
    /// generation changes, often with null event arguments. The two async methods use
    /// BackgroundWorker, whose ProgressChanged and RunWorkerCompleted handlers run on the thread
    /// that started the worker when that thread has a synchronization context.
    /// </summary>
    public sealed class MSQL1_DataSourceController : INotifyPropertyChanged, IDataSource, IDataOperationNamer
    {
        #region Private Fields
        /// <summary>
        /// These three constants back DataSourceTypeName, SmallImageUrl and DataSourceType, so
        /// every instance reports the same type label, icon path and type value.
        /// </summary>
        const string c_MicrosoftSqlServer = "MS SQLSERVER";
        const string c_SqlServerDisplayIcon = "/ValtaTo;component/Images/sqlserver.png";
        const Enums.DataSourceType c_DataSourceType = Enums.DataSourceType.MSSQLSERVER;

        /// <summary>
        /// Live collections handed out by the public properties. A build never edits them from its
        /// worker thread: the completion handler clears and refills them. Warnings and errors are
        /// copied in without duplicates.
        /// </summary>
        protected ObservableCollection<IBusinessObject> _businessObjectCollection = new ObservableCollection<IBusinessObject>();
        protected ObservableCollection<IDataObject> _dataObjectCollection = new ObservableCollection<IDataObject>();
        protected ObservableCollection<ISchemaObject> _schemaObjectCollection = new ObservableCollection<ISchemaObject>();
        protected ObservableCollection<string> _domainBuildingWarnings = new ObservableCollection<string>();
        protected ObservableCollection<string> _domainBuildingErrors = new ObservableCollection<string>();
       
        /// <summary>
        /// Starts true, so the first build call always does real work. A successful build clears
        /// it, and later calls then only raise a completion event. Only
        /// SchemaObject_PropertyChanged, outside a build, and a failed build set it back to true.
        /// </summary>
        protected bool _businessDomainRebuildReqd = true;
        string _dataSourceID;
        string _dataSourceName;
        /// <summary>
        /// Holds the last percentage the build worker reported, from 5 up to about 100, and returns
        /// to 0 when the build completes.
        /// </summary>
        int _domainBuildingProgress;
        bool _domainBuildingInProgress;
        bool _codeGenerationInProgress;
        Enums.ConnectionStatus _connectionStatus;
        string _serverName;
        string _catalogue;
        /// <summary>
        /// Passed to the schema provider as a filter when schema objects are loaded; LoadSettings
        /// restores an empty value when the saved settings have no schemaname element.
        /// </summary>
        string _schemaName = "";
        bool _useWindowsAuthentication;
        string _sqlServerUsername;
        string _sqlServerPassword;
        /// <summary>
        /// Both preference objects are built from the root folder given to the constructor. The
        /// field type converter also receives the server version and version macro each time
        /// ValidateConnection succeeds.
        /// </summary>
        IDAOPreferences _daoPreferences;
        BOPreferences _boPreferences;
        protected IGeneralSettings _generalSettings2;
        IFieldTypeConverter _fieldTypeConverter;

        protected DataTable _dtSchema;
        /// <summary>
        /// These three are shared by every build. InitialiseForeignkeyFields replaces them, and it
        /// runs only in the constructor and in RefreshDataSource.
        /// </summary>
        protected Hashtable _hashSchemaFields;
        protected Hashtable _hashForeignKeyCount;
        protected DataTable _dtForeignKeyFields;
        /// <summary>
        /// OnConnectionStatusChanged fires only when ConnectionStatus actually changes. The three
        /// collection events forward changes from schema, business and data objects or mark a
        /// reload with null arguments. OnBusinessObjectsRegenerationComplete fires at the end of
        /// every GenerateBusinessObjectsAsync call, including the early one when no rebuild is
        /// needed.
        /// </summary>
        public event PropertyChangedEventHandler OnConnectionStatusChanged;
        public event PropertyChangedEventHandler OnSchemaObjectCollectionChanged;
        public event PropertyChangedEventHandler OnBusinessObjectCollectionChanged;
        public event PropertyChangedEventHandler OnDataObjectCollectionChanged;
        public event PropertyChangedEventHandler OnCodeGenerationStatusChanged;
        public event DomainBuildingEventHandler OnBusinessObjectsRegenerationComplete;
        public event EventHandler OnConnectionVerified;
        public event EventHandler OnClearConnectionState;
        #endregion

        #region Constructors

        /// <summary>
        /// A new source for the editor: default general settings and the SQL Server converter.
        /// </summary>
        public MSQL1_DataSourceController(string rootFolder)
            : this(rootFolder, new GeneralSettings2(), CodeWriters.CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MSSQLSERVER, Enums.CodeLanguage.CS))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MSQL1_DataSourceController(string rootFolder, IGeneralSettings generalSettings2, IFieldTypeConverter fieldTypeConverter)
        {
            // The DAO handler is attached before IsScriptableEnvironment and SPPrefix are
            // assigned, so those assignments can reach it. It reacts only to SPReturnErrorCode and
            // only when schema objects exist, which is never the case during construction.
            _daoPreferences = new DAOPreferences(rootFolder);
            _boPreferences = new BOPreferences(rootFolder);
            _daoPreferences.PropertyChanged += DAOPreferences_PropertyChanged;
            _daoPreferences.IsScriptableEnvironment = generalSettings2.ScriptableEnvironment;

            _generalSettings2 = generalSettings2;
            _generalSettings2.PropertyChanged += GeneralSettings_PropertyChanged;
            // A default procedure prefix; LoadSettings overwrites it with the saved dao_spprefix
            // value.
            _daoPreferences.SPPrefix = "ctpr_";

            _fieldTypeConverter = fieldTypeConverter;

            // Each new instance gets a fresh GUID string; LoadSettings replaces it with the saved
            // ID, so the identity carries over from one session to the next.
            _dataSourceID = Guid.NewGuid().ToString();
            // The foreign key table has to exist before any build, because
            // ExecuteAllForeignKeyDetailsStoredProc adds rows to it and the build helpers read
            // from it.
            InitialiseForeignkeyFields();
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Handles a GenerateQueryApi change by reloading the schema through RefreshDataSource, but
        /// only once schema objects have been loaded. The reload runs synchronously on the thread
        /// that raised the event, includes a connection check against the server, and discards its
        /// error message. It replaces every schema object and clears the business objects, so
        /// earlier selections do not survive it.
        /// </summary>
        void GeneralSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GenerateQueryApi")
            {
                // if any generation options are changed after we've loaded/generated schema, refresh the schema to reflect any changes

                if (_schemaObjectCollection != null && _schemaObjectCollection.Count > 0)
                {
                    string errMsg;
                    RefreshDataSource(out errMsg);
                }
            }
        }

        /// <summary>
        /// Reloads only when SPReturnErrorCode has just become true and schema objects exist;
        /// turning the option off causes no reload. The error message from the reload is discarded.
        /// </summary>
        void DAOPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SPReturnErrorCode" && _daoPreferences.SPReturnErrorCode && _schemaObjectCollection != null && _schemaObjectCollection.Count > 0)
            {
                // if the SP error code changes and we've already loaded/generated schema, refresh the schema to check for scalar type function return values

                string errMsg;
                RefreshDataSource(out errMsg);
            }
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Initialise foreign key fields
        /// </summary>
        private void InitialiseForeignkeyFields()
        {
            // create a hash to ensure schema fields are not loaded more than once
            _hashSchemaFields = new Hashtable();

            // create a hash to store the count of foreign keys from each table
            _hashForeignKeyCount = new Hashtable();

            // create a datatable to the store foreign key field information
            _dtForeignKeyFields = new DataTable();

            // These column names must match the names read in
            // ExecuteAllForeignKeyDetailsStoredProc and the names compared in
            // AddChildBusinessObjects, AddReferencedBusinessObjects and IncludeReadOnlyReference;
            // renaming one means changing all of them. Each row links one key column of a parent
            // table to one column of a child table.
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyColumn", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyColumn", typeof(string));
            _dtForeignKeyFields.Columns.Add("UniqueInForeignKeyTable", typeof(bool));
        }

        /// <summary>
        /// Get all foreign key details
        /// </summary>
        private void ExecuteAllForeignKeyDetailsStoredProc()
        {
            // Runs on the build worker before its try block, with the 120 second connection
            // string. Rows are appended to whatever the table already holds; the table is emptied
            // only when InitialiseForeignkeyFields recreates it.
            DataTable dt = MSQL1SchemaProvider.GetAllForeignKeyDetails(this.ConnectionString);

            foreach(DataRow dr in dt.Rows)
            {
                DataRow drNew = _dtForeignKeyFields.NewRow();
                
                // These are direct casts, so a DBNull in any column of the provider's result
                // throws here and ends the worker before the build's own error handling starts.
                drNew["PrimaryKeyTableSchema"] = (string)dr["PrimaryKeyTableSchema"];
                drNew["PrimaryKeyTable"] = (string)dr["PrimaryKeyTable"];
                drNew["PrimaryKeyColumn"] = (string)dr["PrimaryKeyColumn"];
                drNew["ForeignKeyTableSchema"] = (string)dr["ForeignKeyTableSchema"];
                drNew["ForeignKeyTable"] = (string)dr["ForeignKeyTable"];
                drNew["ForeignKeyColumn"] = (string)dr["ForeignKeyColumn"];
                // The provider returns an int. Exactly 1 becomes true and any other value becomes
                // false, so 0 marks a child column whose values may repeat.
                drNew["UniqueInForeignKeyTable"] = (int)dr["UniqueInForeignKeyTable"]==1;

                _dtForeignKeyFields.Rows.Add(drNew);
            }
        }

        /// <summary>
        /// Including readonly reference details;
        /// </summary>
        /// <param name="lstBO"></param>
        private void IncludeReadOnlyReference(IEnumerable<IBusinessObject> lstBO)
        {
            // Matched rows are removed further down, so the method works on a copy;
            // _dtForeignKeyFields keeps every row for the other helpers and for later builds.
            // Because each matched row is removed, any foreign key row supplies a reference to one
            // field at most.
            DataTable dtFKFields = _dtForeignKeyFields.Copy();

            // The cast requires the list to hold BusinessObject instances; any other
            // IBusinessObject implementation throws InvalidCastException here.
            foreach(BusinessObject thisBusinessObject in lstBO)
            {
                foreach (IEntityField item in thisBusinessObject.DataObject.Entity.Fields)
                {
                    if (item.IsForeignKey)
                    {
                        // This is a linear search for the first row whose child table, schema and
                        // column match the field. If no row matches, pos ends equal to the row
                        // count, and that includes the case of an empty table.
                        int pos;
                        DataRow dr=null;
                        for ( pos = 0; pos < dtFKFields.Rows.Count; pos++)
                        {
                            // get the matching row from the original selected schema
                            dr = dtFKFields.Rows[pos];

                            if ((string)dr["ForeignKeyTable"] == thisBusinessObject.DataObject.Entity.EntityName &&
                                (string)dr["ForeignKeyTableSchema"] == thisBusinessObject.DataObject.Entity.EntitySchemaName &&
                                (string)dr["ForeignKeyColumn"] == item.FieldName)
                                {
                                    break;
                                }
                        }

                        // go to next loop
                        if (pos == dtFKFields.Rows.Count) continue;

                        // The parent is matched by entity and schema name. If the parent table has
                        // no business object in the list, nothing is assigned, and the field keeps
                        // whatever reference it already had.
                        foreach (IBusinessObject readOnlyBusinessObject in lstBO)
                        {
                            if (readOnlyBusinessObject.DataObject.Entity.EntityName == (string)dr["PrimaryKeyTable"] &&
                                readOnlyBusinessObject.DataObject.Entity.EntitySchemaName == (string)dr["PrimaryKeyTableSchema"])
                            {
                                ForeignKeyReference fkr = new ForeignKeyReference();
                                fkr.PrimaryKeyEntityName = readOnlyBusinessObject.DataObject.Entity.EntityName;
                                fkr.PrimaryKeyStrippedEntityName = readOnlyBusinessObject.DataObject.StrippedEntityName;
                                fkr.PrimaryKeyField = (string)dr["PrimaryKeyColumn"];
                                // The parent's key column is also the initial display field; for
                                // example, table Customer with key CustomerId gives the
                                // description Customer\CustomerId two lines below.
                                fkr.PrimaryKeyDisplayField = (string)dr["PrimaryKeyColumn"];// default display field
                                fkr.PrimaryKeyParameterName = readOnlyBusinessObject.ParameterName;
                                fkr.PrimaryKeyDescription = fkr.PrimaryKeyEntityName + "\\" + fkr.PrimaryKeyField;
                                fkr.PrimaryKeyBusinessClassName = readOnlyBusinessObject.ClassName;

                                // add extra display fields
                                foreach (IEntityField investigatedBOEntityField in readOnlyBusinessObject.DataObject.Entity.Fields)
                                {
                                    // Every field of the parent entity is offered as display text,
                                    // the key column included.
                                    fkr.DisplayTextFields.Add(investigatedBOEntityField.FieldName);
                                }

                                // add to the foriegn key field
                                item.ForeignKeyReference = fkr;
                            }
                        }
                        
                        // remove from list
                        dtFKFields.Rows.Remove(dr);
                    }
                }
            }
        }


        /// <summary>
        /// Run aspidentity script
        /// </summary>
        public Tuple<string,string>[] RunAspIdentitySchemaUpdate(string version)
        {
           // Passes the current 120 second connection string and the version straight to the
           // provider and returns its result unchanged.
           return MSQL1SchemaProvider.RunAspIdentitySchemaUpdate(ConnectionString, version);
        }


        #endregion

        #region Public Event Handlers
        /// <summary>
        /// Generates - or regenerates - the business objects for this datasource, based on the current entities.
        /// Includes any business objects for seemingly unrelated entities but
        /// where key dependencies exist.
        /// </summary>
        public void GenerateBusinessObjectsAsync()
        {
            // drop out if a generation process is already running
            if (DomainBuildingInProgress) return;

            // drop out if a new dataobjectsdomain object is not required
            if (!_businessDomainRebuildReqd)
            {
                // When no rebuild is needed, the completion event is raised synchronously with
                // fresh arguments carrying no WorkObjects, so a listener can only rely on
                // BuildSuccessful. This path returns before DomainBuildingInProgress is set.
                if (this.OnBusinessObjectsRegenerationComplete != null)
                {
                    // fake a completion event
                    this.OnBusinessObjectsRegenerationComplete(this, new DomainBuildingCompleteEventArgs() { BuildSuccessful = true });
                }
                return;
            }

            // Set before the worker starts, so that a second call made before completion returns
            // at the first check.
            this.DomainBuildingInProgress = true;
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            // Cleared on the calling thread; the completion handler refills them from the build's
            // own warning and error lists.
            _domainBuildingWarnings.Clear();
            _domainBuildingErrors.Clear();

            bw.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                //
                // this portion runs on a background thread
                // do not access UI controls or dependency properties, as we are not on the dispatcher thread
                //
                bw.ReportProgress(5);

                // This call sits outside the try block. If it throws, e.Result is never set, and
                // reading it in the completion handler throws; that handler deals with the
                // failure.
                ExecuteAllForeignKeyDetailsStoredProc();

                // The arguments are stored in e.Result before any work starts, so when the catch
                // below records an exception, the completion handler still receives the partly
                // built collections along with the error.
                DomainBuildingWorkObjects dobj = new DomainBuildingWorkObjects();
                DomainBuildingCompleteEventArgs args = new DomainBuildingCompleteEventArgs();
                args.WorkObjects = dobj;
                e.Result = args;

                // The work lists are separate lists, but they hold the same object instances as
                // the live collections, so changes such as setting Selected below act on live
                // schema objects. Any PropertyChanged these raise during the build leaves the
                // rebuild flag alone, because DomainBuildingInProgress is true.
                foreach (BusinessObject bo in this._businessObjectCollection)
                {
                    dobj._businessObjectCollection.Add(bo);
                }

                foreach (SchemaObject so in this._schemaObjectCollection)
                {
                    dobj._schemaObjectCollection.Add(so);
                }

                try
                {
                    bw.ReportProgress(10);

                    // One error-code field and one concurrency field are made here and shared by
                    // every DataObject this loop creates; the two helper methods create their own.
                    IEntityField fldError = _fieldTypeConverter.CreateErrorCodeField();
                    IEntityField fldConcurrency = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

                    // Keys take the form schema.entity, for example dbo.Orders, the same form used
                    // for the lookup in the next loop.
                    Hashtable removedBusinessObjects = new Hashtable();

                    // remove non selected schema objects
                    for (int i = 0; i < dobj._businessObjectCollection.Count; i++)
                    {
                        IBusinessObject bo = dobj._businessObjectCollection[i];
                        // If no schema object matches, Find returns null and reading Selected
                        // throws, so the catch below ends the build as failed.
                        if (!(new List<ISchemaObject>(dobj._schemaObjectCollection).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(bo.DataObject.Entity.EntitySchemaName, bo.DataObject.Entity.EntityName))).Selected)
                        {
                            dobj._businessObjectCollection.Remove(bo);
                            removedBusinessObjects[bo.DataObject.Entity.EntitySchemaName + "." + bo.DataObject.Entity.EntityName] = bo;
                            // Removal shifts the next object into slot i; stepping back keeps it
                            // from being skipped. For example, removing index 2 of 5 moves the old
                            // index 3 into slot 2, and that slot is checked again.
                            i--;
                        }
                    }

                    bw.ReportProgress(15);

                    // check entity collections point to an existing business object
                    for (int i = 0; i < dobj._businessObjectCollection.Count; i++)
                    {
                        // The bound is read again on each pass, so restored objects appended below
                        // also have their collections checked, which also brings back deselected
                        // entities reached only through another restored one.
                        IBusinessObject bo = dobj._businessObjectCollection[i];
                        foreach (CollectionObject co in bo.EntityCollections)
                        {
                            // If a kept object has a collection pointing at an entity that was
                            // deselected, that object is restored and its schema object
                            // reselected. Without this, a collection would refer to a missing
                            // business object. The lookup is by schema and entity name.
                            BusinessObject boFound = (BusinessObject)removedBusinessObjects[co.BusinessObject.DataObject.Entity.EntitySchemaName + "." + co.BusinessObject.DataObject.Entity.EntityName];
                            if (boFound != null)
                            {
                                // restore the collection bo
                                if (!dobj._businessObjectCollection.Contains(boFound)) dobj._businessObjectCollection.Add(boFound);
                                (new List<ISchemaObject>(dobj._schemaObjectCollection)).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(boFound.DataObject.Entity.EntitySchemaName, boFound.DataObject.Entity.EntityName)).Selected = true;
                            }
                        }
                    }

                    bw.ReportProgress(20);

                    // Progress runs from 20 to about 100 across the schema objects: each selected
                    // one adds 80 divided by the total number of schema objects, and at least 1.
                    // With 40 schema objects each selected one adds 2, so selecting all 40 reaches
                    // 100; with 200 the integer division gives 0, so 1 is used instead. An empty
                    // schema list never enters the loop, so the division never sees zero.
                    int progressPerCycle = 80;
                    int progressIncrement = 20;

                    // create business objects for selected schema objects that have none yet
                    foreach (SchemaObject so in dobj._schemaObjectCollection)
                    {
                        if (so.Selected)
                        {
                            // A business object kept from an earlier build is reused as it is;
                            // only selected entities without one get fresh fields from the
                            // database.
                            if ((new List<IBusinessObject>(dobj._businessObjectCollection)).Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(so.SchemaName, so.EntityName)) == null)
                            {
                                IEntity entity = new DbEntity(so.SchemaName, so.EntityName, so.EntityType);
                                // Provider warnings go into args.Warnings, which the completion
                                // handler copies to DomainWarnings. The field cache is passed by
                                // reference, so the provider can replace the table this object
                                // holds.
                                entity.Fields = MSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, this.ConnectionString, so.SchemaName, entity.EntityName, args.Warnings, _fieldTypeConverter);

                                // all entity names are unique so we use the first in the list
                                DataObject doj = new DataObject(this, DAOPreferences, (DbEntity)entity, fldError, null, fldConcurrency, _generalSettings2.GenerateConcurrencyManagement);

                                // forward on data object changed event
                                doj.PropertyChanged += DataObject_PropertyChanged;

                                // The operations loaded depend on whether a WCF linked project is
                                // generated.
                                doj.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                // The named handlers forward business and data object changes as
                                // OnBusinessObjectCollectionChanged and
                                // OnDataObjectCollectionChanged.
                                IBusinessObject bo = new BusinessObject(BOPreferences, doj);
                                // forward on business object changed event
                                bo.PropertyChanged += BusinessObject_PropertyChanged;

                                dobj._businessObjectCollection.Add(bo);
                            }

                            int progressIncrementPerSchemaObject = progressPerCycle / (dobj._schemaObjectCollection.Count);
                            progressIncrement += progressIncrementPerSchemaObject == 0 ? 1 : progressIncrementPerSchemaObject;
                            bw.ReportProgress(progressIncrement);
                        }
                    }

                    // Each helper keeps its own cursor and examines only objects added since its
                    // previous call. When AddChildBusinessObjects adds something, the || skips
                    // AddReferencedBusinessObjects for that pass. The loop ends only when both
                    // return false in the same pass. For example, pass 1 adds an Orders child for
                    // Customers; in pass 2 the child helper finds nothing new, so the reference
                    // helper scans every object from its cursor at 0.
                    int pos1 = 0;
                    int pos2 = 0;
                    bool bContinue = true;
                    while (bContinue)
                    {
                        bContinue = AddChildBusinessObjects(ref pos1, dobj._businessObjectCollection, dobj._schemaObjectCollection, args);
                        bContinue = bContinue || AddReferencedBusinessObjects(ref pos2, dobj._businessObjectCollection, dobj._schemaObjectCollection, args);
                    }

                    bw.ReportProgress(80);

                    // Runs after both helpers have finished, so a reference can resolve to any
                    // object added while following keys.
                    IncludeReadOnlyReference(dobj._businessObjectCollection);

                    // Check for same class names after applying prefixes to ignore etc..
                    List<string> lstClassNames = new List<string>();
                    // Class names must be unique among the business objects. A clash, for example
                    // two entities that differ only by a prefix being ignored, empties the whole
                    // work list, so the completion handler publishes no business objects and the
                    // rebuild flag stays set.
                    args.BuildSuccessful = true;
                    foreach (BusinessObject thisBusinessObject in dobj._businessObjectCollection)
                    {
                        if (lstClassNames.Contains(thisBusinessObject.ClassName))
                        {
                            dobj._businessObjectCollection.Clear();
                            string errMsg = "Your 'prefixes to ignore' settings or schema/entity names have resulted in one or more classes called " + thisBusinessObject.ClassName + ". Please change your settings.";
                            args.Errors.Add(errMsg);
                            args.BuildSuccessful = false;
                            break;
                        }
                        lstClassNames.Add(thisBusinessObject.ClassName);
                    }
                }
                catch (Exception ex)
                {
                    // The work lists keep whatever was built before the exception, and the
                    // completion handler still publishes them.
                    args.BuildSuccessful = false;
                    args.Errors.Add(ex.Message);
                }
            };

            // Each report sets DomainBuildingProgress, which raises PropertyChanged only when the
            // value differs.
            bw.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                //
                // this portion runs on the dispatcher thread
                //
                this.DomainBuildingProgress = e.ProgressPercentage;
            };

            bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                //
                // this portion also runs on the dispatcher thread
                //

                _businessObjectCollection.Clear();
                // Both live collections are emptied before the result is read; if reading it
                // throws, they stay empty until the next successful build.
                _schemaObjectCollection.Clear();

                DomainBuildingCompleteEventArgs args = null;
                try
                {
                    // Reading e.Result rethrows an exception from DoWork wrapped in a
                    // TargetInvocationException.
                    args = (DomainBuildingCompleteEventArgs)e.Result;

                    foreach (SchemaObject so in args.WorkObjects._schemaObjectCollection)
                    {
                        this._schemaObjectCollection.Add(so);
                    }

                    foreach (BusinessObject bo in args.WorkObjects._businessObjectCollection)
                    {
                        this._businessObjectCollection.Add(bo);
                    }

                    foreach (string item in args.Warnings)
                    {
                        // Contains keeps each message once, even if several entities produce the
                        // same text.
                        if (!_domainBuildingWarnings.Contains(item)) _domainBuildingWarnings.Add(item);
                    }

                    foreach (string item in args.Errors)
                    {
                        if (!_domainBuildingErrors.Contains(item)) _domainBuildingErrors.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    // The message of a wrapped DoWork failure refers to InnerException, so the
                    // inner message, which names the real cause, is recorded instead; any other
                    // exception's own message is recorded.
                    if (ex.Message.ToLower().Contains("innerexception"))
                    {
                        _domainBuildingErrors.Add(ex.InnerException.Message);
                    }
                    else
                    {
                        _domainBuildingErrors.Add(ex.Message);
                    }
                }

                // These notifications follow the refill so bound views read the final lists.
                if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DomainWarnings"));
                if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DomainErrors"));
                if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("HasWarningsOrErrors"));
                // The rebuild flag is cleared only after a successful build, so the next
                // call only fakes a completion until a schema object changes or the data source is
                // refreshed.
                _businessDomainRebuildReqd = args == null || !args.BuildSuccessful;
                // The completion event comes last, after the flags, progress and collection
                // notifications, so listeners see the finished state. Its arguments are null when
                // reading the result failed.
                this.DomainBuildingInProgress = false;
                this.DomainBuildingProgress = 0;
                if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("BusinessObjectCollection"));
                if (this.OnBusinessObjectsRegenerationComplete != null) OnBusinessObjectsRegenerationComplete(this, args);
            };

            // The method returns at once; completion is signalled by the event and by
            // DomainBuildingInProgress returning to false.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Adds the parent table of every foreign key held by objects from position start onward,
        /// when that parent has no business object yet and a loaded schema object exists for it;
        /// that schema object is marked selected. Objects appended during the call are examined in
        /// the same call, because the loop bound is read again each time. It moves start to the
        /// final count and returns whether anything was added.
        /// </summary>
        bool AddReferencedBusinessObjects(ref int start, List<IBusinessObject> lstBusinessObjects, IEnumerable<ISchemaObject> readonlySchemaObjects, DomainBuildingCompleteEventArgs CompleteEventArgs)
        {
            bool bAdded = false;

            IEntityField fldError = _fieldTypeConverter.CreateErrorCodeField();
            IEntityField fldConcurrency = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

            for (int i = start; i < lstBusinessObjects.Count; i++)
            {
                BusinessObject registeredBO = (BusinessObject)lstBusinessObjects[i];
                // ForeignKeys holds field names, and each is matched against the child side of the
                // foreign key rows.
                if (registeredBO.DataObject.HasForeignKeys)
                {
                    List<string> lstFkFields = registeredBO.DataObject.ForeignKeys;
                    foreach (string sFkField in lstFkFields)
                    {
                        foreach (DataRow dr in _dtForeignKeyFields.Rows)
                        {
                            if ((string)dr["ForeignKeyTable"] == registeredBO.DataObject.Entity.EntityName &&
                                (string)dr["ForeignKeyTableSchema"] == registeredBO.DataObject.Entity.EntitySchemaName &&
                                (string)dr["ForeignKeyColumn"] == sFkField)
                            {
                                string schema = (string)dr["PrimaryKeyTableSchema"];
                                string entity = (string)dr["PrimaryKeyTable"];
                                string pkField = (string)dr["PrimaryKeyColumn"];

                                // The parent is looked up by schema and table name; an existing
                                // object, even one just added by this loop, stops it being created
                                // twice.
                                IBusinessObject bobj = (new List<IBusinessObject>(lstBusinessObjects)).Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(schema, entity));

                                if (bobj == null)
                                {
                                    // select the related schema object
                                    ISchemaObject so = (new List<ISchemaObject>(readonlySchemaObjects)).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(schema, entity));
                                    // A parent table with no loaded schema object, for instance
                                    // one outside the schema filter, is skipped.
                                    if (so != null)
                                    {
                                        so.Selected = true;

                                        IEntity entity1 = new DbEntity(so.SchemaName, so.EntityName, so.EntityType);
                                        entity1.Fields = MSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, this.ConnectionString, so.SchemaName, so.EntityName, CompleteEventArgs.Warnings, _fieldTypeConverter);

                                        DataObject doj = new DataObject(this, DAOPreferences, (DbEntity)entity1, fldError, null, fldConcurrency, _generalSettings2.GenerateConcurrencyManagement);

                                        // These anonymous handlers raise the same events as the
                                        // named handlers used in the main build loop.
                                        doj.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                                        {
                                            // forward on business object changed event
                                            if (this.OnDataObjectCollectionChanged != null) this.OnDataObjectCollectionChanged(this, e);
                                        };

                                        doj.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                        IBusinessObject bo1 = new BusinessObject(BOPreferences, doj);
                                        bo1.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                                        {
                                            // forward on business object changed event
                                            if (this.OnBusinessObjectCollectionChanged != null) this.OnBusinessObjectCollectionChanged(this, e);
                                        };
                                        lstBusinessObjects.Add(bo1);

                                        bAdded = true;

                                        // both business objects added should ideally be linked however we dont bother here as this will be repaired and
                                        // added in later on when we call the 'AddChildBusinessObjects' which is an undesireable consequence
                                        // of the entity bindings and property bags etc..
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every object up to the current count has now been examined, so the next call starts
            // after them.
            start = lstBusinessObjects.Count;
            return bAdded;
        }


        /// <summary>
        /// For each object from position start onward that has a single primary key, finds the
        /// foreign key rows that name its table as parent. A child table whose key column may
        /// repeat gets a business object when missing, and is then linked to the parent through a
        /// collection object. Like the referenced helper, it marks the child's schema object
        /// selected, examines objects it appends, moves start to the final count and returns
        /// whether anything was added.
        /// </summary>
        bool AddChildBusinessObjects(ref int start, List<IBusinessObject> lstBusinessObjects, IEnumerable<ISchemaObject> readonlySchemaObjects, DomainBuildingCompleteEventArgs CompleteEventArgs)
        {
            bool bAdded = false;

            IEntityField fldError = _fieldTypeConverter.CreateErrorCodeField();
            IEntityField fldConcurrency = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

            for (int i = start; i < lstBusinessObjects.Count; i++)
            {
                BusinessObject registeredBO = (BusinessObject)lstBusinessObjects[i];
                if (registeredBO.DataObject.HasSinglePrimaryKey)
                {
                    string pkField = registeredBO.DataObject.SinglePrimaryKey;
                    // Rows are matched on parent table and schema only. The parent side of the
                    // link always uses the object's single primary key field, not the row's
                    // PrimaryKeyColumn.
                    for (int pos = 0; pos < _dtForeignKeyFields.Rows.Count; pos++)
                    {
                        DataRow dr = _dtForeignKeyFields.Rows[pos];
                        if ((string)dr["PrimaryKeyTable"] == registeredBO.DataObject.Entity.EntityName &&
                            (string)dr["PrimaryKeyTableSchema"] == registeredBO.DataObject.Entity.EntitySchemaName)
                        {
                            string schema = (string)dr["ForeignKeyTableSchema"];
                            string entity = (string)dr["ForeignKeyTable"];
                            string fkField = (string)dr["ForeignKeyColumn"];
                            bool bUniqueInForeignKeyTable = (bool)dr["UniqueInForeignKeyTable"];

                            // A child column flagged unique gives neither a child object nor a
                            // collection.
                            if (!bUniqueInForeignKeyTable)
                            {
                                IBusinessObject bobj = (new List<IBusinessObject>(lstBusinessObjects)).Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(schema, entity));

                                if (bobj == null)
                                {
                                    // select the related schema object
                                    ISchemaObject so = (new List<ISchemaObject>(readonlySchemaObjects)).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(schema, entity));
                                    if (so != null)
                                    {
                                        so.Selected = true;

                                        // Create data and business objects for this entity

                                        IEntity entity1 = new DbEntity(so.SchemaName, so.EntityName, so.EntityType);
                                        entity1.Fields = MSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, this.ConnectionString, so.SchemaName, so.EntityName, CompleteEventArgs.Warnings, _fieldTypeConverter);

                                        DataObject doj = new DataObject(this, DAOPreferences, (DbEntity)entity1, fldError, null, fldConcurrency, _generalSettings2.GenerateConcurrencyManagement);

                                        doj.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                                        {
                                            // forward on business object changed event
                                            if (this.OnDataObjectCollectionChanged != null) this.OnDataObjectCollectionChanged(this, e);
                                        };

                                        doj.LoadOperationCollection(_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));

                                        bobj = new BusinessObject(BOPreferences, doj);
                                        bobj.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                                        {
                                            // forward on business object changed event
                                            if (this.OnBusinessObjectCollectionChanged != null) this.OnBusinessObjectCollectionChanged(this, e);
                                        };
                                        lstBusinessObjects.Add(bobj);
                                        bAdded = true;
                                    }
                                }

                                // link the business objects via a collection object
                                if (bobj != null)
                                {
                                    // The existing-collection check compares entity name only,
                                    // without schema, so a second key from the same child table
                                    // adds no further collection, and neither does a table with
                                    // the same name in another schema.
                                    if (registeredBO.EntityCollections.FirstOrDefault(c => c.Entity.EntityName == entity) == null)
                                    {
                                        registeredBO.AddCollectionObject(new CollectionObject(bobj, registeredBO.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(pkField)), bobj.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(fkField))));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            start = lstBusinessObjects.Count;
            return bAdded;
        }

        /// <summary>
        /// Sets the status to Unverified, which notifies only if the status changes, and then
        /// raises OnClearConnectionState with null arguments every time.
        /// </summary>
        void ClearConnectionState()
        {
            this.ConnectionStatus = Enums.ConnectionStatus.Unverified;
            if (this.OnClearConnectionState != null) this.OnClearConnectionState(this, null);
        }
        #endregion

        #region Public INotifyPropertyChanged Event Handler
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDataSource Members.

        /// <summary>
        /// Builds the script path from the local procedure output path, the separator and the data
        /// source name; for example, folder out and name Sales give out\Sales.sql on Windows.
        /// </summary>
        public string ScriptOutputFileName
        {
            get {
                return this.DAOPreferences.SPOutputFilePathLocal + Path.DirectorySeparatorChar + this.DataSourceName + ".sql";
            }
        }

        public string ServerName
        {
            get { return this._serverName; }
            set
            {
                // Because the if covers only the assignment, ClearConnectionState runs on every
                // set, even when the value is the same; the field changes only when it differs. No
                // PropertyChanged is raised for ServerName itself.
                if (this._serverName != value) this._serverName = value; ClearConnectionState();
            }
        }

        public string Catalogue
        {
            get { return this._catalogue; }
            set
            {
                // Same pattern as ServerName: the connection status is reset on every assignment.
                if (this._catalogue != value) this._catalogue = value; ClearConnectionState();
            }
        }

        public string SchemaName
        {
            get { return this._schemaName; }
            set
            {
                // Same pattern as ServerName; the value also filters the schema objects
                // RefreshDataSource loads.
                if (this._schemaName != value) this._schemaName = value; ClearConnectionState();
            }
        }

        /// <summary>
        /// The value is assigned without comparison and the status reset each time. Username and
        /// password notifications are raised as well, so bindings that depend on the authentication
        /// mode refresh together.
        /// </summary>
        public bool UseWindowsAuthentication
        {
            get { return this._useWindowsAuthentication; }
            set
            {
                this._useWindowsAuthentication = value;
                ClearConnectionState();

                if (this.PropertyChanged!=null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UseWindowsAuthentication"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SqlServerUsername"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SqlServerPassword"));
                }
            }
        }

        public string SqlServerUsername
        {
            get { return this._sqlServerUsername; }
            set
            {
                // Same pattern as ServerName; the value is used only without Windows
                // authentication.
                if (this._sqlServerUsername != value) this._sqlServerUsername = value; ClearConnectionState();
            }
        }

        public string SqlServerPassword
        {
            get { return this._sqlServerPassword; }
            set
            {
                // Same pattern as ServerName; the value goes into the connection string and into
                // SaveSettings as element text.
                if (this._sqlServerPassword != value) this._sqlServerPassword = value; ClearConnectionState();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Assembles the connection string from the current properties each time. For example,
        /// server srv and catalogue db with Windows authentication give Data Source=srv;Initial
        /// Catalog=db; Connect Timeout=120;Integrated Security=SSPI;Persist Security
        /// Info=False;Packet Size=4096. Without it, ;UID=user;PWD=pass is appended instead.
        /// </summary>
        private string CreateConnectionString(bool bShortTimeout = false)
        {
            // Only ValidateConnection can ask for the 30 second timeout; every other caller gets
            // 120 seconds.
            string connectionTimeout = bShortTimeout ? "Connect Timeout=30" : "Connect Timeout=120";
            string windowsAuthentication = ";Integrated Security=SSPI;Persist Security Info=False;Packet Size=4096";
            
            string connectionString = String.Format("Data Source={0};Initial Catalog={1}; {2}", this.ServerName, this.Catalogue, connectionTimeout);
            if (this.UseWindowsAuthentication)
            {
                connectionString += windowsAuthentication;
            }
            else
            {
                connectionString += String.Format(";UID={0};PWD={1}", this.SqlServerUsername, this.SqlServerPassword);
            }
            return connectionString;
        }

        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Outside a build, any schema object change, such as a selection, marks the business
        /// domain for rebuild. During a build the flag is left alone, because the build itself
        /// changes schema objects. Either way the change is forwarded.
        /// </summary>
        void SchemaObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.DomainBuildingInProgress) this._businessDomainRebuildReqd = true;
            if (this.OnSchemaObjectCollectionChanged != null) OnSchemaObjectCollectionChanged(this, e);
        }
        /// <summary>
        /// Forwards business and data object changes from objects the build created with named
        /// handlers.
        /// </summary>
        void BusinessObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.OnBusinessObjectCollectionChanged != null) OnBusinessObjectCollectionChanged(this, e);
        }

        void DataObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.OnDataObjectCollectionChanged != null) OnDataObjectCollectionChanged(this, e);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// These properties return the objects supplied or created in the constructor; the
        /// instances themselves never change.
        /// </summary>
        public IGeneralSettings GeneralSettings
        {
            get { return this._generalSettings2; }
        }

        public IDAOPreferences DAOPreferences
        {
            get { return this._daoPreferences; }
        }

        public BOPreferences BOPreferences
        {
            get { return this._boPreferences; }
        }

        public IFieldTypeConverter FieldTypeConverter
        {
            get { return this._fieldTypeConverter; }
        }

        public Enums.DataSourceType DataSourceType
        {
            get { return c_DataSourceType; }
        }

        public string DataSourceTypeName
        {
            get { return c_MicrosoftSqlServer; }
        }

        /// <summary>
        /// Setting the ID raises no notification; LoadSettings uses it to restore a saved identity.
        /// </summary>
        public string DataSourceID
        {
            get { return this._dataSourceID; }
            set
            {
                this._dataSourceID = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the name is unchanged.
        /// </summary>
        public string DataSourceName
        {
            get { return this._dataSourceName; }
            set
            {
                this._dataSourceName = value;

                if (PropertyChanged!=null) PropertyChanged(this, new PropertyChangedEventArgs("DataSourceName"));
            }
        }

        /// <summary>
        /// Strips spaces and dots; for example, My Db.Main gives MyDbMain. A null DataSourceName
        /// throws here.
        /// </summary>
        public string TrimmedDataSourceName
        {
            get {
                string sb = this.DataSourceName.Replace(" ","");
                sb = sb.Replace(".", "");
                return sb;
            }
        }

        /// <summary>
        /// Joins server and catalogue with the directory separator, for example srv\db on Windows.
        /// </summary>
        public string DataSourceDescription
        {
            get { return this._serverName + System.IO.Path.DirectorySeparatorChar + this._catalogue; }
        }

        public string SmallImageUrl
        {
            get { return c_SqlServerDisplayIcon; }
        }

        public ObservableCollection<ISchemaObject> SchemaObjectCollection
        {
            get { return this._schemaObjectCollection; }
        }

        public ObservableCollection<IBusinessObject> BusinessObjectCollection
        {
            get { return this._businessObjectCollection; }
        }

        /// <summary>
        /// Computed on each read: every selected business object plus the parents its foreign key
        /// fields point to, one level deep, each listed once in order of discovery. A parent is
        /// listed even if it is not selected itself. Parents are found by class name, which a
        /// successful build keeps unique.
        /// </summary>
        public List<IBusinessObject> ReferencedBusinessObjectCollection
        {
            get
            {
                List<IBusinessObject> lstReferencedBusinessObjects = new List<IBusinessObject>();
                foreach (IBusinessObject selectedBO in this._businessObjectCollection)
                {
                    if (selectedBO.Selected)
                    {
                        if (!lstReferencedBusinessObjects.Contains(selectedBO))
                        {
                            lstReferencedBusinessObjects.Add(selectedBO);
                        }

                        // Find any referenced entities
                        foreach (IEntityField fld in selectedBO.DataObject.Entity.Fields)
                        {
                            if (fld.IsForeignKey && fld.ForeignKeyReference != null)
                            {
                                // Only fields that IncludeReadOnlyReference gave a reference
                                // during the last build are followed.
                                string thisIsReferencedBOsClassName = fld.ForeignKeyReference.PrimaryKeyBusinessClassName;
                                IBusinessObject referencedBO = (new List<IBusinessObject>(_businessObjectCollection)).Find(SearchPredicates.BusinessObjectByClassName(thisIsReferencedBOsClassName));
                                if (referencedBO != null)
                                {
                                    if (!lstReferencedBusinessObjects.Contains(referencedBO))
                                    {
                                        lstReferencedBusinessObjects.Add(referencedBO);
                                    }
                                }
                            }
                        }
                    }
                }
                return lstReferencedBusinessObjects;
            }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Validates the connection first and returns false with its message on failure. Otherwise
        /// it resets the foreign key table and warnings, empties the business and schema
        /// collections, and loads fresh schema objects. Any exception during the reload is returned
        /// as errMsg with false, leaving the collections in whatever state they had reached.
        /// </summary>
        public bool RefreshDataSource(out string errMsg)
        {
            errMsg = "";

            // validate connection
            if (!this.ValidateConnection(ref errMsg)) return false;

            try
            {
                // The foreign key table is recreated so the next build starts with only the rows
                // it loads itself.
                InitialiseForeignkeyFields();
                _businessObjectCollection.Clear();
                _domainBuildingWarnings.Clear();
                _domainBuildingErrors.Clear();


                // Null arguments mark a wholesale reset rather than one object's change.
                if (this.OnBusinessObjectCollectionChanged != null) OnBusinessObjectCollectionChanged(this, null);

                _schemaObjectCollection.Clear();

                // Each loaded schema object is wired to SchemaObject_PropertyChanged, so
                // selections made later can mark the domain for rebuild.
                List<SchemaObject> slist = MSQL1SchemaProvider.RetrieveSchemaObjects(this.ConnectionString, this.SchemaName, this.Catalogue);

                foreach (SchemaObject item in slist)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(SchemaObject_PropertyChanged);
                    SchemaObjectCollection.Add(item);
                }

                if (this.OnSchemaObjectCollectionChanged != null) OnSchemaObjectCollectionChanged(this, null);
            }
            catch (System.Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Raises three PropertyChanged names and OnConnectionStatusChanged only on an actual
        /// change, so resetting an already Unverified status is silent.
        /// </summary>
        public Enums.ConnectionStatus ConnectionStatus
        {
            get { return this._connectionStatus; }
            set
            {
                if (this._connectionStatus != value)
                {
                    this._connectionStatus = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusDescription"));
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusInt"));
                    }

                    if (this.OnConnectionStatusChanged != null)
                        this.OnConnectionStatusChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
                }
            }
        }

        /// <summary>
        /// Successful and Unsuccessful get their own text; every other status value reads as
        /// Unverified.
        /// </summary>
        public string ConnectionStatusDescription
        {
            get
            {
                if (this._connectionStatus == Enums.ConnectionStatus.Successful)
                    return "Connection Status: Successful";
                else if (this._connectionStatus == Enums.ConnectionStatus.Unsuccessful)
                    return "Connection Status: Unsuccessful";
                else
                    return "Connection Status: Unverified";
            }
        }

        /// <summary>
        /// Rebuilt on each read from the current properties, always with the 120 second timeout.
        /// </summary>
        public string ConnectionString
        {
            get { return this.CreateConnectionString(); }
        }

        /// <summary>
        /// The numeric value of the status enum, notified together with ConnectionStatus.
        /// </summary>
        public int ConnectionStatusInt
        {
            get { return (int)this._connectionStatus; }
        }

        /// <summary>
        /// Tests the connection with the requested timeout. On success it queries the server
        /// version over the 120 second connection string, stores the version and its macro on the
        /// field type converter, sets the status to Successful and raises OnConnectionVerified. On
        /// failure the provider fills errMsg and the status becomes Unsuccessful.
        /// </summary>
        public bool ValidateConnection(ref string errMsg, bool shortTimeout = false)
        {

            string connectionString = this.CreateConnectionString(shortTimeout);
            
            if (MSQL1SchemaProvider.ValidateConnection(connectionString, ref errMsg))
            {
                // set fieldtype converter to retrieve sql version and set to field type converter
                _fieldTypeConverter.ServerVersion = MSQL1SchemaProvider.GetSqlServerVersion(this.ConnectionString);
                _fieldTypeConverter.ServerVersionMacro = MSQL1SchemaProvider.GetSqlServerVersionMacro(_fieldTypeConverter.ServerVersion);
                
                // set to successful default
                this.ConnectionStatus = Enums.ConnectionStatus.Successful;

                // register to the connection status
                if (this.OnConnectionVerified != null) OnConnectionVerified(this, null);

                return true;
            }
            else
            {
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }

        }

        /// <summary>
        /// Returns the first failing check in order: the data source name, the project files when
        /// projects are modified automatically, then the DAO and BO output paths. errMsg is emptied
        /// first, so it stays empty on success.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string errMsg)
        {
            errMsg = "";
            // IsValidClassName is an extension method; a name that fails it blocks generation,
            // because the name feeds generated names such as the script file name.
            if (!this.DataSourceName.IsValidClassName())
            {
                errMsg = "Invalid data source name: " + this.DataSourceName + " - Possible invalid characters in name";
                return false;
            }

            // Project files are checked only when projects are modified automatically, and a
            // layer's project only when that layer is enabled.
            if (this._generalSettings2.AutomaticallyModifyProjectFiles)
            {
                if (this.BOPreferences.Enabled && (String.IsNullOrEmpty(this.BOPreferences.ProjectFileName)))
                {
                    errMsg = "Please select business layer project file name";
                    return false;
                }

                FileInfo pf = new FileInfo(this.BOPreferences.ProjectFileNameLocal);
                if (this.BOPreferences.Enabled && !pf.Exists)
                {
                    errMsg = "Invalid business layer project filename. Have you created the business layer project? " +
                        "Create the project on disk or deselect 'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";
                    return false;
                }

                if (this.DAOPreferences.Enabled && (String.IsNullOrEmpty(this.DAOPreferences.ProjectFileName)))
                {
                    errMsg = "Please select data layer project file name";
                    return false;
                }

                pf = new FileInfo(this.DAOPreferences.ProjectFileNameLocal);
                if (this.DAOPreferences.Enabled && !pf.Exists)
                {
                    errMsg = "Invalid data layer project filename. Have you created the data layer project? " +
                        "Create the project on disk or deselect 'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";
                    return false;
                }
            }

            if (!DAOPreferences.ValidateOutputFilePaths(ref errMsg))
            {
                return false;
            }

            if (!BOPreferences.ValidateOutputFilePaths(ref errMsg))
            {
                return false;
            }

            return true;
        }

        public ObservableCollection<string> DomainWarnings
        {
            get { return this._domainBuildingWarnings; }
        }

        public ObservableCollection<string> DomainErrors
        {
            get { return this._domainBuildingErrors; }
        }

        /// <summary>
        /// Read after the build raises its HasWarningsOrErrors notification; true if either list
        /// holds any message.
        /// </summary>
        public bool HasWarningsOrErrors
        {
            get
            {
                return ((_domainBuildingErrors.Count > 0) || (_domainBuildingWarnings.Count > 0));
            }
        }

        /// <summary>
        /// Writes one msql1datasource element holding connection values and both preference sets as
        /// element text, with booleans written through ToString as True or False. An empty name is
        /// saved as the ID. Element names must match those LoadSettings reads.
        /// </summary>
        public void SaveSettings(System.Xml.XmlTextWriter appConfig)
        {
            appConfig.WriteStartElement("msql1datasource");
            appConfig.WriteElementString("datasourceid", this.DataSourceID);
            appConfig.WriteElementString("datasourcename", String.IsNullOrEmpty(this.DataSourceName) ? this.DataSourceID : this.DataSourceName);
            appConfig.WriteElementString("servername", this.ServerName);
            appConfig.WriteElementString("catalogue", this.Catalogue);
            appConfig.WriteElementString("schemaname", this.SchemaName);
            appConfig.WriteElementString("usewindowsauthentication", this.UseWindowsAuthentication.ToString());
            appConfig.WriteElementString("sqlserverusername", this.SqlServerUsername);
            appConfig.WriteElementString("sqlserverpassword", this.SqlServerPassword);

            appConfig.WriteElementString("dao_enabled", this.DAOPreferences.Enabled.ToString());
            appConfig.WriteElementString("dao_interfacescope", this.DAOPreferences.InterfaceScope.ToString());
            appConfig.WriteElementString("dao_implementationscope", this.DAOPreferences.ImplementationScope.ToString());
            appConfig.WriteElementString("dao_classprefix", this.DAOPreferences.ClassPrefix);
            appConfig.WriteElementString("dao_classnamespace", this.DAOPreferences.ClassNamespace);
            appConfig.WriteElementString("dao_classoutputfolder", this.DAOPreferences.ClassOutputFolder);
            appConfig.WriteElementString("dao_interfaceoutputfolder", this.DAOPreferences.InterfaceOutputFolder);            
            appConfig.WriteElementString("dao_classoutputfilepath", this.DAOPreferences.ClassOutputFilePath);
            appConfig.WriteElementString("dao_projectfilename", this.DAOPreferences.ProjectFileName);
            appConfig.WriteElementString("dao_spinlinesql", this.DAOPreferences.SPInlineSql.ToString());
            appConfig.WriteElementString("dao_spautoscriptdatabase", this.DAOPreferences.SPAutoScriptDatabase.ToString());
            appConfig.WriteElementString("dao_sptblprefixestoignore", this.DAOPreferences.TblPrefixesToIgnore);
            appConfig.WriteElementString("dao_spprefix", this.DAOPreferences.SPPrefix);
            appConfig.WriteElementString("dao_spreturnerrorcode", this.DAOPreferences.SPReturnErrorCode.ToString());
            appConfig.WriteElementString("dao_spprefixparameters", this.DAOPreferences.SPPrefixParameters.ToString());
            appConfig.WriteElementString("dao_spincludedropifexists", this.DAOPreferences.SPIncludeDropIfExists.ToString());
            appConfig.WriteElementString("dao_spincludenocount", this.DAOPreferences.SPIncludeNoCount.ToString());
            appConfig.WriteElementString("dao_spoutputfilepath", this.DAOPreferences.SPOutputFilePath);

            appConfig.WriteElementString("bo_enabled", this.BOPreferences.Enabled.ToString());
            appConfig.WriteElementString("bo_interfacescope", this.BOPreferences.InterfaceScope.ToString());
            appConfig.WriteElementString("bo_implementationscope", this.BOPreferences.ImplementationScope.ToString());
            appConfig.WriteElementString("bo_includewcfattributes", this.BOPreferences.IncludeWcfAttributes.ToString());
            appConfig.WriteElementString("bo_classprefix", this.BOPreferences.ClassPrefix);
            appConfig.WriteElementString("bo_classnamespace", this.BOPreferences.ClassNamespace);
            appConfig.WriteElementString("bo_classoutputfolder", this.BOPreferences.ClassOutputFolder);
            appConfig.WriteElementString("bo_interfaceoutputfolder", this.BOPreferences.InterfaceOutputFolder);
            appConfig.WriteElementString("bo_classoutputfilepath", this.BOPreferences.ClassOutputFilePath);
            appConfig.WriteElementString("bo_projectfilename", this.BOPreferences.ProjectFileName);

            appConfig.WriteEndElement();
        }


        /// <summary>
        /// Reads the elements SaveSettings writes, through the property setters, so connection
        /// values reset the status to Unverified. Elements added later, such as schemaname,
        /// dao_enabled, scopes and output folders, have defaults when absent; a missing element
        /// without a default makes InnerText throw. Boolean.Parse accepts the True and False text
        /// that SaveSettings writes.
        /// </summary>
        public void LoadSettings(System.Xml.XmlNode node)
        {
            this.DataSourceID = node.SelectSingleNode("datasourceid").InnerText;
            this.DataSourceName = node.SelectSingleNode("datasourcename").InnerText;
            this.ServerName = node.SelectSingleNode("servername").InnerText;
            this.Catalogue = node.SelectSingleNode("catalogue").InnerText;
            this.SchemaName = "";
            if (node.SelectSingleNode("schemaname") != null)
            {
                this.SchemaName = node.SelectSingleNode("schemaname").InnerText;
            }
            this.UseWindowsAuthentication = Boolean.Parse(node.SelectSingleNode("usewindowsauthentication").InnerText);
            this.SqlServerUsername = node.SelectSingleNode("sqlserverusername").InnerText;
            this.SqlServerPassword = node.SelectSingleNode("sqlserverpassword").InnerText;

            this.DAOPreferences.Enabled = node.SelectSingleNode("dao_enabled")==null? true : Boolean.Parse(node.SelectSingleNode("dao_enabled").InnerText);
            this.DAOPreferences.InterfaceScope = node.SelectSingleNode("dao_interfacescope") == null ? true : Boolean.Parse(node.SelectSingleNode("dao_interfacescope").InnerText);
            this.DAOPreferences.ImplementationScope = node.SelectSingleNode("dao_implementationscope") == null ? true : Boolean.Parse(node.SelectSingleNode("dao_implementationscope").InnerText); 
            this.DAOPreferences.ClassPrefix = node.SelectSingleNode("dao_classprefix").InnerText;
            this.DAOPreferences.ClassNamespace = node.SelectSingleNode("dao_classnamespace").InnerText;
            this.DAOPreferences.ClassOutputFolder = node.SelectSingleNode("dao_classoutputfolder") == null ? "\\Implementation" : node.SelectSingleNode("dao_classoutputfolder").InnerText;
            this.DAOPreferences.InterfaceOutputFolder = node.SelectSingleNode("dao_interfaceoutputfolder") == null ? "\\Interfaces" : node.SelectSingleNode("dao_interfaceoutputfolder").InnerText;
            this.DAOPreferences.ClassOutputFilePath = node.SelectSingleNode("dao_classoutputfilepath").InnerText;
            this.DAOPreferences.ProjectFileName = node.SelectSingleNode("dao_projectfilename").InnerText;
            this.DAOPreferences.TblPrefixesToIgnore = node.SelectSingleNode("dao_sptblprefixestoignore").InnerText;
            if (node.SelectSingleNode("dao_spinlinesql") != null)
            {
                this.DAOPreferences.SPInlineSql = Boolean.Parse(node.SelectSingleNode("dao_spinlinesql").InnerText);
            }
            this.DAOPreferences.SPAutoScriptDatabase = Boolean.Parse(node.SelectSingleNode("dao_spautoscriptdatabase").InnerText);
            this.DAOPreferences.SPPrefix = node.SelectSingleNode("dao_spprefix").InnerText;
            // Setting SPReturnErrorCode goes through the DAO handler, which reloads the schema
            // only if schema objects are already loaded.
            this.DAOPreferences.SPReturnErrorCode = Boolean.Parse(node.SelectSingleNode("dao_spreturnerrorcode").InnerText);
            this.DAOPreferences.SPPrefixParameters = Boolean.Parse(node.SelectSingleNode("dao_spprefixparameters").InnerText);
            this.DAOPreferences.SPIncludeDropIfExists = Boolean.Parse(node.SelectSingleNode("dao_spincludedropifexists").InnerText);
            this.DAOPreferences.SPIncludeNoCount = Boolean.Parse(node.SelectSingleNode("dao_spincludenocount").InnerText);
            this.DAOPreferences.SPOutputFilePath = node.SelectSingleNode("dao_spoutputfilepath").InnerText;

            this.BOPreferences.Enabled = node.SelectSingleNode("bo_enabled") == null ? true : Boolean.Parse(node.SelectSingleNode("bo_enabled").InnerText);
            this.BOPreferences.InterfaceScope = node.SelectSingleNode("bo_interfacescope") == null ? true : Boolean.Parse(node.SelectSingleNode("bo_interfacescope").InnerText);
            this.BOPreferences.ImplementationScope = node.SelectSingleNode("bo_implementationscope") == null ? true : Boolean.Parse(node.SelectSingleNode("bo_implementationscope").InnerText);
            this.BOPreferences.IncludeWcfAttributes = Boolean.Parse(node.SelectSingleNode("bo_includewcfattributes").InnerText);
            this.BOPreferences.ClassPrefix = node.SelectSingleNode("bo_classprefix").InnerText;
            this.BOPreferences.ClassNamespace = node.SelectSingleNode("bo_classnamespace").InnerText;
            this.BOPreferences.ClassOutputFolder = node.SelectSingleNode("bo_classoutputfolder") == null ? "\\Implementation" : node.SelectSingleNode("bo_classoutputfolder").InnerText;
            this.BOPreferences.InterfaceOutputFolder = node.SelectSingleNode("bo_interfaceoutputfolder") == null ? "\\Interfaces" : node.SelectSingleNode("bo_interfaceoutputfolder").InnerText;
            this.BOPreferences.ClassOutputFilePath = node.SelectSingleNode("bo_classoutputfilepath").InnerText;
            this.BOPreferences.ProjectFileName = node.SelectSingleNode("bo_projectfilename").InnerText;
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Guards GenerateBusinessObjectsAsync against overlapping builds and notifies only on an
        /// actual change.
        /// </summary>
        public bool DomainBuildingInProgress
        {
            get { return this._domainBuildingInProgress; }
            set
            {
                if (value != this._domainBuildingInProgress)
                {
                    this._domainBuildingInProgress = value;
                    if (this.PropertyChanged!=null) this.PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingInProgress"));
                }
            }
        }

        /// <summary>
        /// Set from ProgressChanged on the starting thread and reset to 0 when a build completes.
        /// </summary>
        public int DomainBuildingProgress
        {
            get { return this._domainBuildingProgress; }
            set
            {
                if (value != this._domainBuildingProgress)
                {
                    this._domainBuildingProgress = value;
                    if (this.PropertyChanged!=null) this.PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingProgress"));

                }
            }
        }


        /// <summary>
        /// Notifies through PropertyChanged and OnCodeGenerationStatusChanged, with null arguments,
        /// only on an actual change.
        /// </summary>
        public bool CodeGenerationInProgress
        {
            get { return this._codeGenerationInProgress; }
            set
            {
                if (value != this._codeGenerationInProgress)
                {
                    this._codeGenerationInProgress = value;
                    if (this.PropertyChanged!=null) this.PropertyChanged(this, new PropertyChangedEventArgs("CodeGenerationInProgress"));
                    if (this.OnCodeGenerationStatusChanged != null) this.OnCodeGenerationStatusChanged(this, null);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs doShoot on a background worker and returns at once. The four inputs travel in one
        /// object array, since DoWork receives a single argument. The things-to-do list is passed
        /// as a reference to the same instance, so the caller sees entries the worker adds after
        /// this method returns, but not any later reassignment of the variable.
        /// </summary>
        public void ShootAsync(ReportResultLineDelegate reportResultLineDelegate, ICodeWriter codeWriter, bool isTrial, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            this.CodeGenerationInProgress = true;
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            bw.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                //
                // this portion runs on a background thread
                // do not access UI controls or dependency properties, as we are not on the dispatcher thread
                //
                object[] pArgs = (object[])e.Argument;
                ReportResultLineDelegate exitproceduredel = (ReportResultLineDelegate)pArgs[0];
                ICodeWriter codeWriter2 = (ICodeWriter)pArgs[1];
                bool isTrial2 = (bool)pArgs[2];
                List<ThingsToDoMessage> arrThingsToDo2 = (List<ThingsToDoMessage>)pArgs[3];

                exitproceduredel("Code generation for data source: " + this.DataSourceName + "...\r\n");
                doShoot(exitproceduredel, codeWriter2, isTrial2, ref arrThingsToDo2);
                // The argument array becomes the result, so the completion handler can reach the
                // report delegate.
                e.Result = e.Argument;
            };

            object[] workerArguments = new object[4];
            workerArguments[0] = reportResultLineDelegate;
            workerArguments[1] = codeWriter;
            workerArguments[2] = isTrial;
            workerArguments[3] = arrThingsToDo;


            bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                //
                // this portion also runs on the dispatcher thread
                //
                try
                {
                    // If DoWork threw, reading e.Result throws and the empty catch drops the
                    // completion message; either way CodeGenerationInProgress is reset.
                    object[] pArgs = (object[])e.Result;
                    ReportResultLineDelegate exitproceduredel = (ReportResultLineDelegate)pArgs[0];
                    exitproceduredel("Code generation for data source: " + this.DataSourceName + "...complete.\r\n");
                }
                catch
                {
                }

                this.CodeGenerationInProgress = false;
            };
            bw.RunWorkerAsync(workerArguments);
        }

        /// <summary>
        /// Writes the data layer, then the business layer, each only when enabled, updating project
        /// files when automatic modification is on. Any exception stops the remaining steps and is
        /// reported as three text lines through the delegate.
        /// </summary>
        void doShoot(ReportResultLineDelegate exitproceduredel, ICodeWriter codeWriter2, bool isTrial2, ref List<ThingsToDoMessage> arrThingsToDo2)
        {
            try
            {
                // Turning on WCF attributes here changes the stored BO preference, so SaveSettings
                // writes it afterwards.
                if (this._generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf))
                    this.BOPreferences.IncludeWcfAttributes = true;

                string dotNetVersion = "";
                // An MVC linked project's framework version takes priority over a class library's;
                // with neither, the project file writer receives an empty version.
                if (this._generalSettings2.HasLinkedProjectOfType(LinkedProjectType.Mvc))
                {
                    dotNetVersion = ((LinkedProjectSettingsBase)this._generalSettings2.LinkedProject(LinkedProjectType.Mvc)).DotNetVersion;
                }
                else if (this._generalSettings2.HasLinkedProjectOfType(LinkedProjectType.ClassLib))
                {
                    dotNetVersion = ((LinkedProjectSettingsBase)this._generalSettings2.LinkedProject(LinkedProjectType.ClassLib)).DotNetVersion;
                }

                var writerBusinessObject = codeWriter2.GetBusinessObjectWriter();
                var writerDataObject = codeWriter2.GetDataObjectWriter();
                var writerDataLayerConfig = codeWriter2.GetDataLayerConfigWriter();
                var writerProjectFile = codeWriter2.GetProjectFileWriter();
                writerProjectFile.Version = dotNetVersion;

                List<string> appendToProjectAsCompileBuildItem = new List<string>();
                List<string> appendToProjectAsContentBuildItem = new List<string>();

                if (this.DAOPreferences.Enabled)
                {
                    // write data objects
                    writerDataObject.WriteDataLayerClasses(this, exitproceduredel, ref appendToProjectAsCompileBuildItem, ref arrThingsToDo2, false);
                    if (_generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        // The list is emptied after each include, so files from the data layer are
                        // not added to the business layer's project.
                        writerProjectFile.IncludeCompileFiles(this.DAOPreferences.ProjectFileNameLocal, appendToProjectAsCompileBuildItem.ToArray());
                        appendToProjectAsCompileBuildItem.Clear();
                        // clear setting update messages signifying they have been handled
                        foreach (ThingsToDoMessage item in arrThingsToDo2)
                        {
                            if (item.IsProjectFileUpdate) item.Handled = true;
                        }
                    }

                    // auto script database
                    if (this.DAOPreferences.SPAutoScriptDatabase && this.DAOPreferences.ImplementationScope)
                    {
                        exitproceduredel("Auto scripting sql server database..\r\n");
                        string result = MSQL1SchemaProvider.RunDatabaseScript(this.CreateConnectionString(false), this.ScriptOutputFileName);
                        exitproceduredel(result);
                        exitproceduredel("Finished auto scripting sql server database\r\n");

                        foreach (ThingsToDoMessage item in arrThingsToDo2)
                        {
                            if (item.IsDatabaseUpdate) item.Handled = true;
                        }
                    }
                }

                if (this.BOPreferences.Enabled)
                {
                    writerBusinessObject.WriteBusinessObjects(this, exitproceduredel, ref appendToProjectAsCompileBuildItem, ref arrThingsToDo2, false);
                    if (_generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        writerProjectFile.IncludeCompileFiles(this.BOPreferences.ProjectFileNameLocal, appendToProjectAsCompileBuildItem.ToArray());
                        appendToProjectAsCompileBuildItem.Clear();

                        // The serialization assembly is referenced only when WCF attributes are
                        // on, whether the user chose them or a WCF linked project forced them.
                        if (this.BOPreferences.IncludeWcfAttributes) writerProjectFile.IncludeReferenceAssemblies(this.BOPreferences.ProjectFileNameLocal, "System.Runtime.Serialization");

                        
                        // If the business and data projects are separate, add a reference between them.
                            if (this.BOPreferences.ProjectFileNameLocal.ToLower() != this.DAOPreferences.ProjectFileNameLocal.ToLower())
                            {
                                // The project paths are compared case-insensitively; when they
                                // differ, the business project gets a reference to the data
                                // project.
                                writerProjectFile.IncludeReferenceProjects(this.BOPreferences.ProjectFileNameLocal, this.DAOPreferences.ProjectFileNameLocal);
                            }

                        // clear setting update messages signifying they have been handled
                        foreach (ThingsToDoMessage item in arrThingsToDo2)
                        {
                            if (item.IsProjectFileUpdate) item.Handled = true;
                        }
                    }
                    else
                    {
                        // Without automatic project changes, a to-do message asks the user to add
                        // the serialization reference by hand.
                        if (this.BOPreferences.IncludeWcfAttributes) arrThingsToDo2.Add(new ThingsToDoMessage(false,true,false,String.Format("Add the assembly System.Runtime.Serialization as a project reference in the project where the '{0}' business layer classes are defined", this.DataSourceName)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are reported as text rather than rethrown, so the worker itself finishes
                // normally.
                exitproceduredel("..Error occurred.\r\n");
                exitproceduredel(ex.Message + "\r\n");
                exitproceduredel("..terminating code generation for data source " + DataSourceName + "\r\n");
            }
        }
        #endregion

        #region IDataOperationNamer Members

        /// <summary>
        /// Names a procedure as prefix, entity name and an operation suffix, after trimming the
        /// entity name and removing its spaces. For example, prefix ctpr_, entity " Order Line "
        /// and SelectAllByForeignKeyCount with constraint field CustomerId give
        /// ctpr_OrderLine_SelectAllByCustomerIdCount.
        /// </summary>
        public string GetProcedureName(string schemaName, string entityName, Enums.OperationTypeCode eOpCode, string procedurePrefix, string constraintField)
        {
            
            entityName = entityName.Trim();
            entityName = entityName.Replace(" ", "");
            
            switch (eOpCode)
            {
                case Enums.OperationTypeCode.SelectOneByPrimaryKey:
                    return procedurePrefix + entityName + "_SelectOne";
                case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
                    return procedurePrefix + entityName + "_UpdateOne";
                case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
                    return procedurePrefix + entityName + "_DeleteOne";
                case Enums.OperationTypeCode.InsertOne:
                    return procedurePrefix + entityName + "_InsertOne";
                case Enums.OperationTypeCode.SelectAll:
                    return procedurePrefix + entityName + "_SelectAll";
                case Enums.OperationTypeCode.SelectAllByForeignKey:
                    return procedurePrefix + entityName + "_SelectAllBy" + constraintField;
                case Enums.OperationTypeCode.DeleteAllByForeignKey:
                    return procedurePrefix + entityName + "_DeleteAllBy" + constraintField;
                case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
                    return procedurePrefix + entityName + "_SelectOneBy" + constraintField;
                case Enums.OperationTypeCode.DeleteOneByUniqueConstraint:
                    return procedurePrefix + entityName + "_DeleteOneBy" + constraintField;
                case Enums.OperationTypeCode.SelectAllCount:
                    return procedurePrefix + entityName + "_SelectAllCount";
                case Enums.OperationTypeCode.SelectAllByForeignKeyCount:
                    return procedurePrefix + entityName + "_SelectAllBy" + constraintField + "Count";
                case Enums.OperationTypeCode.SelectAllBySearchFields:
                    return procedurePrefix + entityName + "_SelectAllBySearchFields";
                case Enums.OperationTypeCode.SelectAllBySearchFieldsCount:
                    return procedurePrefix + entityName + "_SelectAllBySearchFieldsCount";
                case Enums.OperationTypeCode.SelectAllByCriteria:
                    return procedurePrefix + entityName + "_SelectAllByCriteria";
                case Enums.OperationTypeCode.SelectAllByCriteriaCount:
                    return procedurePrefix + entityName + "_SelectAllByCriteriaCount";
                case Enums.OperationTypeCode.SelectAllByCriteriaProjection:
                    return procedurePrefix + entityName + "_SelectAllByCriteriaProjection";
                // Any operation code not listed gets null, and callers have to handle that.
                default:
                    return null;
            }
        }

        bool _registered = false;
        bool _professionalFeaturesEnabled;

        /// <summary>
        /// Both are plain stored flags with no notification; nothing in this class reads them.
        /// </summary>
        public bool Registered
        {
            get { return _registered; }
            set { _registered=value; }
        }

        public bool ProfessionalFeaturesEnabled
        {
            get { return _professionalFeaturesEnabled; }
            set { _professionalFeaturesEnabled = value; }
        }

        #endregion
    }
}
