/*
 * Models one operation that is bound to the UI. Field lookups search InputFields, then
 * OutputFields, then SelectFields, and return the first match or null. Selected combines the
 * user's choice with the lock. Changing IsLocked raises notifications for both properties so that
 * bound views show the new effective selection.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValtaTo.DataSources.Common
{
    /// <summary>
    /// One generated operation of a data object: its procedure and its input, output and select
    /// fields. Outputs that are also inputs are passed both ways.
    /// </summary>
    public sealed class DataObjectOperation : INotifyPropertyChanged, IDataObjectOperation
    {
        private bool _selected;
        private bool _isLocked;

        /// <summary>
        /// All three lists start empty, and callers fill them through the getters because their
        /// setters are private.
        /// </summary>
        public DataObjectOperation(string schemaName, string operationName, Enums.OperationTypeCode operationTypeCode, string description, string procedureName, bool selected)
        {
            SchemaName = schemaName;
            OperationName = operationName;
            OperationTypeCode = operationTypeCode;
            Description = description;
            ProcedureName = procedureName;
            _selected = selected;
            InputFields = new List<IEntityField>();
            OutputFields = new List<IEntityField>();
            SelectFields = new List<IEntityField>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These two lookups search only OutputFields and compare names exactly, with case, unlike
        /// GetFieldByFieldName.
        /// </summary>
        public IEntityField GetErrorCodeField() { return OutputFields.Find(f => f.FieldName == "ErrorCode"); }
        public IEntityField GetErrorMsgField() { return OutputFields.Find(f => f.FieldName == "ErrorMsg"); }
        public IEntityField GetIdentityField() { return FindField(f => f.IsIdentity); }

        /// <summary>
        /// Also finds the fields the writers add for a while (concurrency, criteria clauses).
        /// </summary>
        public IEntityField GetFieldByFieldName(string fieldName)
        {
            return FindField(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        private IEntityField FindField(Predicate<IEntityField> match)
        {
            // Because of this order, a field held in both InputFields and OutputFields is returned
            // from InputFields.
            return InputFields.Find(match) ?? OutputFields.Find(match) ?? SelectFields.Find(match);
        }

        public string SchemaName { get; set; }
        public string OperationName { get; set; }
        public string ProcedureName { get; set; }
        public Enums.OperationTypeCode OperationTypeCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// For example, "Insert order" and "usp_Order_Insert" give "Insert order
        /// (usp_Order_Insert)". A null part concatenates as empty.
        /// </summary>
        public string ExtendedDescription { get { return Description + " (" + ProcedureName + ")"; } }

        /// <summary>A locked operation (its business object is selected) reads as selected, like its data object.</summary>
        public bool Selected
        {
            get { return _selected || _isLocked; }
            // The setter stores only the user's own choice, so while the operation is locked the
            // getter still returns true after Selected is set to false.
            set { if (_selected != value) { _selected = value; RaisePropertyChanged("Selected"); } }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { if (_isLocked != value) { _isLocked = value; RaisePropertyChanged("IsLocked"); RaisePropertyChanged("Selected"); } }
        }

        public List<IEntityField> InputFields { get; private set; }
        public List<IEntityField> OutputFields { get; private set; }
        public List<IEntityField> SelectFields { get; private set; }

        public List<IEntityField> ExclusivelyInputFields
        {
            // Contains uses the field's Equals, which is reference equality unless the field type
            // overrides it. A new list is built on each read.
            get { return InputFields.FindAll(f => !OutputFields.Contains(f)); }
        }

        private void RaisePropertyChanged(string name)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
