/*
 * Holds a table or view's schema, name, type and field list, and SchemaName repeats
 * EntitySchemaName for IEntity.
 */
using ValtaTo.Interfaces;
using System.Collections.Generic;

namespace ValtaTo.DataSources.Common
{
    /// <summary>
    /// A table or view read from the database, with its fields.
    /// </summary>
    public sealed class DbEntity : IEntity
    {
        public DbEntity(string schemaName, string entityName, string entityType)
        {
            EntitySchemaName = schemaName;
            EntityName = entityName;
            EntityType = entityType;
        }

        public string EntitySchemaName { get; set; }
        public string EntityName { get; set; }
        public string EntityType { get; set; }
        /// <summary>
        /// Fields is not set by the constructor, so it stays null until a caller assigns a list.
        /// </summary>
        public List<IEntityField> Fields { get; set; }

        public string SchemaName
        {
            get { return EntitySchemaName; }
        }
    }
}
