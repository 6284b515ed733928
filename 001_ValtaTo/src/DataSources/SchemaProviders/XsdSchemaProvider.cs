using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.DataSources.SchemaProviders
{
    public sealed class XsdSchemaProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XsdSchemaProvider"/> class.
        /// </summary>
        public XsdSchemaProvider()
        {
        }

        /// <summary>
        /// Get list of schema objects (e.g. Elements, Types) found within one or more schema used by the project.
        /// </summary>
        /// <param name="ss">An already valid Xsd SchemaSet.</param>
        /// <returns>A list of schema objects als found in your schema.</returns>
        public static ObservableCollection<ISchemaObject> GetSchemaObjects(XmlSchemaSet ss)
        {
            ObservableCollection<ISchemaObject> result = new ObservableCollection<ISchemaObject>();

            // Results follow the order of Schemas(), with each schema's types before its elements.
            // A type therefore claims a shared name before an element does.
            foreach (XmlSchema Schema in ss.Schemas())
            {
                // get all complex types in current schema
                foreach (XmlSchemaType schemaType in Schema.SchemaTypes.Values)
                {
                    // Simple types are never listed.
                    if (schemaType is XmlSchemaComplexType)
                    {
                        Populate(ref result, schemaType);
                    }
                }
                // get all elements in current schema
                foreach (XmlSchemaElement xmlSchemaElement in Schema.Elements.Values)
                {
                    // only get them if they are not ref             
                    if (xmlSchemaElement.RefName.IsEmpty)
                    {
                        // ElementSchemaType is set only by compilation, so an uncompiled set gives
                        // null here and the element is skipped.
                        XmlSchemaType st = xmlSchemaElement.ElementSchemaType;
                        if (st is XmlSchemaComplexType)
                        {
                            Populate(ref result, xmlSchemaElement);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Populate schema information and add it to the end of Schema array. 
        /// </summary>
        /// <param name="schemaArray">Array of schemas. New schema will be added to the end of this array.</param>
        /// <param name="xmlSchemaAttribute">and xml schema attribute</param>
        private static void Populate(ref ObservableCollection<ISchemaObject> schemaArray, XmlSchemaAttribute xmlSchemaAttribute)
        {
            // Names are matched by local name only, ordinal and case-sensitive. The same name in
            // two namespaces keeps only the first entry. Each call copies and scans the whole
            // list.
            if (schemaArray.ToList().Find(c => c.EntityName == xmlSchemaAttribute.Name) != null) return;

            var schemaObject = new SchemaObject();

            schemaObject.EntityName = xmlSchemaAttribute.Name;

            schemaArray.Add(schemaObject);
        }

        /// <summary>
        /// Populate schema information and add it to the end of Schema array. 
        /// </summary>
        /// <param name="schemaArray">Array of schemas. New schema will be added to the end of this array.</param>
        /// <param name="schemaType">a type found in the xml schema.</param>
        private static void Populate(ref ObservableCollection<ISchemaObject> schemaArray, XmlSchemaType schemaType)
        {
            if (schemaArray.ToList().Find(c => c.EntityName == schemaType.Name) != null) return;

            var schemaObject = new SchemaObject();    
            schemaObject.EntityName = schemaType.Name;
            // Object.ToString gives the full class name, so this stores e.g.
            // "XmlSchemaComplexType".
            schemaObject.EntityType = schemaType.ToString().Replace("System.Xml.Schema.","");

            schemaArray.Add(schemaObject);
        }

        /// <summary>
        /// Populate schema information and add it to the end of Schema array. 
        /// </summary>
        /// <param name="schemaArray">Array of schemas. New schema will be added to the end of this array.</param>
        /// <param name="xmlSchemaElement">an xml schema element (e.g. ships-to</param>
        private static void Populate(ref ObservableCollection<ISchemaObject> schemaArray, XmlSchemaElement xmlSchemaElement)
        {
            // Skipped when its own name, or the name of its declared type, is already listed.
            if (schemaArray.ToList().Find(c => c.EntityName == xmlSchemaElement.Name || c.EntityName == xmlSchemaElement.SchemaTypeName.Name) != null) return;

            var schemaObject = new SchemaObject();

            schemaObject.EntityName = xmlSchemaElement.Name;
            schemaObject.EntityType = xmlSchemaElement.ElementSchemaType.ToString().Replace("System.Xml.Schema.", "");

            schemaArray.Add(schemaObject);
        }

        #region Schema set (XSD) 

        /// <summary>
        /// Gets the schema set.
        /// </summary>
        /// <param name="schemaFilePath">The schema file path.</param>
        /// <returns></returns>
        public static XmlSchemaSet GetSchemaSet(string schemaFilePath)
        {
            // set the current directory to the schema dir path
            FileInfo fi = new FileInfo(schemaFilePath);
            // XmlSchema.Read below gets a bare stream with no base URI, so relative schemaLocation
            // values of imports resolve against the current directory. This changes the directory
            // for the whole process and leaves it changed after return.
            Directory.SetCurrentDirectory(fi.DirectoryName);


            using (StreamReader sr = new StreamReader(schemaFilePath))
            {

                XmlSchemaSet schemaSet = new XmlSchemaSet();
                // The resolver lets Add and Compile load the imported and included schema files.
                schemaSet.XmlResolver = new XmlUrlResolver();

                // With a null validation handler, a malformed schema throws XmlSchemaException
                // instead of being reported through a callback.
                XmlSchema schema = XmlSchema.Read(sr, null);

                // Add also processes the imports, so Schemas() below already lists the imported
                // schemas.
                schemaSet.Add(schema);

                // Create array to hold the imported schemas
                ArrayList schemaArray = new ArrayList(schemaSet.Schemas());
                ArrayList removeSchemaList = new ArrayList();

                // Look for duplicate imports
                for (int i = 0; i < schemaArray.Count; i++)
                {
                    // Compare the value of the schemaLocation of the current schema (first schema in array)
                    if (((XmlSchema)schemaArray[i]).SourceUri == string.Empty)
                    {
                        // If the schemaLocation of the current schema is empty, add it to the removal list.
                        removeSchemaList.Add((XmlSchema)schemaArray[i]);
                    }
                    else
                    {
                        // Only later entries are compared, so the first schema with a given
                        // SourceUri stays out of the list. A URI seen three times adds the third
                        // copy twice, once for each earlier match.
                        for (int j = i + 1; j < schemaArray.Count; j++)
                        {
                            if (((XmlSchema)schemaArray[i]).SourceUri == ((XmlSchema)schemaArray[j]).SourceUri)
                            {
                                // If the value of the schemaLocation of the current schema matches the schemaLocation
                                // of other schemas in the array, add it to the removal list
                                removeSchemaList.Add((XmlSchema)schemaArray[j]);
                            }
                        }
                    }
                }

                // Compile the schema set
                schemaSet.Compile();

                sr.Close();

                return schemaSet;
            }
        }
        #endregion // Schema set (XSD)
    }
}
