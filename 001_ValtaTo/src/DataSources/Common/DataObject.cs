/*
 * Wraps one database entity and turns its field metadata into a list of stored-procedure
 * operations, each with its own input, select and output fields. It also derives the class,
 * member-variable and parameter names used for that entity. The constructor computes the names,
 * and LoadOperationCollection must run before Operations, Selected, LockSelection or
 * UnlockSelection are used. Selection state is shared with the operations. Setting Selected pushes
 * the value down to every operation, and any property change on an operation is raised again here
 * as "Selected". A lock counter forces the object to read as selected while it is locked.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValtaTo.DataSources.Common
{
    public sealed class DataObject : INotifyPropertyChanged, IDataObject
    {
        /// <summary>
        /// Builds each procedure name from schema, entity, operation type, SP prefix and an
        /// optional field suffix.
        /// </summary>
        private readonly IDataOperationNamer _dataOperationNamer;
        /// <summary>
        /// Appended to every operation's output fields when SPReturnErrorCode is set.
        /// </summary>
        private readonly IEntityField _errorCodeField;
        /// <summary>
        /// The constructor rejects this field unless its FieldName is exactly "ErrorMsg".
        /// </summary>
        private readonly IEntityField _errorMsgField;
        private readonly IDAOPreferences _daoPreferences;
        private readonly string _memberVariableName;
        private readonly string _parameterName;
        private readonly bool _manageConcurrency;
        /// <summary>
        /// Added to select, update-input and output lists only when _manageConcurrency is set, the
        /// entity is not a view and an Update operation is generated.
        /// </summary>
        private readonly IEntityField _concurrencyField;
        private DbEntity _dbEntity;
        /// <summary>
        /// Stays null until LoadOperationCollection runs, and each call replaces it with a new
        /// list.
        /// </summary>
        private List<IDataObjectOperation> _operations;
        private string _className;
        /// <summary>
        /// Backing delegate for PropertyChanged, swapped atomically by the custom add/remove
        /// accessors.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;
        /// <summary>
        /// The object's own selection flag; Selected may still report true through a selected
        /// operation or an active lock.
        /// </summary>
        private bool _selected;
        /// <summary>
        /// Nesting counter: each LockSelection adds one and each UnlockSelection removes one; the
        /// object reads as locked while it is above zero.
        /// </summary>
        private int _selectionLock = 0;

        /// <summary>
        /// Leaves every dependency null, so name properties and LoadOperationCollection cannot be
        /// used on an instance built this way.
        /// </summary>
        public DataObject()
        {
        }

        /// <summary>
        /// Preferences and dbEntity must be non-null here, because StrippedEntityName reads both
        /// while the names are computed.
        /// </summary>
        public DataObject(IDataOperationNamer dataOperationNamer, IDAOPreferences preferences, DbEntity dbEntity, IEntityField errorCodeField, IEntityField errorMsgField, IEntityField concurrencyField, bool manageConcurrency, bool selected = false)
        {
            _dataOperationNamer = dataOperationNamer;
            _errorCodeField = errorCodeField;
            _errorMsgField = errorMsgField;
            // The comparison is case-sensitive, so "errormsg" also throws.
            if (_errorMsgField != null && _errorMsgField.FieldName != "ErrorMsg")
                throw new Exception("DataObject::Constructor:Invalid error field");
            
            _daoPreferences = preferences;
            _dbEntity = dbEntity;

            // Without a prefix, the class name is the stripped entity name alone and the member
            // variable is just "_" plus that name.
            string prefix = "";
            string prefixLC = "";
            if (_daoPreferences != null && !string.IsNullOrEmpty(_daoPreferences.ClassPrefix))
            {
                // Upper-cases only the first character and keeps the rest as typed. For example,
                // "cls" gives "Cls" and "x" gives "X", because Substring(1, 0) is empty.
                prefix = _daoPreferences.ClassPrefix.Substring(0, 1).ToUpper() + _daoPreferences.ClassPrefix.Substring(1, _daoPreferences.ClassPrefix.Length - 1);
                prefixLC = _daoPreferences.ClassPrefix.ToLower();
            }

            // For example, with prefix "cls" and a stripped name "Order", this gives ClassName
            // "ClsOrder", MemberVariableName "_clsOrder" and ParameterName "clsOrder".
            _className = prefix + StrippedEntityName;
            _memberVariableName = "_" + prefixLC + StrippedEntityName;
            _parameterName = prefixLC + StrippedEntityName;
            _concurrencyField = concurrencyField;
            _manageConcurrency = manageConcurrency;
            _selected = selected;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add: read the current delegate, combine, and publish with
                // CompareExchange. If another thread changed the field in between, the returned
                // value differs from the snapshot and the loop retries with the fresh value.
                PropertyChangedEventHandler handler = PropertyChangedEvent;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, original);
                } while (handler != original);
            }
            remove
            {
                // Same compare-and-swap retry as add, so concurrent removals never overwrite each
                // other's result.
                PropertyChangedEventHandler handler = PropertyChangedEvent;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, original);
                } while (handler != original);
            }
        }

        #region Methods

        /// <summary>
        /// Works in two passes over the fields. The first pass creates key-driven operations:
        /// primary key, foreign key and unique constraint. The second pass fills input, select and
        /// output fields across all operations. The list order follows field order for key
        /// operations, then Insert, SelectAll, the counts, search and criteria operations, with
        /// Update added last.
        /// </summary>
        public void LoadOperationCollection(bool includeSearchObject)
        {
            _operations = new List<IDataObjectOperation>();
            string spPrefix = _daoPreferences != null ? _daoPreferences.SPPrefix : "";
            // With no field list the operation list is left empty, so HasOperation reports false
            // and Operations returns an empty list.
            if (_dbEntity.Fields == null)
                return;
            bool hasPk = false;
            bool hasUCN = false;

            IDataObjectOperation selectOne = null;
            IDataObjectOperation delete = null;
            IDataObjectOperation update = null;
            IDataObjectOperation selectByUCN = null;
            IDataObjectOperation deleteByUCN = null;
            IDataObjectOperation insert = null;
            IDataObjectOperation selectAll = null;
            IDataObjectOperation selectAllCount = null;

            List<IDataObjectOperation> selectByFkOrderedList = new List<IDataObjectOperation>();
            List<IDataObjectOperation> deleteByFkOrderedList = new List<IDataObjectOperation>();

            // Counted first because the name of the unique-constraint operations depends on
            // whether one or several fields carry a constraint.
            int constraints = 0;
            foreach (DbEntityField field in _dbEntity.Fields)
            {
                if (field.HasUniqueConstraint)
                    constraints++;
            }

            string procedureName = "";
            foreach (DbEntityField field in _dbEntity.Fields)
            {
                try
                {
                    if (field.IsPrimaryKey)
                    {

                        // The first primary-key field creates SelectOne, Delete and Update. Later
                        // key fields only join their inputs, which gives composite-key procedures.
                        // Update is not added to the list here, because whether it exists is
                        // decided after the second pass.
                        if (!hasPk)
                        {
                            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectOneByPrimaryKey, spPrefix, null);

                            selectOne = new DataObjectOperation(_dbEntity.SchemaName, "SelectOne", Enums.OperationTypeCode.SelectOneByPrimaryKey, "Select by primary key(s)",
                                procedureName, false);
                            selectOne.PropertyChanged += DataObjectOperation_PropertyChanged;
                            _operations.Add(selectOne);

                            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.DeleteOneByPrimaryKey, spPrefix, null);
                            
                            delete = new DataObjectOperation(_dbEntity.SchemaName, "Delete", Enums.OperationTypeCode.DeleteOneByPrimaryKey, "Delete by primary key(s)",
                                procedureName, false);
                            delete.PropertyChanged += DataObjectOperation_PropertyChanged;
                            _operations.Add(delete);

                            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.UpdateOneByPrimaryKey, spPrefix, null);

                            update = new DataObjectOperation(_dbEntity.SchemaName, "Update", Enums.OperationTypeCode.UpdateOneByPrimaryKey, "Update by primary key(s)",
                                procedureName, false);
                            update.PropertyChanged += DataObjectOperation_PropertyChanged;
                            hasPk = true;
                        }

                        // Every primary-key field becomes an input of SelectOne and Delete, in
                        // field order.
                        selectOne.InputFields.Add(field);
                        delete.InputFields.Add(field);
                    }

                    // A foreign key that also has a unique constraint is handled only by the
                    // unique-constraint branch below, so it gets no SelectAllBy/DeleteAllBy
                    // operations.
                    if (field.IsForeignKey && !field.HasUniqueConstraint)
                    {
                        // Each qualifying foreign-key field gets its own three operations, named
                        // after the field, such as SelectAllByX, SelectAllByXCount and
                        // DeleteAllByX.
                        procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllByForeignKey, spPrefix, FieldAsProcedureLogic(field.FieldName));
                        IDataObjectOperation selectByFk = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllBy" + FieldAsProcedureLogic(field.FieldName), Enums.OperationTypeCode.SelectAllByForeignKey,
                            "Select all by foreign key",
                            procedureName, false);
                        selectByFk.PropertyChanged += DataObjectOperation_PropertyChanged;
                        selectByFk.InputFields.Add(field);
                        // The count operation also goes into this list, so the second pass gives
                        // it select fields too.
                        selectByFkOrderedList.Add(selectByFk);
                        _operations.Add(selectByFk);

                        procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllByForeignKeyCount, spPrefix, FieldAsProcedureLogic(field.FieldName));
                        IDataObjectOperation selectByFkCount = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllBy" + FieldAsProcedureLogic(field.FieldName) + "Count", Enums.OperationTypeCode.SelectAllByForeignKeyCount,
                            "Count of Select all by foreign key",
                            procedureName, false);
                        selectByFkCount.PropertyChanged += DataObjectOperation_PropertyChanged;
                        selectByFkCount.InputFields.Add(field);
                        selectByFkOrderedList.Add(selectByFkCount);
                        _operations.Add(selectByFkCount);

                        procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.DeleteAllByForeignKey, spPrefix, FieldAsProcedureLogic(field.FieldName));
                        IDataObjectOperation deleteByFk = new DataObjectOperation(_dbEntity.SchemaName, "DeleteAllBy" + FieldAsProcedureLogic(field.FieldName), Enums.OperationTypeCode.DeleteAllByForeignKey,
                            "Delete all by foreign key",
                            procedureName, false);
                        deleteByFk.PropertyChanged += DataObjectOperation_PropertyChanged;
                        deleteByFk.InputFields.Add(field);
                        deleteByFkOrderedList.Add(deleteByFk);
                        _operations.Add(deleteByFk);

                    }

                    if (field.HasUniqueConstraint)
                    {
                        // With several unique fields, one pair of operations named
                        // "...ByUniqueFields" takes them all as inputs. With a single unique
                        // field, the field's own name is used.
                        string name = constraints > 1 ? "UniqueFields" : field.FieldName;
                        if (!hasUCN)
                        {

                            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectOneByUniqueConstraint, spPrefix, FieldAsProcedureLogic(name));
                            selectByUCN = new DataObjectOperation(_dbEntity.SchemaName, "SelectOneBy" + FieldAsProcedureLogic(name), Enums.OperationTypeCode.SelectOneByUniqueConstraint,
                                "Select by unique constraint",
                                procedureName, false);
                            selectByUCN.PropertyChanged += DataObjectOperation_PropertyChanged;
                            _operations.Add(selectByUCN);

                            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.DeleteOneByUniqueConstraint, spPrefix, FieldAsProcedureLogic(name));
                            deleteByUCN = new DataObjectOperation(_dbEntity.SchemaName, "DeleteOneBy" + FieldAsProcedureLogic(name), Enums.OperationTypeCode.DeleteOneByUniqueConstraint,
                                "Delete by unique constraint",
                                procedureName, false);
                            deleteByUCN.PropertyChanged += DataObjectOperation_PropertyChanged;
                            _operations.Add(deleteByUCN);

                            hasUCN = true;
                        }
                        selectByUCN.InputFields.Add(field);
                        deleteByUCN.InputFields.Add(field);
                    }
                }
                catch
                {
                    throw;
                }
            }

            // The comparison is exact and case-sensitive, so only an EntityType of "VIEW"
            // suppresses Insert.
            if (_dbEntity.EntityType != "VIEW")
            {
                procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.InsertOne, spPrefix, null);
                insert = new DataObjectOperation(_dbEntity.SchemaName, "Insert", Enums.OperationTypeCode.InsertOne, "Insert one record", procedureName, false);
                insert.PropertyChanged += DataObjectOperation_PropertyChanged;
                _operations.Add(insert);
            }

            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAll, spPrefix, null);
            selectAll = new DataObjectOperation(_dbEntity.SchemaName, "SelectAll", Enums.OperationTypeCode.SelectAll, "Select all records", procedureName, false);
            selectAll.PropertyChanged += DataObjectOperation_PropertyChanged;
            _operations.Add(selectAll);

            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllCount, spPrefix, null);
            selectAllCount = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllCount", Enums.OperationTypeCode.SelectAllCount, "Count of all records", procedureName, false);
            selectAllCount.PropertyChanged += DataObjectOperation_PropertyChanged;
            _operations.Add(selectAllCount);

            // Created only when search is requested; the second pass checks includeSearchObject
            // again before touching these.
            IDataObjectOperation selectSearchObject = null;
            IDataObjectOperation selectSearchObjectCount = null;
            if (includeSearchObject)
            {
                procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllBySearchFields, spPrefix, null);
                selectSearchObject = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllBySearchFields", Enums.OperationTypeCode.SelectAllBySearchFields,
                    "Select all by search fields",
                    procedureName, false);
                selectSearchObject.PropertyChanged += DataObjectOperation_PropertyChanged;
                _operations.Add(selectSearchObject);

                procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllBySearchFieldsCount, spPrefix, null);
                selectSearchObjectCount = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllBySearchFieldsCount", Enums.OperationTypeCode.SelectAllBySearchFieldsCount,
                    "Count of select all by search fields",
                    procedureName, false);
                selectSearchObjectCount.PropertyChanged += DataObjectOperation_PropertyChanged;
                _operations.Add(selectSearchObjectCount);
            }

            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllByCriteriaProjection, spPrefix, null);
            IDataObjectOperation selectAllByCriteriaProjection = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllByCriteriaProjection", Enums.OperationTypeCode.SelectAllByCriteriaProjection,
                "Select all (projection) by criteria",
                procedureName, false);
            selectAllByCriteriaProjection.PropertyChanged += DataObjectOperation_PropertyChanged;
            _operations.Add(selectAllByCriteriaProjection);

            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllByCriteria, spPrefix, null);
            IDataObjectOperation selectAllByCriteria = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllByCriteria", Enums.OperationTypeCode.SelectAllByCriteria,
                "Select all by criteria",
                procedureName, false);
            selectAllByCriteria.PropertyChanged += DataObjectOperation_PropertyChanged;
            _operations.Add(selectAllByCriteria);

            procedureName = _dataOperationNamer.GetProcedureName(_dbEntity.SchemaName, _dbEntity.EntityName, Enums.OperationTypeCode.SelectAllByCriteriaCount, spPrefix, null);
            IDataObjectOperation selectAllByCriteriaCount = new DataObjectOperation(_dbEntity.SchemaName, "SelectAllByCriteriaCount", Enums.OperationTypeCode.SelectAllByCriteriaCount,
                "Count of select all by criteria",
                procedureName, false);
            selectAllByCriteriaCount.PropertyChanged += DataObjectOperation_PropertyChanged;
            _operations.Add(selectAllByCriteriaCount);

            // Stays true only if every non-computed field is a primary key, or if there is no
            // primary key and so no Update. For example, Id (key) plus Name leaves it false, while
            // a link table whose two columns are both keys keeps it true and gets no Update
            // operation.
            bool areFieldsAllIdentity = true;

            foreach (DbEntityField field in _dbEntity.Fields)
            {
                try
                {
                    // Update takes every non-computed field as input, including the key fields
                    // used in its WHERE.
                    if (update != null && !field.IsComputed)
                        update.InputFields.Add(field);

                    // Insert leaves out identity and computed columns because the database
                    // supplies them.
                    if (insert != null && !field.IsIdentity && !field.IsComputed)
                        insert.InputFields.Add(field);
                    if (update != null && !field.IsComputed)
                    {
                        if (!field.IsPrimaryKey)
                            areFieldsAllIdentity = false;
                    }

                    if (includeSearchObject)
                    {
                        // These large or untyped SQL types are never used as search inputs,
                        // although they still appear in the select lists.
                        if (
                            field.SqlParamDataType != "text" && field.SqlParamDataType != "ntext" &&
                            field.SqlParamDataType != "image" && field.SqlParamDataType != "sql_variant" &&
                            field.SqlParamDataType != "xml"
                        )
                        {
                            selectSearchObject.InputFields.Add(field);
                            selectSearchObjectCount.InputFields.Add(field);
                        }
                    }

                    if (selectOne != null)
                        selectOne.SelectFields.Add(field);

                    if (selectByUCN != null)
                        selectByUCN.SelectFields.Add(field);

                    // Select lists include computed fields, unlike the update and insert inputs.
                    selectAll.SelectFields.Add(field);

                    if (includeSearchObject)
                        selectSearchObject.SelectFields.Add(field);

                    // The projection operation gets the same select fields here but is left out of
                    // the concurrency additions below.
                    selectAllByCriteria.SelectFields.Add(field);
                    selectAllByCriteriaProjection.SelectFields.Add(field);

                    foreach (DataObjectOperation d in selectByFkOrderedList)
                        d.SelectFields.Add(field);

                    // Output fields are the ones flagged IsOutputable and handed back after insert
                    // or update.
                    if (insert != null && field.IsOutputable)
                        insert.OutputFields.Add(field);

                    if (update != null && field.IsOutputable)
                        update.OutputFields.Add(field);
                }
                catch
                {
                    throw;
                }
            }

            // Added after all other operations, so it is the last entry before error fields are
            // attached.
            if (!areFieldsAllIdentity)
                _operations.Add(update);

            // Provide concurrency check field
            if (_manageConcurrency && _dbEntity.EntityType != "VIEW" && !areFieldsAllIdentity)
            {
                // Inside this block Update always exists, because areFieldsAllIdentity can only
                // become false when update is non-null.
                if (selectOne != null)
                    selectOne.SelectFields.Add(_concurrencyField);

                if (selectByUCN != null)
                    selectByUCN.SelectFields.Add(_concurrencyField);

                selectAll.SelectFields.Add(_concurrencyField);

                if (includeSearchObject)
                    selectSearchObject.SelectFields.Add(_concurrencyField);

                selectAllByCriteria.SelectFields.Add(_concurrencyField);

                foreach (DataObjectOperation d in selectByFkOrderedList)
                    d.SelectFields.Add(_concurrencyField);

                if (update != null)
                {
                    // Update both receives the concurrency value as input and returns the new one
                    // as output, while Insert only returns it.
                    update.InputFields.Add(_concurrencyField);
                    update.OutputFields.Add(_concurrencyField);
                }
                if (insert != null)
                    insert.OutputFields.Add(_concurrencyField);
            }

            // Provide Error fields for DataObjectOperations
            if (_daoPreferences.SPReturnErrorCode)
            {
                for (int i = 0; i < _operations.Count; i++)
                {
                    if (_errorCodeField != null)
                        ((DataObjectOperation)_operations[i]).OutputFields.Add(_errorCodeField);
                    if (_errorMsgField != null)
                        ((DataObjectOperation)_operations[i]).OutputFields.Add(_errorMsgField);
                }
            }
        }

        /// <summary>
        /// Returns false both before LoadOperationCollection has run and when no operation of that
        /// type was generated.
        /// </summary>
        public bool HasOperation(Enums.OperationTypeCode opType)
        {
            if (_operations != null)
            {
                foreach (IDataObjectOperation op in _operations)
                {
                    if (op.OperationTypeCode == opType)
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region Properties

        public IEntity Entity
        {
            get { return _dbEntity; }
            // The value must be a DbEntity or the cast throws. Names and operations are not
            // rebuilt, so LoadOperationCollection has to run again for them to match the new
            // entity.
            set { _dbEntity = (DbEntity)value; }
        }

        public string StrippedEntityName
        {
            // Recomputed on every read from the current entity, unlike the names fixed in the
            // constructor.
            get { return GetStrippedEntityName(_dbEntity.EntityName, _daoPreferences.TblPrefixesToIgnore); }
        }

        public string ClassName
        {
            get { return _className; }
            // Only the class name can be overwritten; the member-variable and parameter names keep
            // their constructor values.
            set { _className = value; }
        }

        public string MemberVariableName
        {
            get { return _memberVariableName; }
        }

        public string ParameterName
        {
            get { return _parameterName; }
        }

        public List<IDataObjectOperation> Operations
        {
            get
            {
                // Guards callers from using the list before LoadOperationCollection has run.
                if (_operations == null)
                    throw new Exception("Operations not loaded");
                return _operations;
            }
        }

        public List<IEntityField> Fields
        {
            get { return _dbEntity.Fields; }
        }

        /// <summary>
        /// True only when exactly one field is a primary key; composite keys and key-less entities
        /// both give false.
        /// </summary>
        public bool HasSinglePrimaryKey
        {
            get
            {
                int i = 0;
                if (_dbEntity.Fields != null)
                {
                    foreach (DbEntityField f in _dbEntity.Fields)
                    {
                        if (f.IsPrimaryKey)
                            i++;
                    }
                }
                return i == 1;
            }
        }

        /// <summary>
        /// Returns the first key field in field order, or null when there is none; it does not
        /// check that the key is single.
        /// </summary>
        public string SinglePrimaryKey
        {
            get
            {
                foreach (DbEntityField f in _dbEntity.Fields)
                {
                    if (f.IsPrimaryKey)
                        return f.FieldName;
                }
                return null;
            }
        }

        public bool HasForeignKeys
        {
            get
            {
                int i = 0;
                if (_dbEntity.Fields != null)
                {
                    foreach (DbEntityField f in _dbEntity.Fields)
                    {
                        if (f.IsForeignKey)
                            i++;
                    }
                }
                // Counts every foreign key, including those with unique constraints that got no
                // SelectAllBy operations.
                return (i > 0);
            }
        }

        public List<String> ForeignKeys
        {
            get
            {
                List<String> foreignKeys = new List<string>();
                if (_dbEntity.Fields != null)
                {
                    foreach (DbEntityField f in _dbEntity.Fields)
                    {
                        if (f.IsForeignKey)
                            foreignKeys.Add(f.FieldName);
                    }
                }
                return foreignKeys;
            }
        }

        /// <summary>
        /// Produces the suffix used in operation and procedure names: title-case, drop spaces, then
        /// force the first character to upper case. The name must be non-empty, because
        /// Substring(0, 1) needs at least one character.
        /// </summary>
        public string FieldAsProcedureLogic(string fieldName)
        {
            string temp = fieldName.ToTitleCase();
            temp = temp.Replace(" ", "");
            string res = temp;
            string firstChar = res.Substring(0, 1).ToUpper();
            if (res.Length > 1)
                firstChar += res.Substring(1, res.Length - 1);

            return firstChar;
        }
        #endregion

        /// <summary>
        /// Any property change on any operation, not just Selected, is reported here as a
        /// "Selected" change, so listeners re-read the combined state.
        /// </summary>
        private void DataObjectOperation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChangedEvent != null)
                PropertyChangedEvent(this, new PropertyChangedEventArgs("Selected"));
        }


        public bool Selected
        {
            // Reads true while locked, or when any operation is selected, even if _selected itself
            // is false. Needs the operations to be loaded.
            get
            {
                if (_selectionLock > 0)
                    return true;
                foreach (IDataObjectOperation op in _operations)
                {
                    if (op.Selected)
                        return true;
                }

                return _selected;
            }
            set
            {
                // Propagates only on a real change of the object's own flag. Each operation's
                // change also fires the handler above, so listeners may see several "Selected"
                // notifications for one set.
                if (_selected != value)
                {
                    _selected = value;
                    foreach (IDataObjectOperation op in _operations)
                    {

                        op.Selected = value;
                    }
                    if (PropertyChangedEvent != null)
                        PropertyChangedEvent(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        /// <summary>
        /// Locks can nest. Every call locks all operations and raises "IsLocked", and Operations
        /// throws if they are not loaded yet.
        /// </summary>
        public void LockSelection()
        {
            _selectionLock++;
            foreach (IDataObjectOperation op in Operations)
            {
                op.IsLocked = true;
            }
            if (PropertyChangedEvent != null)
                PropertyChangedEvent(this, new PropertyChangedEventArgs("IsLocked"));
        }

        /// <summary>
        /// Operations are unlocked only when the counter returns to zero, so the calls must be
        /// paired with LockSelection.
        /// </summary>
        public void UnlockSelection()
        {
            _selectionLock--;
            if (!IsLocked)
            {

                foreach (IDataObjectOperation op in Operations)
                {
                    op.IsLocked = false;
                }
            }
            if (PropertyChangedEvent != null)
                PropertyChangedEvent(this, new PropertyChangedEventArgs("IsLocked"));
        }

        public bool IsLocked
        {
            get { return _selectionLock > 0; }
        }

        /// <summary>
        /// Prefixes are comma-separated, trimmed, matched case-insensitively and stripped one after
        /// another in list order. For example, "tbl_, t" on "tbl_tOrder" removes "tbl_" to give
        /// "tOrder", then "t" to give "Order". Finally the name is title-cased and its spaces and
        /// underscores are removed.
        /// </summary>
        private string GetStrippedEntityName(string name, string prefixesToIgnore)
        {
            var temp = name;
            prefixesToIgnore = string.IsNullOrEmpty(prefixesToIgnore) ? "" : prefixesToIgnore;

            string nameToIgnore;
            foreach (string ignore in prefixesToIgnore.Split(','))
            {
                nameToIgnore = ignore.Trim();
                if (!string.IsNullOrEmpty(nameToIgnore) && temp.StartsWith(nameToIgnore, StringComparison.InvariantCultureIgnoreCase))
                    temp = temp.Substring(nameToIgnore.Length, temp.Length - nameToIgnore.Length);
            }

            temp = temp.ToTitleCase().Replace(" ", string.Empty).Replace("_", string.Empty);

            return temp;
        }
    }
}
