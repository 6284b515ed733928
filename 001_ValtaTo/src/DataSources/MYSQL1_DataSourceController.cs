/*
 * Manages one MySQL data source. It holds the connection settings, checks the connection, loads
 * the schema's entities as schema objects, and builds business objects from the selected ones on a
 * background worker. A build reads the schema's foreign keys into _dtForeignKeyFields and creates
 * objects for newly selected entities. It then keeps pulling in entities that the selection
 * reaches through foreign keys, and finally attaches ForeignKeyReference data to foreign key
 * fields. The worker's lists replace the live collections on completion, and
 * _businessDomainRebuildReqd lets a later request skip the build when no schema selection changed.
 * Code generation runs on a second worker that hands this controller to the data layer and
 * business layer writers, and settings round-trip through an XML element.
 */
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.DataSources.SchemaProviders;
using ValtaTo.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace ValtaTo.DataSources
{
    /// <summary>
    /// Change notifications go out two ways: PropertyChanged names a changed property, and the
    /// On... events report collection, connection and code generation changes.
    /// </summary>
    public sealed class MYSQL1_DataSourceController : INotifyPropertyChanged, IDataSource, IDataOperationNamer
    {
        #region Fields

        /// <summary>
        /// Starts as a fresh GUID string from the constructor and is replaced by LoadSettings when
        /// stored settings are read.
        /// </summary>
        private String _id;
        private string _datasourceName;
        /// <summary>
        /// These defaults hold until a setter or LoadSettings changes them. Together with the
        /// credentials they feed GetConnectionString, which runs on every read of ConnectionString,
        /// so a change takes effect at the next connection.
        /// </summary>
        private string _host = "localhost";
        private string _schema = "";
        private string _port = "3306";

        private int _domainBuildingProgress;
        private bool _domainBuildingInProgress;
        private bool _codeGenerationInProgress;
        /// <summary>
        /// Shared settings object. The constructor subscribes to two of its events, so a change to
        /// concurrency management or to GenerateQueryApi reaches this data source.
        /// </summary>
        private IGeneralSettings _generalSettings2;
        private Enums.ConnectionStatus _connectionStatus;
        private string _mysqlUsername;
        private string _mysqlPassword;
        private IDAOPreferences _daoPreferences;
        private BOPreferences _boPreferences;

        protected DataTable _dtSchema;
        /// <summary>
        /// Passed by reference to every GetSchemaFields call and replaced by
        /// DefineSchemaArrayLists, so it is renewed whenever the schema is reloaded.
        /// </summary>
        protected Hashtable _hashSchemaFields;
        protected Hashtable _hashForeignKeyCount;
        /// <summary>
        /// Holds one row per foreign key column of the schema. CreateForeignKeyFieldsList fills it,
        /// and both missing-reference searches read it. CreateForeignKeyReferences works on a copy
        /// of it.
        /// </summary>
        protected DataTable _dtForeignKeyFields;

        /// <summary>
        /// A new worker is created for each build, and DoWork reports progress through this field.
        /// Only one build may use it at a time, which the DomainBuildingInProgress check in
        /// GenerateBusinessObjectsAsync keeps.
        /// </summary>
        private BackgroundWorker _bwGenerateBusinessObjects;
        private BackgroundWorker _bwShootCode;
        private IFieldTypeConverter _fieldTypeConverter;

        /// <summary>
        /// Live collections handed out by the public properties. The build worker works on its own
        /// lists that start with the same object instances, and RunWorkerCompleted puts the results
        /// back into these.
        /// </summary>
        protected ObservableCollection<IBusinessObject> _businessObjectCollection = new ObservableCollection<IBusinessObject>();
        protected ObservableCollection<IDataObject> _dataObjectCollection = new ObservableCollection<IDataObject>();
        protected ObservableCollection<ISchemaObject> _schemaObjectCollection = new ObservableCollection<ISchemaObject>();
        /// <summary>
        /// Warnings and errors accumulate across builds without duplicates. Only RefreshDataSource
        /// and a DAO preference change empty them.
        /// </summary>
        protected ObservableCollection<string> _domainBuildingWarnings = new ObservableCollection<string>();
        protected ObservableCollection<string> _domainBuildingErrors = new ObservableCollection<string>();
        /// <summary>
        /// Starts true so the first GenerateBusinessObjectsAsync call always builds.
        /// RunWorkerCompleted clears it only after a successful build.
        /// </summary>
        protected bool _businessDomainRebuildReqd = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The preference objects are built from rootFolder before any handler is attached.
        /// DefineSchemaArrayLists runs last, so the foreign key table and its columns exist before
        /// any build can run.
        /// </summary>
        public MYSQL1_DataSourceController(string rootFolder, IGeneralSettings generalSettings, IFieldTypeConverter fieldTypeConverter)
        {
            _daoPreferences = new DAOPreferences(rootFolder);
            _boPreferences = new BOPreferences(rootFolder);
            _generalSettings2 = generalSettings;
            _fieldTypeConverter = fieldTypeConverter;

            this._id = Guid.NewGuid().ToString();
            // Because of this subscription, every later DAO preference change discards the built
            // business objects through _daoPreferences_PropertyChanged.
            _daoPreferences.PropertyChanged += this._daoPreferences_PropertyChanged;
            _daoPreferences.IsScriptableEnvironment = generalSettings.ScriptableEnvironment;
            _generalSettings2.OnConcurrencyManagementChanged += this._generalSettings2_OnConcurrencyManagementChanged;
            _generalSettings2.PropertyChanged += this._generalSettings2_PropertyChanged;
            DefineSchemaArrayLists();
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler OnConnectionStatusChanged;
        public event PropertyChangedEventHandler OnSchemaObjectCollectionChanged;
        public event PropertyChangedEventHandler OnBusinessObjectCollectionChanged;
        public event PropertyChangedEventHandler OnDataObjectCollectionChanged;
        public event PropertyChangedEventHandler OnCodeGenerationStatusChanged;
        /// <summary>
        /// Raised after every build request, including the short path when nothing needs
        /// rebuilding. BuildSuccessful in its argument tells the outcome, and the argument is null
        /// when the worker's result could not be read.
        /// </summary>
        public event DomainBuildingEventHandler OnBusinessObjectsRegenerationComplete;
        /// <summary>
        /// Raised only by ValidateConnection, after a successful check and after the status has
        /// been set to Successful.
        /// </summary>
        public event EventHandler OnConnectionVerified;
        /// <summary>
        /// Raised by ConnectionStateChanged each time a connection setting is assigned, even when
        /// the connection status was already Unverified.
        /// </summary>
        public event EventHandler OnClearConnectionState;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only a GenerateQueryApi change matters here. It reloads the schema through
        /// RefreshDataSource, which also drops every business object, but only when schema objects
        /// were already loaded; the error message from the reload is discarded.
        /// </summary>
        void _generalSettings2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GenerateQueryApi")
            {
                if (_schemaObjectCollection != null && _schemaObjectCollection.Count > 0)
                {
                    RefreshDataSource(out string errMsg);
                }
            }
        }

        /// <summary>
        /// When concurrency management is switched on while inline SQL is in use, both inline SQL
        /// and database auto scripting are turned off. Switching concurrency management off again
        /// restores neither setting.
        /// </summary>
        void _generalSettings2_OnConcurrencyManagementChanged(object sender, EventArgs e)
        {
            if (_generalSettings2.GenerateConcurrencyManagement)
            {
                if (_daoPreferences.SPInlineSql == true)
                {
                    _daoPreferences.SPInlineSql = false;
                    _daoPreferences.SPAutoScriptDatabase = false;
                }
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Resets the per-load schema state: new empty hashtables and an empty foreign key table
        /// with seven typed columns. CreateForeignKeyFieldsList only appends rows, so this is the
        /// one place the table starts empty.
        /// </summary>
        protected void DefineSchemaArrayLists()
        {
            _hashSchemaFields = new Hashtable();
            _hashForeignKeyCount = new Hashtable();
            _dtForeignKeyFields = new DataTable();
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("PrimaryKeyColumn", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTableSchema", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyTable", typeof(string));
            _dtForeignKeyFields.Columns.Add("ForeignKeyColumn", typeof(string));
            // Stored as bool so GetMissingPrimaryKeyReferences can cast it directly. Only rows
            // where this is false produce child collections.
            _dtForeignKeyFields.Columns.Add("UniqueInForeignKeyTable", typeof(bool));
        }

        /// <summary>
        /// Copies the provider's foreign key rows into _dtForeignKeyFields column by column. It
        /// runs at the start of each build and adds to the rows already there; only
        /// DefineSchemaArrayLists starts the table over.
        /// </summary>
        protected void CreateForeignKeyFieldsList()
        {
            DataTable dtForeignKeys = MYSQL1SchemaProvider.GetAllForeignKeyDetails(ConnectionString, SchemaName);

            DataRow drFK;
            foreach (DataRow row in dtForeignKeys.Rows)
            {
                drFK = _dtForeignKeyFields.NewRow();
                // A DBNull in any of these columns makes its string cast throw. This runs before
                // DoWork's try block, so such a failure ends the worker with an exception and
                // RunWorkerCompleted cannot read a result.
                drFK["PrimaryKeyTableSchema"] = (string)row["PrimaryKeyTableSchema"];
                drFK["PrimaryKeyTable"] = (string)row["PrimaryKeyTable"];
                drFK["PrimaryKeyColumn"] = (string)row["PrimaryKeyColumn"];
                drFK["ForeignKeyTableSchema"] = (string)row["ForeignKeyTableSchema"];
                drFK["ForeignKeyTable"] = (string)row["ForeignKeyTable"];
                drFK["ForeignKeyColumn"] = (string)row["ForeignKeyColumn"];
                // The provider's flag comes boxed as Int32 or Int64, depending on the server.
                // UniqueInForeignKeyTable is true only for the value 1.
                drFK["UniqueInForeignKeyTable"] = (Convert.ToInt64(row["UniqueInForeignKeyTable"]) == 1) ? true : false;
                _dtForeignKeyFields.Rows.Add(drFK);
            }
        }

        /// <summary>
        /// Goes through each business object and resolves whether it has a foreign key
        /// field that refers to one of the business objects that has been setup.
        /// </summary>
        protected void CreateForeignKeyReferences(IEnumerable<IBusinessObject> businessObjectCollection)
        {
            // Works on a copy so that removing matched rows below leaves _dtForeignKeyFields
            // intact for the missing-reference searches and later builds.
            DataTable dtForeignKeyFields = _dtForeignKeyFields.Copy();
            // The foreach casts each item to BusinessObject, so every element of the collection
            // must be that concrete type.
            foreach (BusinessObject businessObject in businessObjectCollection)
            {
                foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
                {
                    if (field.IsForeignKey)
                    {
                        int i;
                        DataRow dr = null;
                        // Takes the first remaining row whose table and column names match. The
                        // schema columns are not compared, so the match is by names only.
                        for (i = 0; i < dtForeignKeyFields.Rows.Count; i++)
                        {
                            DataRow candidate = dtForeignKeyFields.Rows[i];

                            if ((string)candidate["ForeignKeyTable"] == businessObject.DataObject.Entity.EntityName && (string)candidate["ForeignKeyColumn"] == field.FieldName)
                            {
                                dr = candidate;
                                break;
                            }
                        }

                        // A foreign key field with no matching row keeps whatever
                        // ForeignKeyReference it already had.
                        if (dr == null)
                            continue;

                        // A reference is built for every business object whose entity name equals
                        // the referenced table. If several match, the last one wins, because each
                        // assignment replaces the field's previous ForeignKeyReference.
                        foreach (IBusinessObject pkBusinessObject in businessObjectCollection)
                        {
                            if(pkBusinessObject.DataObject.Entity.EntityName == (string)dr["PrimaryKeyTable"])
                            {
                                ForeignKeyReference fkRef = new ForeignKeyReference();
                                fkRef.PrimaryKeyEntityName = pkBusinessObject.DataObject.Entity.EntityName;
                                fkRef.PrimaryKeyStrippedEntityName = pkBusinessObject.DataObject.StrippedEntityName;
                                fkRef.PrimaryKeyField = (string)dr["PrimaryKeyColumn"];
                                // The display field starts as the key column itself. The
                                // description joins entity and column with a backslash, so
                                // Customer and Id give Customer\Id.
                                fkRef.PrimaryKeyDisplayField = (string)dr["PrimaryKeyColumn"];
                                fkRef.PrimaryKeyParameterName = pkBusinessObject.ParameterName;
                                fkRef.PrimaryKeyDescription = fkRef.PrimaryKeyEntityName + "\\" + fkRef.PrimaryKeyField;
                                fkRef.PrimaryKeyBusinessClassName = pkBusinessObject.ClassName;

                                // Every field of the referenced entity, the key included, is
                                // offered as display text.
                                foreach (IEntityField pkField in pkBusinessObject.DataObject.Entity.Fields)
                                {
                                    fkRef.DisplayTextFields.Add(pkField.FieldName);
                                }

                                field.ForeignKeyReference = fkRef;
                            }
                        }

                        // We don't want to go through this again
                        dtForeignKeyFields.Rows.Remove(dr);
                    }
                }
            }
        }
        #endregion Methods

        #region IDataSource Members

        /// <summary>
        /// Delegates to the schema provider with this source's connection string and schema name,
        /// and returns the provider's pairs unchanged.
        /// </summary>
        public Tuple<string, string>[] RunAspIdentitySchemaUpdate(string version)
        {
            return MYSQL1SchemaProvider.RunAspIdentitySchemaUpdate(ConnectionString, SchemaName, version);
        }

        /// <summary>
        /// Starts a build unless one is already running. A second call made during a build returns
        /// without starting anything and without raising any event.
        /// </summary>
        public void GenerateBusinessObjectsAsync()
        {
            if (DomainBuildingInProgress)
                return;

            // Nothing changed since the last build, so success is reported at once and callers go
            // on with the existing business objects. The flag starts true and is cleared only
            // after a successful build. It is set again only in
            // SchemaObject_PropertyChanged.
            if(!_businessDomainRebuildReqd)
            {
                if(OnBusinessObjectsRegenerationComplete != null)
                    OnBusinessObjectsRegenerationComplete(this, new DomainBuildingCompleteEventArgs() { BuildSuccessful = true });
                return;
            }

            // Set before the worker starts. Both the re-entry check above and
            // SchemaObject_PropertyChanged then see the build as running while the worker
            // reselects schema objects.
            DomainBuildingInProgress = true;

            // A new worker is created per build, with its handlers attached before RunWorkerAsync.
            // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted return to
            // the starting thread when that thread has a synchronization context.
            _bwGenerateBusinessObjects = new BackgroundWorker();
            _bwGenerateBusinessObjects.WorkerReportsProgress = true;
            _bwGenerateBusinessObjects.WorkerSupportsCancellation = true;
            _bwGenerateBusinessObjects.DoWork += new DoWorkEventHandler(_bwGenerateBusinessObjects_DoWork);
            _bwGenerateBusinessObjects.ProgressChanged += new ProgressChangedEventHandler(_bwGenerateBusinessObjects_ProgressChanged);
            _bwGenerateBusinessObjects.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bwGenerateBusinessObjects_RunWorkerCompleted);
            _bwGenerateBusinessObjects.RunWorkerAsync();
        }

        /// <summary>
        /// This method runs on the UI thread
        /// </summary>
        void _bwGenerateBusinessObjects_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The live lists are emptied first and then refilled from the worker's lists, which
            // began as copies of them plus whatever the build added. If the result cannot be read,
            // they stay empty.
            _businessObjectCollection.Clear();
            _schemaObjectCollection.Clear();
            DomainBuildingCompleteEventArgs buildComplete = null;

            try
            {
                // Reading e.Result throws when DoWork itself ended with an exception, which
                // happens when the failure came before DoWork's try block. The catch below records
                // it.
                buildComplete = (DomainBuildingCompleteEventArgs)e.Result;

                foreach (SchemaObject schemaObj in buildComplete.WorkObjects._schemaObjectCollection)
                {
                    _schemaObjectCollection.Add(schemaObj);
                }

                foreach (BusinessObject bizObj in buildComplete.WorkObjects._businessObjectCollection)
                {
                    _businessObjectCollection.Add(bizObj);
                }

                // Warnings and errors are merged into the running lists without duplicates, rather
                // than replacing them.
                foreach (string warning in buildComplete.Warnings)
                {
                    if (!_domainBuildingWarnings.Contains(warning))
                        _domainBuildingWarnings.Add(warning);
                }

                foreach (string error in buildComplete.Errors)
                {
                    if (!_domainBuildingErrors.Contains(error))
                        _domainBuildingErrors.Add(error);
                }
            }
            catch (Exception ex)
            {
                // When the message mentions an inner exception, the inner exception's message is
                // recorded; otherwise the exception's own message is recorded.
                if(ex.Message.ToLower().Contains("innerexception"))
                {
                    _domainBuildingErrors.Add(ex.InnerException.Message);
                }else
                {
                    _domainBuildingErrors.Add(ex.Message);
                }
            }

            // These three notifications let bound views re-read the two diagnostic lists and the
            // HasWarningsOrErrors flag.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("DomainWarnings"));

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("DomainErrors"));

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("HasWarningsOrErrors"));

            // A missing result or an unsuccessful build keeps the rebuild flag set, so the next
            // request builds again instead of reporting cached success.
            _businessDomainRebuildReqd = buildComplete == null || !buildComplete.BuildSuccessful;
            // Cleared before the completion event, so a handler that starts another build is not
            // turned away by the in-progress check.
            DomainBuildingInProgress = false;
            DomainBuildingProgress = 0;

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("BusinessObjectCollection"));
            
            if(OnBusinessObjectsRegenerationComplete != null)
                OnBusinessObjectsRegenerationComplete(this, buildComplete);

        }

        /// <summary>
        /// This method runs on the UI thread
        /// </summary>
        void _bwGenerateBusinessObjects_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            DomainBuildingProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// This method runs on the worker thread hence CANNOT access any UI state
        /// </summary>
        void _bwGenerateBusinessObjects_DoWork(object sender, DoWorkEventArgs e)
        {
            // ReportProgress takes absolute percentages, so each value reported below replaces the
            // displayed one rather than adding to it.
            _bwGenerateBusinessObjects.ReportProgress(5);
            // Runs outside the try block, so a provider failure here ends the worker with an
            // exception instead of a recorded build error.
            CreateForeignKeyFieldsList();

            // These three fields are created once per build and shared by every DataObject this
            // method creates; the two search methods create their own.
            IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();
            IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
            IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

            DomainBuildingWorkObjects workObjects = new DomainBuildingWorkObjects();
            DomainBuildingCompleteEventArgs buildArgs=new DomainBuildingCompleteEventArgs();
            buildArgs.WorkObjects = workObjects;

            // The result is attached before any work, so RunWorkerCompleted receives buildArgs
            // even when the try block below catches an exception partway through.
            e.Result = buildArgs;

            // The worker lists hold the same instances as the live collections. Selected changes
            // made during the build therefore show on the live schema objects as well.
            foreach (BusinessObject bizObj in _businessObjectCollection)
            {
                workObjects._businessObjectCollection.Add(bizObj);
            }

            foreach(SchemaObject schemaObj in _schemaObjectCollection)
            {
                workObjects._schemaObjectCollection.Add(schemaObj);
            }

            try
            {
                _bwGenerateBusinessObjects.ReportProgress(10);
                Hashtable hash = new Hashtable();

                // Drops business objects whose schema object is no longer selected, parking them
                // in hash by entity name so the next loop can restore them. The i-- keeps the
                // index on the element that moved into the freed slot: with A, B, C and B
                // deselected, B goes at i = 1, i returns to 0, then 1 is C. Two removed objects
                // with the same entity name make hash.Add throw, which fails the build.
                for (int i=0; i< workObjects._businessObjectCollection.Count;i++)
                {
                    IBusinessObject bizObj = workObjects._businessObjectCollection[i];

                    // Clearing out 'removed' items
                    if (!new List<ISchemaObject>(workObjects._schemaObjectCollection).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName
                        (bizObj.DataObject.Entity.EntitySchemaName, bizObj.DataObject.Entity.EntityName)).Selected)
                    {
                        workObjects._businessObjectCollection.Remove(bizObj);
                        hash.Add(bizObj.DataObject.Entity.EntityName, bizObj);
                        i--;
                    }
                }

                _bwGenerateBusinessObjects.ReportProgress(5);

                // A parked object comes back when a kept object still lists it as a collection
                // target, and its schema object is reselected. Restored objects are appended, so
                // this same loop visits them and restores can chain.
                for (int i = 0; i < workObjects._businessObjectCollection.Count; i++)
                {
                    IBusinessObject bizObj = workObjects._businessObjectCollection[i];

                    foreach (CollectionObject collObj in bizObj.EntityCollections)
                    {
                        // The as-cast yields null both for names not in hash and for values that
                        // are not BusinessObject, and either case is skipped.
                        BusinessObject bSelectedCollObj = hash[collObj.BusinessObject.DataObject.Entity.EntityName] as BusinessObject;

                        if (bSelectedCollObj != null)
                        {
                            if (!workObjects._businessObjectCollection.Contains(bSelectedCollObj))
                                workObjects._businessObjectCollection.Add(bSelectedCollObj);

                            new List<ISchemaObject>(workObjects._schemaObjectCollection).Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(
                                 bSelectedCollObj.DataObject.Entity.EntitySchemaName, bSelectedCollObj.DataObject.Entity.EntityName)).Selected = true;
                        }
                    }
                }

                _bwGenerateBusinessObjects.ReportProgress(20);

                // Each selected schema object adds 80 divided by the count of all schema objects,
                // selected or not, in integer division. With 8 schema objects of which 3 are
                // selected, progress goes 30, 40, 50. With more than 80 schema objects the step is
                // 0 and progress stays at 20 through this loop.
                int progressTillTables = 80;
                int progressSoFar = 20;
                foreach (SchemaObject schemaObject in workObjects._schemaObjectCollection)
                {
                    if (schemaObject.Selected)
                    {
                        // A business object is created only for a selected entity that has none
                        // yet, matched by schema and entity name. Objects kept from the previous
                        // build therefore retain their state.
                        if (workObjects._businessObjectCollection.Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(schemaObject.SchemaName, schemaObject.EntityName)) == null)
                        {
                            DbEntity entity = new DbEntity(schemaObject.SchemaName, schemaObject.EntityName, schemaObject.EntityType);
                            // Fields come from the provider, whose warnings go straight into
                            // buildArgs.Warnings for RunWorkerCompleted to merge.
                            entity.Fields = MYSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, ConnectionString, schemaObject.SchemaName, entity.EntityName, buildArgs.Warnings, _fieldTypeConverter);
                            DataObject dataObject = new DataObject(this, DAOPreferences, entity, errorCodeField, errorMsgField, concurrencyField, _generalSettings2.GenerateConcurrencyManagement, false);
                            // These handlers forward each object's own changes as this
                            // controller's data object and business object collection events.
                            dataObject.PropertyChanged += new PropertyChangedEventHandler(Entity_PropertyChanged);
                            // The list of operations loaded depends on whether a WCF linked
                            // project is generated.
                            dataObject.LoadOperationCollection(this._generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));
                            BusinessObject bizObj = new BusinessObject(_boPreferences, dataObject);
                            bizObj.PropertyChanged += new PropertyChangedEventHandler(BusinessObject_PropertyChanged);
                            workObjects._businessObjectCollection.Add(bizObj);
                        }

                        progressSoFar += progressTillTables / workObjects._schemaObjectCollection.Count;
                        _bwGenerateBusinessObjects.ReportProgress(progressSoFar);
                    }
                }

                // Each search keeps its own cursor, so each business object is scanned at most
                // once by each search. Objects appended by either search are picked up by both in
                // later rounds.
                int currentIndex = 0;
                int found = 0;
                {
                    bool recurSearch = true; // seed it
                    while(recurSearch)
                    {
                        // Because of the ||, the foreign key search runs only in rounds where the
                        // primary key search added nothing, and the loop ends in the first round
                        // where neither adds an object. Say the primary key search adds an Order
                        // child of Customer and returns true. In the next round it finds nothing
                        // new, so the foreign key search runs from its cursor over every object,
                        // Order included, and any parent it adds triggers another round.
                        recurSearch = (recurSearch = GetMissingPrimaryKeyReferences(ref currentIndex, workObjects._businessObjectCollection, workObjects._schemaObjectCollection, buildArgs)) || 
                            GetMissingForeignKeyReferences(ref found, workObjects._businessObjectCollection, workObjects._schemaObjectCollection, buildArgs);
                    }
                }

                _bwGenerateBusinessObjects.ReportProgress(80);

                // Runs after all objects exist, so references can point at business objects pulled
                // in by the searches above.
                CreateForeignKeyReferences(workObjects._businessObjectCollection);

                buildArgs.BuildSuccessful = true;
                // Class names must be unique among the built objects. The first repeat empties the
                // whole list, records an error naming that class and marks the build unsuccessful.
                // The break follows the Clear at once, so the enumeration does not continue over
                // the changed list.
                ArrayList classNames = new ArrayList();
                foreach (BusinessObject bizObj in workObjects._businessObjectCollection)
                {
                    if (classNames.Contains(bizObj.ClassName))
                    {
                        workObjects._businessObjectCollection.Clear();
                        string error = "Your 'prefixes to ignore' settings have resulted " +
                                            "in one or more classes called " + bizObj.ClassName + ". Please change your settings.";
                        buildArgs.Errors.Add(error);
                        buildArgs.BuildSuccessful = false;
                        break;
                    }

                    classNames.Add(bizObj.ClassName);
                }
            }catch(Exception exc)
            {
                // Any exception inside the try fails the build with its message. The work lists
                // keep whatever they held at that point, and RunWorkerCompleted still copies them
                // back.
                buildArgs.BuildSuccessful = false;
                buildArgs.Errors.Add(exc.Message);
            }
        }

        /// <summary>
        /// Pulls in parent entities, starting at currentIndex. For each business object with
        /// foreign keys, every _dtForeignKeyFields row matching its schema, table and key column
        /// names a primary key table. If no business object exists for that table but a schema
        /// object does, the schema object is selected and a business object is built and appended.
        /// Returns true when at least one object was added, and leaves currentIndex at the list's
        /// end for the next call.
        /// </summary>
        private bool GetMissingForeignKeyReferences(ref int currentIndex, List<IBusinessObject> businessObjectCollection, IEnumerable<ISchemaObject> schemaObjectCollection,DomainBuildingCompleteEventArgs buildArgs)
        {
            bool foundOne = false;
            IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();
            IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
            IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

            // The bound is re-read on each pass, so objects appended inside the loop are scanned
            // in the same call.
            for (; currentIndex < businessObjectCollection.Count; currentIndex++)
            {
                IBusinessObject bizObj = businessObjectCollection[currentIndex];
                // These casts require every business object's DataObject to be the concrete
                // DataObject type.
                if (((DataObject)bizObj.DataObject).HasForeignKeys)
                {
                    List<string> foreignKeys = ((DataObject)(bizObj.DataObject)).ForeignKeys;

                    foreach (string foreignKey in foreignKeys)
                    {
                        DataRow dr;
                        // All matching rows are checked, not only the first. Once a parent has
                        // been added, later rows naming the same table find it and add nothing.
                        for (int i = 0; i < _dtForeignKeyFields.Rows.Count; i++)
                        {
                            dr = _dtForeignKeyFields.Rows[i];
                            if ((string)dr["ForeignKeyTable"] == bizObj.DataObject.Entity.EntityName &&
                                (string)dr["ForeignKeyTableSchema"] == bizObj.DataObject.Entity.EntitySchemaName &&
                                (string)dr["ForeignKeyColumn"] == foreignKey)
                            {
                                string primaryKeyTableSchema = (string)dr["PrimaryKeyTableSchema"];
                                string primaryKeyTable = (string)dr["PrimaryKeyTable"];

                                BusinessObject bizObjPK = (BusinessObject)businessObjectCollection.Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(primaryKeyTableSchema, primaryKeyTable));
                                if (bizObjPK == null)
                                {
                                    // A referenced table that is not among the loaded schema
                                    // objects is passed over without a warning.
                                    ISchemaObject schemaObject = schemaObjectCollection.ToList().Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(primaryKeyTableSchema, primaryKeyTable));
                                    if (schemaObject != null)
                                    {
                                        // Selecting the schema object keeps the selection in step
                                        // with the added business object. If the setter raises
                                        // PropertyChanged, SchemaObject_PropertyChanged sees the
                                        // build in progress and leaves the rebuild flag alone.
                                        schemaObject.Selected = true;
                                        DbEntity entity = new DbEntity(schemaObject.SchemaName, schemaObject.EntityName, schemaObject.EntityType);
                                        entity.Fields = MYSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, ConnectionString, schemaObject.SchemaName,
                                            schemaObject.EntityName, buildArgs.Warnings, _fieldTypeConverter);

                                        DataObject dataObject = new DataObject(this, DAOPreferences, entity, errorCodeField, errorMsgField, concurrencyField, 
                                            _generalSettings2.GenerateConcurrencyManagement, false);
                                        dataObject.PropertyChanged += new PropertyChangedEventHandler(Entity_PropertyChanged);
                                        dataObject.LoadOperationCollection(this._generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));
                                        bizObjPK = new BusinessObject(_boPreferences, dataObject);
                                        bizObjPK.PropertyChanged += new PropertyChangedEventHandler(BusinessObject_PropertyChanged);
                                        businessObjectCollection.Add(bizObjPK);
                                        foundOne = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return foundOne;
        }

        /// <summary>
        /// Pulls in child entities and links them, starting at currentIndex. For each business
        /// object with a single-column primary key, every non-unique foreign key row pointing at
        /// its table names a child table. A missing child is built from its schema object, and the
        /// parent gets a CollectionObject joining its key to the child's key column. Returns true
        /// only when an object was added, not when only a collection was added.
        /// </summary>
        private bool GetMissingPrimaryKeyReferences(ref int currentIndex, List<IBusinessObject> businessObjectCollection, IEnumerable<ISchemaObject> schemaObjectCollection,DomainBuildingCompleteEventArgs buildArgs)
        {
            bool foundOne = false;
            IEntityField errorCodeField = _fieldTypeConverter.CreateErrorCodeField();
            IEntityField errorMsgField = _fieldTypeConverter.CreateErrorMsgField();
            IEntityField concurrencyField = _fieldTypeConverter.CreateConcurrencyField(_generalSettings2.ConcurrencyField);

            for (; currentIndex < businessObjectCollection.Count; currentIndex++)
            {
                IBusinessObject bizObj = businessObjectCollection[currentIndex];

                // Objects without a single primary key get neither children nor collections from
                // this search.
                if (((DataObject)(bizObj.DataObject)).HasSinglePrimaryKey)
                {
                    string primaryKey = ((DataObject)bizObj.DataObject).SinglePrimaryKey;
                    for (int i = 0; i < _dtForeignKeyFields.Rows.Count; i++)
                    {
                        DataRow dr = _dtForeignKeyFields.Rows[i];
                        if ((string)dr["PrimaryKeyTable"] == bizObj.DataObject.Entity.EntityName && (string)dr["PrimaryKeyTableSchema"] == bizObj.DataObject.Entity.EntitySchemaName)
                        {
                            string fkTableSchema = (string)dr["ForeignKeyTableSchema"];
                            string fkTable = (string)dr["ForeignKeyTable"];
                            string fkColumn = (string)dr["ForeignKeyColumn"];

                            // Only rows with UniqueInForeignKeyTable false count here. A foreign
                            // key column that is unique in its own table adds neither a child
                            // object nor a collection.
                            if ((bool)dr["UniqueInForeignKeyTable"] == false)
                            {
                                var bizObjFK = (BusinessObject)businessObjectCollection.Find(SearchPredicates.BusinessObjectByDbSchemaAndEntityName(fkTableSchema, fkTable));
                                if (bizObjFK == null)
                                {
                                    ISchemaObject schemaObject = schemaObjectCollection.ToList().Find(SearchPredicates.SchemaObjectByDbSchemaAndEntityName(fkTableSchema, fkTable));
                                    if (schemaObject != null)
                                    {
                                        schemaObject.Selected = true;
                                        DbEntity entity = new DbEntity(schemaObject.SchemaName, schemaObject.EntityName, schemaObject.EntityType);
                                        entity.Fields = MYSQL1SchemaProvider.GetSchemaFields(_generalSettings2, ref _hashSchemaFields, ConnectionString, schemaObject.SchemaName,
                                            schemaObject.EntityName, buildArgs.Warnings, _fieldTypeConverter);

                                        DataObject dataObject = new DataObject(this, DAOPreferences, entity, errorCodeField, errorMsgField, concurrencyField, 
                                            _generalSettings2.GenerateConcurrencyManagement, false);
                                        dataObject.PropertyChanged += new PropertyChangedEventHandler(Entity_PropertyChanged);
                                        dataObject.LoadOperationCollection(this._generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf));
                                        bizObjFK = new BusinessObject(_boPreferences, dataObject);
                                        bizObjFK.PropertyChanged += new PropertyChangedEventHandler(BusinessObject_PropertyChanged);
                                        businessObjectCollection.Add(bizObjFK);
                                        foundOne = true;
                                    }
                                }

                                // A collection is added once per child table name. If the parent
                                // already has a collection for that entity, a second foreign key
                                // from the same child table adds none. Either field lookup yields
                                // null when the name is not among the entity's fields.
                                if (bizObjFK != null && bizObj.EntityCollections.FirstOrDefault(x => x.Entity.EntityName == fkTable) == null)
                                {
                                    bizObj.AddCollectionObject(new CollectionObject(
                                        bizObjFK,
                                        bizObj.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(primaryKey)),
                                        bizObjFK.DataObject.Entity.Fields.Find(SearchPredicates.EntityFieldByFieldName(fkColumn))
                                       ));
                                }

                            }
                        }
                    }
                }
            }

            return foundOne;
        }

        /// <summary>
        /// Any DAO preference change invalidates the built domain. The diagnostics are always
        /// cleared, and when business objects exist they are discarded, every schema object is
        /// deselected and three change events are raised.
        /// </summary>
        private void _daoPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _domainBuildingWarnings.Clear();
            _domainBuildingErrors.Clear();

            if (this._businessObjectCollection.Count > 0)
            {
                _businessObjectCollection.Clear();
                // The business and data object events carry null arguments; only the schema event
                // passes the original preference change on.
                if (this.OnBusinessObjectCollectionChanged != null)
                    OnBusinessObjectCollectionChanged(this,null);

                if (this.OnDataObjectCollectionChanged != null)
                    OnDataObjectCollectionChanged(this, null);

                foreach (SchemaObject schemaObject in _schemaObjectCollection)
                {
                    schemaObject.Selected = false;
                }

                if (this.OnSchemaObjectCollectionChanged != null)
                    OnSchemaObjectCollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Every connection setting change lands here. The status drops to Unverified, which raises
        /// change events only when it was something else, and OnClearConnectionState fires each
        /// time regardless.
        /// </summary>
        private void ConnectionStateChanged()
        {
            this.ConnectionStatus = Enums.ConnectionStatus.Unverified;

            if (this.OnClearConnectionState != null)
                this.OnClearConnectionState(this, null);
        }

        #endregion IDataSource Members

        #region Other Properties

        /// <summary>
        /// Builds the script path with a backslash separator: SPOutputFilePathLocal C:\out and
        /// DataSourceName Sales give C:\out\Sales.sql. ShootCode runs this file against the
        /// database when auto scripting is on.
        /// </summary>
        public string ScriptOutputFileName
        {
            get { return DAOPreferences.SPOutputFilePathLocal + "\\" + DataSourceName + ".sql"; }
        }

        /// <summary>
        /// Setting Host, Port, the user name or the password raises no PropertyChanged, only the
        /// connection-state reset; SchemaName raises both.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set
            {
                _host = value;

                ConnectionStateChanged();
            }
        }

        public string SchemaName
        {
            get { return _schema; }
            set
            {
                _schema = value;

                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SchemaName"));

                // ValidateConnection also assigns this property with the server's casing, which
                // runs this reset just before ValidateConnection marks the status Successful.
                ConnectionStateChanged();
            }
        }

        public string Port
        {
            get { return _port; }
            set
            {
                _port = value;

                ConnectionStateChanged();
            }
        }

        public string MYSQLUsername
        {
            get { return _mysqlUsername; }
            set
            {
                _mysqlUsername = value;

                ConnectionStateChanged();
 
            }
        }

        public string MYSQLPassword
        {
            get { return _mysqlPassword; }
            set
            {
                _mysqlPassword = value;

                ConnectionStateChanged();
 
           }
        }

        /// <summary>
        /// Composes the connection string from the current settings on every call. The command
        /// timeout is 60 seconds when a short timeout is asked for and 600 otherwise. Host
        /// localhost, port 3306 and schema shop give Server=localhost;Port=3306;Database=shop;...
        /// followed by default command timeout=600.
        /// </summary>
        private string GetConnectionString(bool shortCommandTimeout = false)
        {
            string commandTimeout = (shortCommandTimeout) ? "default command timeout=60" : "default command timeout=600";

            return string.Format(
                                    "Server={0};Port={1};Database={2};Uid={3};Pwd={4};Allow User Variables=true; {5}",
                                    Host,
                                    Port,
                                    SchemaName,
                                    MYSQLUsername,
                                    MYSQLPassword,
                                    commandTimeout
                                );
        }

        void SchemaObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes made during a running build, such as the worker reselecting schema objects,
            // do not mark the domain for rebuild; any other change does. Every change is forwarded
            // as OnSchemaObjectCollectionChanged.
            if (!DomainBuildingInProgress)
                _businessDomainRebuildReqd = true;

            if (OnSchemaObjectCollectionChanged != null)
                this.OnSchemaObjectCollectionChanged(this, e);
        }

        void BusinessObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnBusinessObjectCollectionChanged != null)
                this.OnBusinessObjectCollectionChanged(this, e);
        }

        void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnDataObjectCollectionChanged != null)
                this.OnDataObjectCollectionChanged(this, e);
        }

        #endregion Other Properties

        #region IDataSource Properties

        public IGeneralSettings GeneralSettings
        {
            get { return _generalSettings2; }
        }

        public IDAOPreferences DAOPreferences
        {
            get { return _daoPreferences; }
        }

        public BOPreferences BOPreferences
        {
            get { return _boPreferences; }
        }

        public IFieldTypeConverter FieldTypeConverter
        {
            get { return _fieldTypeConverter; }
        }

        public Enums.DataSourceType DataSourceType
        {
            get { return Enums.DataSourceType.MYSQL55; }
        }

        public string DataSourceTypeName
        {
            get { return "MYSQL 5.5"; }
        }

        public string DataSourceID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DataSourceName
        {
            get { return _datasourceName; }
            set { _datasourceName = value;

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("DataSourceName"));
            }
        }

        public string TrimmedDataSourceName
        {
            get
            {
                // Removes spaces and dots, so My Data.Src gives MyDataSrc.
                String strNoSpaces = DataSourceName.Replace(" ", "");
                strNoSpaces = strNoSpaces.Replace(".", "");

                return strNoSpaces;
            }
        }

        public string DataSourceDescription
        {
            // Joins host and port with a backslash, for example localhost\3306.
            get { return _host + "\\" + _port; }
        }

        public string SmallImageUrl
        {
            get { return "/ValtaTo;component/Images/mysql.png"; }
        }

        /// <summary>
        /// Returns the live collection itself. RefreshDataSource and RunWorkerCompleted clear and
        /// refill this same instance, so bound views follow the changes.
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
        /// Returns the selected business objects plus the primary key objects their foreign keys
        /// name, each once, in the order met. References are followed one level only, so the
        /// references of an unselected referenced object are not added. A foreign key field without
        /// a ForeignKeyReference is passed over. The lookup is by class name.
        /// </summary>
        public List<IBusinessObject> ReferencedBusinessObjectCollection
        {
            get
            {
                List<IBusinessObject> refBizObjectcollection = new List<IBusinessObject>();

                foreach ( IBusinessObject bizObj in _businessObjectCollection)
                {
                    if (bizObj.Selected)
                    {
                        if( !refBizObjectcollection.Contains(bizObj))
                            refBizObjectcollection.Add(bizObj);

                        foreach (IEntityField field in bizObj.DataObject.Entity.Fields)
                        {
                            if (field.IsForeignKey && field.ForeignKeyReference != null)
                            {
                                string primaryKeyClass = field.ForeignKeyReference.PrimaryKeyBusinessClassName;
                                IBusinessObject bizObjPk = new List<IBusinessObject>(_businessObjectCollection).Find(SearchPredicates.BusinessObjectByClassName(primaryKeyClass));

                                // A reference whose class name matches no business object adds
                                // nothing.
                                if (bizObjPk == null)
                                    continue;

                                if (!refBizObjectcollection.Contains(bizObjPk))
                                    refBizObjectcollection.Add(bizObjPk);
                            }
                        }
                    }
                }

                return refBizObjectcollection;
            }
        }
        /// <summary>
        /// Reloads the schema. A failed connection check returns false and leaves the collections
        /// untouched. Otherwise the foreign key data, all business objects and the diagnostics are
        /// dropped, and the schema objects are reloaded, each wired to
        /// SchemaObject_PropertyChanged. An exception during the reload returns false with its
        /// message, possibly after the collections were already cleared.
        /// </summary>
        public bool RefreshDataSource(out string errMsg)
        {
            errMsg = "";

            // ValidateConnection may rewrite SchemaName to the server's casing, so the reload
            // below uses that name.
            if (!ValidateConnection(ref errMsg))
                return false;

            try
            {
                // Causes the form to redo schema next time
                DefineSchemaArrayLists();

                _businessObjectCollection.Clear();
                _domainBuildingWarnings.Clear();
                _domainBuildingErrors.Clear();

                if (this.OnBusinessObjectCollectionChanged != null)
                    this.OnBusinessObjectCollectionChanged(this, null);

                _schemaObjectCollection.Clear();
                var tables = MYSQL1SchemaProvider.RetrieveSchemaObjects(ConnectionString, SchemaName);

                foreach (SchemaObject so in tables)
                {
                    // Subscribing each new schema object is what later lets a selection change set
                    // the rebuild flag and reach OnSchemaObjectCollectionChanged.
                    so.PropertyChanged += new PropertyChangedEventHandler(SchemaObject_PropertyChanged);
                    _schemaObjectCollection.Add(so);
                }

                if (OnSchemaObjectCollectionChanged != null)
                    OnSchemaObjectCollectionChanged(this, null);
            }
            catch (Exception exc)
            {
                errMsg = exc.Message;
                return false;
            }

            return true;
        }

        public Enums.ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                // Raises nothing when the value is unchanged. Otherwise the two derived properties
                // are announced along with it, so bindings on the description and on the number
                // refresh too.
                if (_connectionStatus != value)
                {
                    _connectionStatus = value;

                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusDescription"));
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ConnectionStatusInt"));
                    }

                    if (OnConnectionStatusChanged != null)
                        this.OnConnectionStatusChanged(this, new PropertyChangedEventArgs("ConnectionStatus"));
                }
            }
        }

        public string ConnectionStatusDescription
        {
            get { return (_connectionStatus == Enums.ConnectionStatus.Successful) ? "Connection Status: Successful" :
                        (_connectionStatus == Enums.ConnectionStatus.Unsuccessful) ? "Connection Status: Unsuccessful" : "Connection Status: Unverified"; }
        }

        public int ConnectionStatusInt
        {
            get { return (int)ConnectionStatus; }
        }

        public string ConnectionString
        {
            get { return GetConnectionString(); }
        }

        /// <summary>
        /// Checks the connection with the chosen timeout. On success it replaces SchemaName with
        /// the server's casing, sets the status to Successful and raises OnConnectionVerified. On
        /// failure or any exception it sets Unsuccessful; the catch does not write errMsg.
        /// </summary>
        public bool ValidateConnection(ref string errMsg, bool shortTimeout = false)
        {
            try
            {
                string connectionString = GetConnectionString(shortTimeout);

                bool validated = MYSQL1SchemaProvider.ValidateConnection(connectionString, ref errMsg);

                if (validated)
                {
                    // The SchemaName setter resets the status to Unverified, so Successful must be
                    // assigned after it, as here; swapping the two lines would leave the source
                    // Unverified. The casing lookup uses ConnectionString, which has the long
                    // timeout even when a short one was asked for.
                    SchemaName = MYSQL1SchemaProvider.GetCaseSensitiveSchemaName(SchemaName, ConnectionString);
                    this.ConnectionStatus = Enums.ConnectionStatus.Successful;
                    if (this.OnConnectionVerified != null)
                        this.OnConnectionVerified(this, null);
                    return true;
                }
                else
                {
                    this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                    return false;
                }
            }
            catch (Exception)
            {
                this.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                return false;
            }
        }

        /// <summary>
        /// Returns at the first failed check with its message. The data source name is checked
        /// first. Then, only when project files are modified automatically, the business and data
        /// project file names and their existence on disk are checked. Each preference object's own
        /// path check comes last.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string errMsg)
        {
            errMsg = "";
            if (!StringExtension.IsValidClassName(DataSourceName))
            {
                errMsg = "Invalid data source name: " + DataSourceName + " - Possible invalid characters in name";
                return false;
            }

            if (this._generalSettings2.AutomaticallyModifyProjectFiles)
            {
                if (this._boPreferences.Enabled && String.IsNullOrEmpty(_boPreferences.ProjectFileName))
                {
                    errMsg = "Please select business layer project file name";
                    return false;
                }

                System.IO.FileInfo bizprojFile = new System.IO.FileInfo(_boPreferences.ProjectFileNameLocal);
                if (this._boPreferences.Enabled && !bizprojFile.Exists)
                {
                    errMsg = "Invalid business layer project filename. Have you created the business layer project? Create the project on disk or deselect " +
                                "'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";

                    return false;
                }

                if (this._daoPreferences.Enabled && String.IsNullOrEmpty(_daoPreferences.ProjectFileName))
                {
                    errMsg = "Please select data layer project file name";
                    return false;
                }

                System.IO.FileInfo daoprojFile = new System.IO.FileInfo(_daoPreferences.ProjectFileNameLocal);

                if (this._daoPreferences.Enabled && !daoprojFile.Exists)
                {
                    errMsg = "Invalid data layer project filename. Have you created the data layer project? Create the project on disk or deselect " +
                                "'Automatically modify Visual Studio project (.csproj) files' option in the 'General Settings' tab";

                    return false;
                }
            }

            if (!_daoPreferences.ValidateOutputFilePaths(ref errMsg))
                return false;

            if (!_boPreferences.ValidateOutputFilePaths(ref errMsg))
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

        public bool HasWarningsOrErrors
        {
            get { return (this._domainBuildingErrors.Count > 0 || this._domainBuildingWarnings.Count > 0); }
        }

        /// <summary>
        /// Writes one mysql1datasource element, saving an empty or null name as the id so the name
        /// element always has text. The element names must match the ones LoadSettings reads.
        /// </summary>
        public void SaveSettings(System.Xml.XmlTextWriter appConfig)
        {
            appConfig.WriteStartElement("mysql1datasource");
            appConfig.WriteElementString("datasourceid", DataSourceID);
            appConfig.WriteElementString("datasourcename", string.IsNullOrEmpty(DataSourceName) ? DataSourceID : DataSourceName);
            appConfig.WriteElementString("host", Host);
            appConfig.WriteElementString("port", Port);
            appConfig.WriteElementString("schemaname", SchemaName);
            appConfig.WriteElementString("mysqlusername", MYSQLUsername);
            appConfig.WriteElementString("mysqlpassword", MYSQLPassword);

            appConfig.WriteElementString("dao_enabled", DAOPreferences.Enabled.ToString());
            appConfig.WriteElementString("dao_interfacescope", _daoPreferences.InterfaceScope.ToString());
            appConfig.WriteElementString("dao_implementationscope", _daoPreferences.ImplementationScope.ToString());
            appConfig.WriteElementString("dao_classprefix", _daoPreferences.ClassPrefix);
            appConfig.WriteElementString("dao_classnamespace", _daoPreferences.ClassNamespace);
            appConfig.WriteElementString("dao_classoutputfolder", _daoPreferences.ClassOutputFolder);
            appConfig.WriteElementString("dao_interfaceoutputfolder", _daoPreferences.InterfaceOutputFolder);
            appConfig.WriteElementString("dao_classoutputfilepath", _daoPreferences.ClassOutputFilePath);
            appConfig.WriteElementString("dao_projectfilename", _daoPreferences.ProjectFileName);

            appConfig.WriteElementString("dao_spinlinesql", _daoPreferences.SPInlineSql.ToString());
            appConfig.WriteElementString("dao_spautoscriptdatabase", _daoPreferences.SPAutoScriptDatabase.ToString());
            appConfig.WriteElementString("dao_sptblprefixestoignore", _daoPreferences.TblPrefixesToIgnore);
            appConfig.WriteElementString("dao_spprefix", _daoPreferences.SPPrefix);
            appConfig.WriteElementString("dao_spreturnerrorcode", _daoPreferences.SPReturnErrorCode.ToString());
            appConfig.WriteElementString("dao_spprefixparameters", _daoPreferences.SPPrefixParameters.ToString());
            appConfig.WriteElementString("dao_spincludedropifexists", _daoPreferences.SPIncludeDropIfExists.ToString());
            appConfig.WriteElementString("dao_spincludenocount", _daoPreferences.SPIncludeNoCount.ToString());
            appConfig.WriteElementString("dao_spoutputfilepath", _daoPreferences.SPOutputFilePath);

            appConfig.WriteElementString("bo_enabled", BOPreferences.Enabled.ToString());
            appConfig.WriteElementString("bo_interfacescope", _boPreferences.InterfaceScope.ToString());
            appConfig.WriteElementString("bo_implementationscope", _boPreferences.ImplementationScope.ToString());
            appConfig.WriteElementString("bo_includewcfattributes", _boPreferences.IncludeWcfAttributes.ToString());
            appConfig.WriteElementString("bo_classprefix", _boPreferences.ClassPrefix);
            appConfig.WriteElementString("bo_classnamespace", _boPreferences.ClassNamespace);
            appConfig.WriteElementString("bo_classoutputfolder", _boPreferences.ClassOutputFolder);
            appConfig.WriteElementString("bo_interfaceoutputfolder", _boPreferences.InterfaceOutputFolder);
            appConfig.WriteElementString("bo_classoutputfilepath", _boPreferences.ClassOutputFilePath);
            appConfig.WriteElementString("bo_projectfilename", _boPreferences.ProjectFileName);

            appConfig.WriteEndElement();
        }

        public void LoadSettings(System.Xml.XmlNode node)
        {
            // Replaces the id generated in the constructor, so a reloaded source keeps its saved
            // identity.
            DataSourceID = node.SelectSingleNode("datasourceid").InnerText;
            DataSourceName = node.SelectSingleNode("datasourcename").InnerText;
            // Each connection setter resets the status to Unverified, so a freshly loaded source
            // reports Unverified until ValidateConnection runs.
            Host = node.SelectSingleNode("host").InnerText;
            SchemaName = node.SelectSingleNode("schemaname").InnerText;
            Port = node.SelectSingleNode("port").InnerText;
            MYSQLUsername = node.SelectSingleNode("mysqlusername").InnerText;
            MYSQLPassword = node.SelectSingleNode("mysqlpassword").InnerText;

            // Elements read with a null check get a default when absent: true for the enabled and
            // scope flags, and \Implementation or \Interfaces for the folders. Every other element
            // must exist, or reading InnerText of the null node throws. Flag texts go through
            // bool.Parse, which accepts the True and False that ToString writes.
            DAOPreferences.Enabled = node.SelectSingleNode("dao_enabled") != null ? bool.Parse(node.SelectSingleNode("dao_enabled").InnerText) : true;
            DAOPreferences.InterfaceScope = node.SelectSingleNode("dao_interfacescope") != null ? bool.Parse(node.SelectSingleNode("dao_interfacescope").InnerText) : true;
            DAOPreferences.ImplementationScope = node.SelectSingleNode("dao_implementationscope") != null ? bool.Parse(node.SelectSingleNode("dao_implementationscope").InnerText) : true;
            DAOPreferences.ClassPrefix = node.SelectSingleNode("dao_classprefix").InnerText;
            DAOPreferences.ClassNamespace = node.SelectSingleNode("dao_classnamespace").InnerText;
            DAOPreferences.ClassOutputFolder = node.SelectSingleNode("dao_classoutputfolder") != null ? node.SelectSingleNode("dao_classoutputfolder").InnerText : "\\Implementation";
            DAOPreferences.InterfaceOutputFolder = node.SelectSingleNode("dao_interfaceoutputfolder") != null ? node.SelectSingleNode("dao_interfaceoutputfolder").InnerText : "\\Interfaces";
            DAOPreferences.ClassOutputFilePath = node.SelectSingleNode("dao_classoutputfilepath").InnerText;
            DAOPreferences.ProjectFileName = node.SelectSingleNode("dao_projectfilename").InnerText;
            DAOPreferences.TblPrefixesToIgnore = node.SelectSingleNode("dao_sptblprefixestoignore").InnerText;

            // When this element is absent, SPInlineSql keeps its current value rather than taking
            // a default.
            if (node.SelectSingleNode("dao_spinlinesql") != null)
                DAOPreferences.SPInlineSql = bool.Parse(node.SelectSingleNode("dao_spinlinesql").InnerText);

            DAOPreferences.SPAutoScriptDatabase = bool.Parse(node.SelectSingleNode("dao_spautoscriptdatabase").InnerText);
            DAOPreferences.SPPrefix = node.SelectSingleNode("dao_spprefix").InnerText;
            DAOPreferences.SPReturnErrorCode = bool.Parse(node.SelectSingleNode("dao_spreturnerrorcode").InnerText);
            DAOPreferences.SPPrefixParameters = bool.Parse(node.SelectSingleNode("dao_spprefixparameters").InnerText);
            DAOPreferences.SPIncludeDropIfExists = bool.Parse(node.SelectSingleNode("dao_spincludedropifexists").InnerText);
            DAOPreferences.SPIncludeNoCount = bool.Parse(node.SelectSingleNode("dao_spincludenocount").InnerText);
            DAOPreferences.SPOutputFilePath = node.SelectSingleNode("dao_spoutputfilepath").InnerText;

            BOPreferences.Enabled = node.SelectSingleNode("bo_enabled") != null ? bool.Parse(node.SelectSingleNode("bo_enabled").InnerText) : true;
            BOPreferences.InterfaceScope = node.SelectSingleNode("bo_interfacescope") != null ? bool.Parse(node.SelectSingleNode("bo_interfacescope").InnerText) : true;
            BOPreferences.ImplementationScope = node.SelectSingleNode("bo_implementationscope") != null ? bool.Parse(node.SelectSingleNode("bo_implementationscope").InnerText) : true;
            BOPreferences.IncludeWcfAttributes = bool.Parse(node.SelectSingleNode("bo_includewcfattributes").InnerText);
            BOPreferences.ClassPrefix = node.SelectSingleNode("bo_classprefix").InnerText;
            BOPreferences.ClassNamespace = node.SelectSingleNode("bo_classnamespace").InnerText;
            BOPreferences.ClassOutputFolder = node.SelectSingleNode("bo_classoutputfolder") != null ? node.SelectSingleNode("bo_classoutputfolder").InnerText : "\\Implementation";
            BOPreferences.InterfaceOutputFolder = node.SelectSingleNode("bo_interfaceoutputfolder") != null ? node.SelectSingleNode("bo_interfaceoutputfolder").InnerText : "\\Interfaces";
            BOPreferences.ClassOutputFilePath = node.SelectSingleNode("bo_classoutputfilepath").InnerText;
            BOPreferences.ProjectFileName = node.SelectSingleNode("bo_projectfilename").InnerText;
        }

        public bool DomainBuildingInProgress
        {
            get { return _domainBuildingInProgress; }
            set
            {
                // Raises PropertyChanged only when the value actually changes.
                // GenerateBusinessObjectsAsync and SchemaObject_PropertyChanged both read it to
                // tell whether a build is running.
                if (value != _domainBuildingInProgress)
                {
                    _domainBuildingInProgress = value;

                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingInProgress"));
                }
            }
        }

        public int DomainBuildingProgress
        {
            get { return _domainBuildingProgress; }
            set
            {
                // Written by ProgressChanged and reset to 0 when a build completes; assigning an
                // equal value raises nothing.
                if (value != _domainBuildingProgress)
                {
                    _domainBuildingProgress = value;

                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("DomainBuildingProgress"));

                }
            }
        }

        public bool CodeGenerationInProgress
        {
            get { return _codeGenerationInProgress; }
            set
            {
                // Set true by ShootAsync and false when the code worker completes. A real change
                // also raises OnCodeGenerationStatusChanged with a null argument.
                if (value != _codeGenerationInProgress)
                {
                    _codeGenerationInProgress = value;

                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("CodeGenerationInProgress"));

                    if (OnCodeGenerationStatusChanged != null)
                        this.OnCodeGenerationStatusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Starts code generation on a new worker and returns at once. The four arguments travel in
        /// an object array whose order _bwShootCode_DoWork relies on. The ref list is read only
        /// once, and the worker works on that same list instance, so its additions appear in the
        /// caller's list as the worker runs.
        /// </summary>
        public void ShootAsync
            (
                ReportResultLineDelegate reportResultLineDelegate,
                ICodeWriter codeWriter,
                bool isTrial,
                ref List<ThingsToDoMessage> arrThingsToDo
            )
        {
            CodeGenerationInProgress = true;
            _bwShootCode = new BackgroundWorker();
            _bwShootCode.WorkerReportsProgress = true;
            _bwShootCode.WorkerSupportsCancellation = true;
            _bwShootCode.DoWork += new DoWorkEventHandler(_bwShootCode_DoWork);
            object[] param = { reportResultLineDelegate, codeWriter, isTrial, arrThingsToDo };
            _bwShootCode.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bwShootCode_RunWorkerCompleted);
            _bwShootCode.RunWorkerAsync(param);
            return;
        }

        void _bwShootCode_DoWork(object sender, DoWorkEventArgs e)
        {
            // The index order must match the array built in ShootAsync.
            object[] param = (object[])e.Argument;
            ReportResultLineDelegate reportResultLineDelegate = (ReportResultLineDelegate)param[0];
            ICodeWriter codeWriter = (ICodeWriter)param[1];
            bool isTrial = (bool)param[2];
            List<ThingsToDoMessage> arrThingsToDo = (List<ThingsToDoMessage>)param[3];


            reportResultLineDelegate("Code generation for data source: " + DataSourceName + "...\r\n");

            ShootCode(reportResultLineDelegate, codeWriter, isTrial, ref arrThingsToDo);

            // Passing the arguments on as the result lets the completed handler reach the report
            // delegate.
            e.Result = e.Argument;
        }

        /// <summary>
        /// If DoWork threw, reading e.Result throws and the empty catch drops it, so no completion
        /// line is reported. The finally block clears CodeGenerationInProgress in every case.
        /// </summary>
        void _bwShootCode_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                object[] param = (object[])e.Result;
                ReportResultLineDelegate reportResultLineDelegate = (ReportResultLineDelegate)param[0];
                reportResultLineDelegate("Code generation for data source: " + DataSourceName + "...complete.\r\n");
            }
            catch (Exception)
            {
            }
            finally
            {
                CodeGenerationInProgress = false;
            }            
        }

        /// <summary>
        /// Writes the data layer first and then the business layer, each only when its preferences
        /// are enabled. With automatic project updates on, the files just created for a layer are
        /// added to that layer's project file, and project-file to-dos are marked handled. Any
        /// exception stops the remaining steps and is reported through the delegate rather than
        /// rethrown.
        /// </summary>
        private void ShootCode
            (
                ReportResultLineDelegate reportResultLineDelegate,
                ICodeWriter codeWriter,
                bool isTrial,
                ref List<ThingsToDoMessage> arrThingsToDo
            )
        {
            try
            {
                // A WCF linked project turns IncludeWcfAttributes on in the business preferences,
                // and the setting stays on afterwards.
                if (_generalSettings2.GenerateLinkedProject(LinkedProjectType.Wcf))
                {
                    BOPreferences.IncludeWcfAttributes = true;
                }

                string versionNumber = "";

                // The version comes from the MVC linked project when there is one, else from the
                // class library project, and otherwise stays empty.
                if (_generalSettings2.HasLinkedProjectOfType(LinkedProjectType.Mvc))
                {
                    versionNumber = ((LinkedProjectSettingsBase)_generalSettings2.LinkedProject(LinkedProjectType.Mvc)).DotNetVersion;
                }
                else if (_generalSettings2.HasLinkedProjectOfType(LinkedProjectType.ClassLib))
                {
                    versionNumber = ((LinkedProjectSettingsBase)_generalSettings2.LinkedProject(LinkedProjectType.ClassLib)).DotNetVersion;
                }

                IWriterBusinessObject writerBusinessObject = codeWriter.GetBusinessObjectWriter();
                IWriterDataObject writerDataObject = codeWriter.GetDataObjectWriter();
                IWriterDataLayerConfig writerDataLayerConfig = codeWriter.GetDataLayerConfigWriter();
                IWriterProjectFile writerProjectFile = codeWriter.GetProjectFileWriter();
                writerProjectFile.Version = versionNumber;

                List<string> createdFiles = new List<string>();

                if (DAOPreferences.Enabled)
                {
                    writerDataObject.WriteDataLayerClasses(this, reportResultLineDelegate, ref createdFiles, ref arrThingsToDo, false);

                    if (this._generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        writerProjectFile.IncludeCompileFiles(this.DAOPreferences.ProjectFileNameLocal, createdFiles.ToArray());
                        // Clearing keeps the data layer's files out of the business layer's
                        // project update below.
                        createdFiles.Clear();

                        foreach (ThingsToDoMessage ttd in arrThingsToDo)
                        {
                            if (ttd.IsProjectFileUpdate)
                                ttd.Handled = true;
                        }
                    }

                    // The generated script is run only when auto scripting is on and
                    // implementation code is generated. Afterwards every database to-do is marked
                    // handled, whatever the reported outcome says.
                    if (this.DAOPreferences.SPAutoScriptDatabase && this.DAOPreferences.ImplementationScope)
                    {
                        reportResultLineDelegate("Auto scripting mysql database..\r\n");
                        string outcome = MYSQL1SchemaProvider.RunDatabaseScript(this.GetConnectionString(), ScriptOutputFileName);
                        reportResultLineDelegate(outcome);
                        reportResultLineDelegate("Finished auto scripting mysql database\r\n");
                        foreach (ThingsToDoMessage ttd in arrThingsToDo)
                        {
                            if (ttd.IsDatabaseUpdate)
                                ttd.Handled = true;
                        }
                    }
                }

                if (BOPreferences.Enabled)
                {
                    writerBusinessObject.WriteBusinessObjects(this, reportResultLineDelegate, ref createdFiles, ref arrThingsToDo, false);

                    if (this._generalSettings2.AutomaticallyModifyProjectFiles)
                    {
                        writerProjectFile.IncludeCompileFiles(this.BOPreferences.ProjectFileNameLocal, createdFiles.ToArray());
                        createdFiles.Clear();

                        if (this.BOPreferences.IncludeWcfAttributes)
                            writerProjectFile.IncludeReferenceAssemblies(this.BOPreferences.ProjectFileNameLocal, new string[] { "System.Runtime.Serialization" });

                        // A reference to the data layer project is added only when the two project
                        // paths differ, compared case-insensitively. A single shared project gets
                        // no reference to itself.
                        if (this.BOPreferences.ProjectFileNameLocal.ToLower() != this.DAOPreferences.ProjectFileNameLocal.ToLower())
                            writerProjectFile.IncludeReferenceProjects(this.BOPreferences.ProjectFileNameLocal, new string[] { this.DAOPreferences.ProjectFileNameLocal });

                        foreach (ThingsToDoMessage ttd in arrThingsToDo)
                        {
                            if (ttd.IsProjectFileUpdate)
                                ttd.Handled = true;
                        }
                    }
                    else if (BOPreferences.IncludeWcfAttributes)
                    {
                        arrThingsToDo.Add
                            (
                                new ThingsToDoMessage
                                    (
                                        false,
                                        true,
                                        false,
                                        string.Format("Add the assembly System.Runtime.Serialization as a project reference in the project where the '{0}' business layer classes are defined",
                                            this.DataSourceName)
                                    )
                            );
                    }
                }
            }
            catch(Exception ex) {
                reportResultLineDelegate("..Error occurred.\r\n");
                reportResultLineDelegate(ex.Message + "\r\n");
                reportResultLineDelegate("..terminating code generation for data source " + this.DataSourceName + "\r\n");
            }
        }
        #endregion IDataSource Properties

        #region IDataOperationNamer Members

        /// <summary>
        /// Names stored procedures as prefix, entity and operation suffix, all in lower case,
        /// appending the constraint field for foreign key and unique constraint operations. Prefix
        /// SP_, entity Customer, SelectAllByForeignKey and field RegionId give
        /// sp_customer_getbyregionid; SelectAllByForeignKeyCount gives
        /// sp_customer_getbyregionidcount. A null prefix or field adds nothing, and an operation
        /// code not listed returns null.
        /// </summary>
        public string GetProcedureName(string schemaName, string entityName, Enums.OperationTypeCode eOpCode, string procedurePrefix, string constraintField)
        {
            entityName = entityName.ToLower();

            if(!String.IsNullOrEmpty(procedurePrefix))
                procedurePrefix = procedurePrefix.ToLower();

            if (!String.IsNullOrEmpty(constraintField))
                constraintField = constraintField.ToLower();

            switch (eOpCode)
            {
                case Enums.OperationTypeCode.SelectOneByPrimaryKey:
                    return procedurePrefix + entityName + "_getone";

                case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
                    return procedurePrefix + entityName + "_updateone";

                case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
                    return procedurePrefix + entityName + "_deleteone";

                case Enums.OperationTypeCode.InsertOne:
                    return procedurePrefix + entityName + "_insertone";

                case Enums.OperationTypeCode.SelectAll:
                    return procedurePrefix + entityName + "_getall";

                case Enums.OperationTypeCode.SelectAllByForeignKey:
                    return procedurePrefix + entityName + "_getby" + constraintField;

                case Enums.OperationTypeCode.DeleteAllByForeignKey:
                    return procedurePrefix + entityName + "_deleteby" + constraintField;

                case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
                    return procedurePrefix + entityName + "_getoneby" + constraintField;

                case Enums.OperationTypeCode.DeleteOneByUniqueConstraint:
                    return procedurePrefix + entityName + "_deleteoneby" + constraintField;

                case Enums.OperationTypeCode.SelectAllCount:
                    return procedurePrefix + entityName + "_getallcount";

                case Enums.OperationTypeCode.SelectAllByForeignKeyCount:
                    return procedurePrefix + entityName + "_getby" + constraintField + "count";

                case Enums.OperationTypeCode.SelectAllBySearchFields:
                    return procedurePrefix + entityName + "_getbysearchfields";

                case Enums.OperationTypeCode.SelectAllBySearchFieldsCount:
                    return procedurePrefix + entityName + "_getbysearchfieldscount";

                case Enums.OperationTypeCode.SelectAllByCriteria:
                    return procedurePrefix + entityName + "_getbycriteria";

                case Enums.OperationTypeCode.SelectAllByCriteriaCount:
                    return procedurePrefix + entityName + "_getbycriteriacount";

                case Enums.OperationTypeCode.SelectAllByCriteriaProjection:
                    return procedurePrefix + entityName + "_getbyprojection";

                default:
                    return null;
            }
        }

        #endregion IDataOperationNamer Members

        bool _registered = false;

        bool _proFeaturesEnabled = false;

        public bool Registered
        {
            get { return _registered; }
            set { _registered = value; }
        }

        public bool ProfessionalFeaturesEnabled
        {
            get { return _proFeaturesEnabled; }
            set { _proFeaturesEnabled = value; }
        }
    }
}
