/*
 * Describes one named entity within a schema, with its type text and a selection flag that a list
 * view can bind to. Only Selected raises PropertyChanged, and only when its value actually
 * changes; the name and type setters store their values silently. SchemaAndEntityName builds a
 * dotted qualified name from the two name fields.
 */
using ValtaTo.Interfaces;
using System.ComponentModel;

namespace ValtaTo.DataSources.Common
{
    public sealed class SchemaObject : INotifyPropertyChanged, ISchemaObject
    {
        #region Private variables
        private string _schemaName;
        private string _entityName;
        private string _entityType;
        private bool _selected;
        #endregion Private variables

        #region INotify Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotify Members

        #region Constructors
        /// <summary>
        /// Leaves every field at its default, with null names and Selected false, until the
        /// properties are set.
        /// </summary>
        public SchemaObject()
        {
        }

        public SchemaObject(string schemaName, string entityName, string entityType, bool selected)
        {
            _schemaName = schemaName;
            _entityName = entityName;
            _entityType = entityType;
            _selected = selected;
        }

        #endregion Constructors

        #region Public properties

        public string SchemaName
        {
            get { return _schemaName; }
            set
            {
                _schemaName = value;
            }
        }

        public string EntityName
        {
            get { return _entityName; }
            set
            {
                _entityName = value;
            }
        }

        public string SchemaAndEntityName
        {
            get
            {
                // Example: schema "dbo" and entity "Users" give "dbo.Users"; a null or empty
                // schema gives just "Users" with no leading dot.
                string tmp = "";
                if (!string.IsNullOrEmpty(_schemaName))
                    tmp = _schemaName + ".";
                tmp = tmp + _entityName;

                return tmp;
            }
        }

        public string EntityType
        {
            get { return _entityType; }
            set
            {
                _entityType = value;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Skipping unchanged values means listeners are not triggered when the same
                // selection state is written again.
                if (_selected != value)
                {
                    _selected = value;
                    if (this.PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        #endregion Public properties
    }
}
