/*
 * Builds predicates for List.Find and FindAll, matching schema objects, business objects and
 * fields by name.
 */
using ValtaTo.Interfaces;
using System;

namespace ValtaTo.DataSources.Common
{
    public static class SearchPredicates
    {
        public static Predicate<ISchemaObject> SchemaObjectByDbSchemaAndEntityName(string schemaName, string entityName)
        {
            // The == comparison on strings is ordinal and case-sensitive.
            return so => so.SchemaName == schemaName && so.EntityName == entityName;
        }

        public static Predicate<IBusinessObject> BusinessObjectByDbSchemaAndEntityName(string schemaName, string entityName)
        {
            // Reads bo.DataObject.Entity on every test, so a business object with a null
            // DataObject or Entity throws NullReferenceException.
            return bo => bo.DataObject.Entity.EntitySchemaName == schemaName && bo.DataObject.Entity.EntityName == entityName;
        }

        public static Predicate<IBusinessObject> BusinessObjectByClassName(string className)
        {
            return bo => bo.ClassName == className;
        }

        public static Predicate<IEntityField> EntityFieldByFieldName(string fieldName)
        {
            return f => f.FieldName == fieldName;
        }
    }
}
