/*
 * Plain holder for the parent entity a foreign key points to: its names, key field and the fields
 * used to display its rows.
 */
using ValtaTo.Interfaces;
using System.Collections.Generic;

namespace ValtaTo.DataSources.Common
{
    /// <summary>
    /// The parent side of a foreign key field.
    /// </summary>
    public sealed class ForeignKeyReference : IForeignKeyReference
    {
        public string PrimaryKeyEntityName { get; set; }
        public string PrimaryKeyStrippedEntityName { get; set; }
        public string PrimaryKeyParameterName { get; set; }
        public string PrimaryKeyField { get; set; }
        public string PrimaryKeyDisplayField { get; set; }
        public string PrimaryKeyDescription { get; set; }
        public string PrimaryKeyBusinessClassName { get; set; }

        /// <summary>
        /// The list is created once and has no setter, so callers add to it in place. The interface
        /// member exposes the same instance as an IEnumerable.
        /// </summary>
        public List<string> DisplayTextFields { get; } = new List<string>();
        IEnumerable<string> IForeignKeyReference.DisplayTextFields { get { return DisplayTextFields; } }
    }
}
