/*
 * Generates C# source for WCF service implementation classes that wrap generated business objects,
 * writing them under the linked WCF project's Services folder. WriteWcfServiceObjects either
 * writes one combined service class for all data sources or one class per selected business
 * object. Each file is written in a fixed order: a header with using directives and an opening
 * namespace, a partial class declaration, one region of methods per business object, and then the
 * closing braces. Each region comes from helpers that walk the entity's fields and child
 * collections to emit lookup, persistence and collection methods that forward to the business
 * object class. Every written file is recorded in the caller's dependency list, and follow-up
 * instructions are appended to its to-do list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ValtaTo.Interfaces;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;

namespace ValtaTo.CodeWriters.CS
{
    /// <summary>
    /// Writes the WCF service layer as text: each generated method is a thin wrapper that builds or
    /// receives a business object and forwards to its instance or static members, so the output
    /// only compiles if those members exist under the names built here.
    /// </summary>
    public sealed class CsWriterWcfServiceObjects : CsWriterBase, IWriterWcfServiceObjects
    {
        private IWriterProjectFile _projectFileWriter;

        public CsWriterWcfServiceObjects(IWriterProjectFile projectFileWriter)
            : base()
        {
            _projectFileWriter = projectFileWriter;
        }

        /// <summary>
        /// Entry point. It reports progress through the delegate and appends to both ref lists
        /// rather than replacing them, so entries added earlier by other writers are kept. Only
        /// business objects whose Selected flag is set get methods.
        /// </summary>
        public void WriteWcfServiceObjects(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            #region Create the CS source files
            // The WCF linked-project settings supply the target folder, the namespace for the
            // generated code and the single-service choice; the cast throws if the settings object
            // returned for this type is not LinkedProjectSettingsWcf.
            LinkedProjectSettingsWcf linkedProject = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // Every generated file goes into a Services subfolder of the local project folder,
            // joined with backslashes, so a ProjectFolderLocal without a trailing separator still
            // yields a valid path.
            DirectoryInfo directoryInfo = new DirectoryInfo(linkedProject.ProjectFolderLocal + "\\Services\\");
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create(); //create the direcotry if it doesn't exist
            }

            string fileName;

            List<string> nameSpaces;
            // Single-service mode: one file named after WcfSingleServiceName holds the methods for
            // every selected business object of every data source.
            if (linkedProject.WcfSingleService)
            {
                reportResultLineDelegate(String.Format("Writing {0} WCF implementation class...", linkedProject.WcfSingleServiceName));

                fileName = linkedProject.ProjectFolderLocal + "\\Services\\" + linkedProject.WcfSingleServiceName + ".svc.cs";

                // Using directives are gathered from all data sources because the one class refers
                // to business objects from each of them; two sources that share a namespace
                // produce the same directive twice.
                nameSpaces = new List<string>();
                foreach (IDataSource dataSource in dataSources)
                {
                    nameSpaces.Add(dataSource.BOPreferences.ClassNamespace);
                }

                // The calls below must stay in this order: the header opens the namespace brace
                // and _startClassDeclaration opens the class brace, then _endClassDeclaration and
                // _writeFooter close them in reverse order.
                using (StreamEscapedWriter writer = new StreamEscapedWriter(fileName, false))
                {
                    _writeHeader(generalSettings, nameSpaces, writer);

                    _startClassDeclaration(linkedProject.WcfSingleServiceName, writer);

                    // The file and its class are written even when no business object is selected,
                    // which gives a class with an empty body.
                    foreach (IDataSource dataSource in dataSources)
                    {
                        foreach (BusinessObject bo in dataSource.BusinessObjectCollection)
                        {
                            if (bo.Selected)
                            {
                                _writeWcfImplementation(dataSource, bo, linkedProject.WcfSingleServiceName, writer);
                            }
                        }
                    }

                    _endClassDeclaration(writer);

                    _writeFooter(writer);

                    writer.Close();
                }

                // Records the generated file together with the same path minus its last three
                // characters, which strips ".cs"; for example "Services\Orders.svc.cs" pairs with
                // "Services\Orders.svc".
                arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(fileName, fileName.Substring(0, fileName.Length - 3)));

                reportResultLineDelegate("complete.\r\n");
            }
            else
            {
                // Per-class mode: each selected business object gets its own file and class named
                // after its class name plus "Svc". For example, class Order gives OrderSvc.svc.cs,
                // which declares OrderSvc.
                foreach (IDataSource dataSource in dataSources)
                {
                    foreach (BusinessObject bo in dataSource.BusinessObjectCollection)
                    {
                        if (bo.Selected)
                        {
                            reportResultLineDelegate(String.Format("Writing {0} WCF implementation class...", bo.ClassName));

                            fileName = linkedProject.ProjectFolderLocal + "\\Services\\" + bo.ClassName + "Svc.svc.cs";

                            using (StreamEscapedWriter writer = new StreamEscapedWriter(fileName, false))
                            {
                                // Only this object's data source namespace is imported, since the
                                // class wraps this one business object.
                                nameSpaces = new List<string>();
                                nameSpaces.Add(dataSource.BOPreferences.ClassNamespace);

                                _writeHeader(generalSettings, nameSpaces, writer);

                                _startClassDeclaration(bo.ClassName + "Svc", writer);

                                _writeWcfImplementation(dataSource, bo, bo.ClassName + "Svc", writer);

                                _endClassDeclaration(writer);

                                _writeFooter(writer);

                                writer.Close();
                            }

                            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(fileName, fileName.Substring(0, fileName.Length - 3)));

                            reportResultLineDelegate("complete.\r\n");
                        }
                    }
                }
            }

            #endregion

            #region Things to do!

            // Two reference reminders are added per data source, followed by one reminder to
            // include the new files, so n data sources give 2n + 1 messages in either mode.
            foreach (IDataSource dataSource in dataSources)
            {
                arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, String.Format("If the '{0}' data layer classes are defined in a separate project from the WCF service implementation classes, add the output (assembly/dll) of the data layer project as a reference in the WCF project", dataSource.DataSourceName)));
                arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, String.Format("If the '{0}' business layer classes are defined in a separate project from the WCF service implementation classes, add the output (assembly/dll) of the business layer project as a reference in the WCF project", dataSource.DataSourceName)));
            }

            arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, String.Format("Refresh the WCF project file list and include the newly generated WCF files in the project")));

            #endregion
        }

        /// <summary>
        /// This method writes the header of the class file. This includes the namespaces among other things
        /// </summary>
        /// <param name="generalSettings"></param>
        /// <param name="nameSpaces"></param>
        /// <param name="writer"></param>
        private void _writeHeader(IGeneralSettings generalSettings, IEnumerable<string> nameSpaces, StreamEscapedWriter writer)
        { 
            // Only the WCF project's namespace is read from these settings, for the namespace line
            // that wraps the generated class.
            LinkedProjectSettingsWcf linkedProject = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            _writeCsCompanyComment(writer);

            writer.WriteLine("using System;");
            writer.WriteLine("using System.Collections.Generic;");
            writer.WriteLine("using System.Runtime.Serialization;");
            writer.WriteLine("using System.ServiceModel;");
            writer.WriteLine("using System.Text;");
            // Each business-object namespace gets a using directive. When interface definitions
            // are generated it also gets one for its Interfaces sub-namespace, because the
            // collection wrappers then declare lists of the I-prefixed types.
            foreach (string nameSpace in nameSpaces)
            {
                writer.WriteLine(string.Format("using {0};", nameSpace));

                if (generalSettings.GenerateInterfaceDefinitions)
                {
                    writer.WriteLine(string.Format("using {0}.Interfaces;", nameSpace));
                }
            }
            writer.WriteLine("");
            writer.WriteLine(string.Format("namespace {0}", linkedProject.ProjectNamespace));
            // The namespace brace opened here stays open until _writeFooter writes the matching
            // closing brace.
            writer.WriteLine("{");
        }

        /// <summary>
        /// Closes the namespace opened by _writeHeader, so it has to be the last thing written to
        /// the file.
        /// </summary>
        private static void _writeFooter(StreamEscapedWriter writer)
        {
            writer.WriteLine("}");
        }

        private static void _startClassDeclaration(string className, StreamEscapedWriter writer)
        {
            writer.WriteLine(string.Format("\tpublic partial class {0} : I{0}", className));
            writer.WriteLine("\t{");
        }

        private static void _endClassDeclaration(StreamEscapedWriter writer)
        {
            writer.WriteLine("\t}");
        }

        private void _writeWcfImplementation(IDataSource dataSource, BusinessObject businessObject, string className, StreamEscapedWriter writer)
        {
            // Wraps all methods for one business object in a named region; in single-service mode
            // several such regions sit side by side in one class.
            writer.WriteLine(String.Format("\t\t#region {0} services", businessObject.ClassName));

            _writeWcfImplementationProperties(businessObject, writer);

            // The emitted methods appear in this order: the primary-key lookup, the unique-field
            // lookup, then the persistence and collection wrappers.
            _writeWcfImplementationConstructors(businessObject, writer);

            _writeMethodsForWriteAccess(businessObject, writer);

            _writeMethodsForReadAccess(dataSource, businessObject, writer);
            
            writer.WriteLine("");
            writer.WriteLine("\t\t#endregion");
            writer.WriteLine("");
        }

        private static void _writeWcfImplementationProperties(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            
        }

        /// <summary>
        /// Emits Get{Entity}(keys), which builds the business object through its primary-key
        /// constructor. Nothing is written for an entity that has no primary-key field.
        /// </summary>
        private void _writeWcfImplementationConstructors(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            string parameters = "";
            string fieldsPrimaryKey = "";
            // Builds two lists in field order: typed parameters for the signature and bare names
            // for the constructor call. For example, two key fields give "T1 a, T2 b" and "a, b",
            // where each name comes from CsParameterName.
            foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    // The separator is added only once the list already holds an entry, so neither
                    // list starts with a comma.
                    parameters += (parameters == "") ? "" : ", ";
                    parameters += field.CsVariableDataType + " " + CsParameterName(field.FieldName);

                    fieldsPrimaryKey += (fieldsPrimaryKey == "") ? "" : ", ";
                    fieldsPrimaryKey += CsParameterName(field.FieldName);
                }
            }

            // An empty parameter list means no field is a primary key, so there is nothing to look
            // up by.
            if (parameters == "")
            {
                return;
            }

            #region The constructor method for instantiating an object that is named by a primary key
            _startWritingMethodDescription(writer, "Constructor", "Constructor using primary key(s)", "void", parameters);
            writer.WriteLine(string.Format("\t\tpublic virtual {1} Get{0}({2})", businessObject.DataObject.StrippedEntityName, businessObject.ClassName, parameters));
            writer.WriteLine("\t\t{");
            // The generated local starts as null and the generated catch block is empty, so a
            // construction that throws NullReferenceException makes the service method return null
            // instead of passing the exception on.
            writer.WriteLine(string.Format("\t\t\t{0} {1} = null;", businessObject.ClassName, businessObject.ParameterName));
            writer.WriteLine(string.Format("\t\t\ttry"));
            // Doubled braces in these format strings are escapes that print single literal braces
            // in the output.
            writer.WriteLine(string.Format("\t\t\t{{ \t{0} = new {1}({2});\t}}", businessObject.ParameterName, businessObject.ClassName, fieldsPrimaryKey));
            writer.WriteLine(string.Format("\t\t\t/*this exception occurs when the business object constructor fails/cannot be instantiatiated, "));
            writer.WriteLine(string.Format("\t\t\t* ie the primary/unique key passed in is not valid*/"));
            writer.WriteLine(string.Format("\t\t\tcatch(NullReferenceException)"));
            writer.WriteLine(string.Format("\t\t\t{{ \t\t}}"));
            writer.WriteLine(string.Format("\t\t\treturn {0};", businessObject.ParameterName));
            writer.WriteLine("\t\t}");
            writer.WriteLine("");
            #endregion
        }

        /// <summary>
        /// Emits Get{Entity}By...(fields), which builds the business object from its
        /// unique-constraint fields in the same try/catch form as the primary-key lookup.
        /// </summary>
        private void _writeMethodsForWriteAccess(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            int count = 0;
            string parameters = "";
            string paramCommaSeparated = "";
            string fieldDataType = "";
            string dataTypeOfPrimaryKey = "";
            IEntityField uniqueField = null;

            // Every unique-constraint field is added to the signature and argument lists, and its
            // type is appended with no separator to fieldDataType. When several fields are primary
            // keys, the type of the last one is kept.
            foreach (IEntityField entityField in businessObject.DataObject.Entity.Fields)
            {
                if (entityField.HasUniqueConstraint)
                {
                    parameters += (parameters == "") ? "" : ", ";
                    parameters += entityField.CsVariableDataType + " " + CsParameterName(entityField.FieldName);

                    paramCommaSeparated += (paramCommaSeparated == "") ? "" : ", ";
                    paramCommaSeparated += CsParameterName(entityField.FieldName);

                    fieldDataType += entityField.CsVariableDataType;
                    uniqueField = entityField;

                    count++;
                }

                if (entityField.IsPrimaryKey)
                {
                    dataTypeOfPrimaryKey = entityField.CsVariableDataType;
                }
            }

            if (uniqueField == null)
            {
                return;
            }

            // The comparison uses the joined unique types. A key of type int with one unique int
            // field matches, so no method is written. Two unique int fields give "intint" and
            // still produce a method. An entity with no primary key leaves dataTypeOfPrimaryKey
            // empty, so any unique field produces a method.
            if (dataTypeOfPrimaryKey == fieldDataType)
            {
                return; // (primary key is written in the object when the primary key type and unique key type is the same)
            }

            _startWritingMethodDescription(writer, "Constructor", "Constructor using unique field(s)", "void", uniqueField.FieldName);
            // The name suffix is the field's property name when there is exactly one unique field,
            // for example GetOrderByCode, and "UniqueFields" when there are several.
            writer.WriteLine(string.Format("\t\tpublic virtual {1} Get{0}By{3}({2})", businessObject.DataObject.StrippedEntityName, businessObject.ClassName, parameters, count > 1 ? "UniqueFields" : CsPropertyName(uniqueField.FieldName)));
            writer.WriteLine("\t\t{");
            writer.WriteLine(string.Format("\t\t\t{0} {1} = null;", businessObject.ClassName, businessObject.ParameterName));
            writer.WriteLine(string.Format("\t\t\ttry"));
            writer.WriteLine(string.Format("\t\t\t{{ \t{0} = new {1}({2});\t}}", businessObject.ParameterName, businessObject.ClassName, paramCommaSeparated));
            writer.WriteLine(string.Format("\t\t\t/*this exception occurs when the business object constructor fails/cannot be instantiatiated, "));
            writer.WriteLine(string.Format("\t\t\t* ie the primary/unique key passed in is not valid*/"));
            writer.WriteLine(string.Format("\t\t\tcatch(NullReferenceException)"));
            writer.WriteLine(string.Format("\t\t\t{{ \t\t}}"));
            writer.WriteLine(string.Format("\t\t\treturn {0};", businessObject.ParameterName));
            writer.WriteLine("\t\t}");
        }

        /// <summary>
        /// Writes the persistence wrappers, the type-level collection wrappers, and Add and
        /// DeleteAll wrappers for each selected child collection.
        /// </summary>
        private void _writeMethodsForReadAccess(IDataSource dataSource, BusinessObject businessObject, StreamEscapedWriter writer)
        {
            #region Write the aspects of persistance eg. SaveNew, Update, Delete

            // Entities whose type is exactly "VIEW" (a case-sensitive comparison) get no SaveNew,
            // Update or Delete, only the read and collection methods.
            if (businessObject.DataObject.Entity.EntityType != "VIEW")
            {
                _writeMethodForRead_SaveNew(businessObject, writer);

                _writeMethodForRead_Update(businessObject, writer);

                _writeMethodForRead_Delete(businessObject, writer);
            }

            #endregion

            #region Methods that return read objects eg. Collections

            _writeMethodForRead_Collection(dataSource, businessObject, writer);

            IBusinessObject childBusinessObject;
            string collectionName, parameterName;
            // Only child collections marked Selected get Add and DeleteAll wrappers.
            foreach (CollectionObject item in businessObject.EntityCollections)
            {
                if (item.Selected)
                {
                    childBusinessObject = item.BusinessObject;

                    // When a collection holds objects of the parent's own class, the foreign key's
                    // property name is placed before the name. This keeps several self-references
                    // distinct from each other and from the parent's own names.
                    collectionName = (childBusinessObject.ClassName == businessObject.ClassName) ? CsPropertyName(item.ForeignKeyField.FieldName) + childBusinessObject.DataObject.StrippedEntityName : childBusinessObject.DataObject.StrippedEntityName;
                    // In that self-referencing case the child parameter name is the lowercased
                    // class prefix plus the collection name. Without this, the child's
                    // ParameterName would equal the parent's, and the generated Add signature
                    // would declare the same parameter twice.
                    parameterName = (childBusinessObject.ClassName == businessObject.ClassName) ? dataSource.BOPreferences.ClassPrefix.ToLower() + CsPropertyName(item.ForeignKeyField.FieldName) + childBusinessObject.DataObject.StrippedEntityName : childBusinessObject.ParameterName;

                    #region Collection Add method eg. AddUserRoleToUser

                    _startWritingMethodDescription(writer, String.Format("Add{0}To{1}", collectionName, businessObject.DataObject.StrippedEntityName), String.Format("This method persists a {0} object to the database collection", childBusinessObject.ClassName), "void", childBusinessObject.ClassName);
                    // Format indices are out of order: {0} and {1} are the parent type and
                    // parameter, {3} and {4} the child, {2} the collection name and {5} the parent
                    // entity name. The generated method calls the parent's Add{collection} with
                    // the child.
                    writer.WriteLine(String.Format("\t\tpublic virtual void Add{2}To{5}({0} {1}, {3} {4})", businessObject.ClassName, businessObject.ParameterName, collectionName, childBusinessObject.ClassName, parameterName, businessObject.DataObject.StrippedEntityName));
                    writer.WriteLine("\t\t{");
                    writer.WriteLine(String.Format("\t\t\t{0}.Add{1}({2});", businessObject.ParameterName, collectionName, parameterName));
                    writer.WriteLine("\t\t}");
                    writer.WriteLine("\t\t");

                    #endregion

                    #region Collection DeleteAll method eg. DeleteAllUserRoleFromUser()

                    _startWritingMethodDescription(writer, String.Format("DeleteAll{0}From{1}", collectionName, businessObject.DataObject.StrippedEntityName), String.Format("This method deletes all {0} objects from its collection", childBusinessObject.ClassName), "void", "");
                    writer.WriteLine(String.Format("\t\tpublic virtual void DeleteAll{2}From{3}({0} {1})", businessObject.ClassName, businessObject.ParameterName, collectionName, businessObject.DataObject.StrippedEntityName));
                    writer.WriteLine("\t\t{");
                    // DeleteAll only forwards to the parent instance's DeleteAll{collection}();
                    // the generated method takes no child argument.
                    writer.WriteLine(String.Format("\t\t\t{0}.DeleteAll{1}();", businessObject.ParameterName, collectionName));
                    writer.WriteLine("\t\t}");
                    writer.WriteLine("");

                    writer.WriteLine("\t\t");

                    #endregion
                }
            }

            #endregion
        }

        /// <summary>
        /// Emits Delete{Entity}(keys), which builds the object through its primary-key constructor
        /// and then calls Delete on it, using the same field-order lists as the primary-key lookup.
        /// </summary>
        private void _writeMethodForRead_Delete(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            string parameters = "";
            string paramsCommaSeparated = "";
            foreach (IEntityField entityField in businessObject.DataObject.Entity.Fields)
            {
                if (entityField.IsPrimaryKey)
                {
                    parameters += (parameters == "") ? "" : ", ";
                    parameters += entityField.CsVariableDataType + " " + CsParameterName(entityField.FieldName);

                    paramsCommaSeparated += (paramsCommaSeparated == "") ? "" : ", ";
                    paramsCommaSeparated += CsParameterName(entityField.FieldName);
                }
            }

            // Without a primary-key field no object can be built from keys, so no Delete method is
            // written.
            if (parameters == "")
            {
                return;
            }

            _startWritingMethodDescription(writer, "Delete", String.Format("This method deletes one {0} record from the store", businessObject.DataObject.StrippedEntityName), "void", "");
            writer.WriteLine(String.Format("\t\tpublic virtual void Delete{0}({1})", businessObject.DataObject.StrippedEntityName, parameters));
            writer.WriteLine("\t\t{");
            writer.WriteLine(String.Format("\t\t\t{0} {1} = new {0}({2});", businessObject.ClassName, businessObject.ParameterName, paramsCommaSeparated));
            writer.WriteLine(String.Format("\t\t\t{0}.Delete();", businessObject.ParameterName));
            writer.WriteLine("\t\t}");
            writer.WriteLine("");
        }

        /// <summary>
        /// Writes Update{Entity} only when the entity has at least one primary-key field and at
        /// least one other field; an entity made only of key fields, or with no key field, gets no
        /// Update method.
        /// </summary>
        private static void _writeMethodForRead_Update(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            bool primaryKeyPresent = false;
            bool updatableFields = false;
            foreach (IEntityField entityField in businessObject.DataObject.Entity.Fields)
            {
                if (entityField.IsPrimaryKey)
                {
                    primaryKeyPresent = true;
                }
                else
                {
                    updatableFields = true;
                }
            }

            if (primaryKeyPresent)
            {
                if (updatableFields)
                {
                    _startWritingMethodDescription(writer, "Update", String.Format("This method updates one {0} record in the store", businessObject.DataObject.StrippedEntityName), "void", businessObject.ClassName);
                    writer.WriteLine(String.Format("\t\tpublic virtual void Update{0}({1} {2})", businessObject.DataObject.StrippedEntityName, businessObject.ClassName, businessObject.ParameterName));
                    writer.WriteLine("\t\t{");
                    writer.WriteLine(String.Format("\t\t\t{0}.Update();", businessObject.ParameterName));
                    writer.WriteLine("\t\t}");
                    writer.WriteLine("");
                }
            }
        }

        /// <summary>
        /// SaveNew is written for every non-view entity without any field checks; it forwards the
        /// received object to its own SaveNew.
        /// </summary>
        private static void _writeMethodForRead_SaveNew(BusinessObject businessObject, StreamEscapedWriter writer)
        {
            _startWritingMethodDescription(writer, "SaveNew", String.Format("This method persists a new {0} record to the store", businessObject.DataObject.StrippedEntityName), "void", "");
            writer.WriteLine(String.Format("\t\tpublic virtual void SaveNew{0}({1} {2})", businessObject.DataObject.StrippedEntityName, businessObject.ClassName, businessObject.ParameterName));
            writer.WriteLine("\t\t{");
            writer.WriteLine(String.Format("\t\t\t{0}.SaveNew();", businessObject.ParameterName));
            writer.WriteLine("\t\t}");
            writer.WriteLine("");
        }

        /// <summary>
        /// Emits four type-level wrappers that call static members of the business class
        /// (collection, count, search, search count), then one child-collection reader per selected
        /// collection.
        /// </summary>
        private static void _writeMethodForRead_Collection(IDataSource dataSource, BusinessObject businessObject, StreamEscapedWriter writer)
        {
            string s = (dataSource.GeneralSettings.GenerateInterfaceDefinitions) ? "I" : "";

            _startWritingMethodDescription(writer, String.Format("{0}Collection", businessObject.ClassName), String.Format("This method returns the population of {0} objects", businessObject.ClassName), String.Format("IList[{0}]", businessObject.ClassName), businessObject.ClassName);
            writer.WriteLine(String.Format("\t\tpublic virtual IList<{0}> {1}Collection()", businessObject.ClassName, businessObject.DataObject.StrippedEntityName));
            writer.WriteLine("\t\t{");

            // With interfaces on, the generated code receives the list as the I-prefixed type and
            // copies it into a new list of the concrete class, casting each item. For class X and
            // entity Y it writes "IList<IX> iXCollection = X.YCollection();" and then a loop
            // adding (X)iX.
            if (dataSource.GeneralSettings.GenerateInterfaceDefinitions)
            {
                writer.WriteLine(String.Format("\t\t\tIList<{0}> i{1}Collection = {1}.{2}Collection();", s + businessObject.ClassName, businessObject.ClassName, businessObject.DataObject.StrippedEntityName));
                writer.WriteLine(String.Format("\t\t\tIList<{0}> {1}Collection = new List<{0}>();", businessObject.ClassName, businessObject.ParameterName));
                writer.WriteLine(String.Format("\t\t\tforeach({0} i{0} in i{0}Collection)", businessObject.ClassName));
                writer.WriteLine(String.Format("\t\t\t\t{0}Collection.Add(({1})i{1});", businessObject.ParameterName, businessObject.ClassName));
                writer.WriteLine(String.Format("\t\t\treturn {0}Collection;", businessObject.ParameterName));
            }
            else
            {
                writer.WriteLine(String.Format("\t\t\treturn {0}.{1}Collection();", businessObject.ClassName, businessObject.DataObject.StrippedEntityName));
            }
            writer.WriteLine("\t\t}");
            writer.WriteLine("\t\t");

            // The count wrapper always forwards directly, since an Int32 result needs no list
            // conversion.
            _startWritingMethodDescription(writer, String.Format("{0}CollectionCount", businessObject.ClassName), String.Format("This method returns a count of the population of {0} objects", businessObject.ClassName), String.Format("Int32"), businessObject.ClassName);
            writer.WriteLine(String.Format("\t\tpublic virtual Int32 {0}CollectionCount()", businessObject.DataObject.StrippedEntityName));
            writer.WriteLine("\t\t{");
            writer.WriteLine(String.Format("\t\t\treturn {0}.{1}CollectionCount();", businessObject.ClassName, businessObject.DataObject.StrippedEntityName));
            writer.WriteLine("\t\t}");
            writer.WriteLine("\t\t");

            // The search methods take a business object filled with the search values and pass it
            // unchanged to the static search member.
            _startWritingMethodDescription(writer, String.Format("{0}CollectionFromSearchFields", businessObject.ClassName), String.Format("This method returns a collection of {0} objects, based on search fields", businessObject.ClassName), String.Format("IList[{0}]", businessObject.ClassName), businessObject.ClassName);
            writer.WriteLine(String.Format("\t\tpublic virtual IList<{0}> {1}CollectionFromSearchFields({0} {2})", businessObject.ClassName, businessObject.DataObject.StrippedEntityName, businessObject.ParameterName));
            writer.WriteLine("\t\t{");
            if (dataSource.GeneralSettings.GenerateInterfaceDefinitions)
            {
                writer.WriteLine(String.Format("\t\t\tIList<{0}> i{1}Collection = {1}.{2}CollectionFromSearchFields({3});", s + businessObject.ClassName, businessObject.ClassName, businessObject.DataObject.StrippedEntityName, businessObject.ParameterName));
                writer.WriteLine(String.Format("\t\t\tIList<{0}> {1}Collection = new List<{0}>();", businessObject.ClassName, businessObject.ParameterName));
                writer.WriteLine(String.Format("\t\t\tforeach({0} i{0} in i{0}Collection)", businessObject.ClassName));
                writer.WriteLine(String.Format("\t\t\t\t{0}Collection.Add(({1})i{1});", businessObject.ParameterName, businessObject.ClassName));
                writer.WriteLine(String.Format("\t\t\treturn {0}Collection;", businessObject.ParameterName));
            }
            else
            {
                writer.WriteLine(String.Format("\t\t\treturn {0}.{1}CollectionFromSearchFields({2});", businessObject.ClassName, businessObject.DataObject.StrippedEntityName, businessObject.ParameterName));
            }
            writer.WriteLine("\t\t}");
            writer.WriteLine("\t\t");

            _startWritingMethodDescription(writer, String.Format("{0}CollectionFromSearchFieldsCount", businessObject.ClassName), String.Format("This method returns a count of its collection of {0} objects, based on search fields", businessObject.ClassName), String.Format("Int32"), businessObject.ClassName);
            writer.WriteLine(String.Format("\t\tpublic virtual Int32 {1}CollectionFromSearchFieldsCount({0} {2})", businessObject.ClassName, businessObject.DataObject.StrippedEntityName, businessObject.ParameterName));
            writer.WriteLine("\t\t{");
            writer.WriteLine(String.Format("\t\t\treturn {0}.{1}CollectionFromSearchFieldsCount({2});", businessObject.ClassName, businessObject.DataObject.StrippedEntityName, businessObject.ParameterName));
            writer.WriteLine("\t\t}");
            writer.WriteLine("\t\t");

            IBusinessObject childBusinessObject;
            string collectionName;
            foreach (CollectionObject item in businessObject.EntityCollections)
            {
                if (item.Selected)
                {
                    childBusinessObject = item.BusinessObject;

                    // Uses the same naming rule as the Add and DeleteAll wrappers, so a collection
                    // gets the same name in every generated method.
                    collectionName = (childBusinessObject.ClassName == businessObject.ClassName) ? CsPropertyName(item.ForeignKeyField.FieldName) + childBusinessObject.DataObject.StrippedEntityName : childBusinessObject.DataObject.StrippedEntityName;

                    _startWritingMethodDescription(writer, String.Format("{0}_{1}Collection", businessObject.DataObject.StrippedEntityName, collectionName), String.Format("This method returns its collection of {0} objects", childBusinessObject.ClassName), String.Format("IList[{0}]", childBusinessObject.ClassName), businessObject.ClassName);
                    writer.WriteLine(String.Format("\t\tpublic virtual IList<{0}> {1}_{2}Collection({3} {4})", childBusinessObject.ClassName, businessObject.DataObject.StrippedEntityName, collectionName, businessObject.ClassName, businessObject.ParameterName));
                    writer.WriteLine("\t\t{");
                    if (dataSource.GeneralSettings.GenerateInterfaceDefinitions)
                    {
                        // Child collections are read from the parent instance rather than a static
                        // member, with the same cast-and-copy step when interfaces are generated.
                        writer.WriteLine(String.Format("\t\t\tIList<{0}> i{1}Collection = {2}.{3}Collection();", s+ childBusinessObject.ClassName, childBusinessObject.ClassName, businessObject.ParameterName, collectionName));
                        writer.WriteLine(String.Format("\t\t\tIList<{0}> {1}Collection = new List<{0}>();", childBusinessObject.ClassName, childBusinessObject.ParameterName));
                        writer.WriteLine(String.Format("\t\t\tforeach({0} i{0} in i{0}Collection)", childBusinessObject.ClassName));
                        writer.WriteLine(String.Format("\t\t\t\t{0}Collection.Add(({1})i{1});", childBusinessObject.ParameterName, childBusinessObject.ClassName));
                        writer.WriteLine(String.Format("\t\t\treturn {0}Collection;", childBusinessObject.ParameterName));
                    }
                    else
                    {
                        writer.WriteLine(String.Format("\t\t\treturn {0}.{1}Collection();", businessObject.ParameterName, collectionName));
                    }
                    writer.WriteLine("\t\t}");
                    writer.WriteLine("\t\t");
                }
            }
        }

        /// <summary>
        /// Writes a block of /// comment lines before each generated method, holding its name,
        /// summary, return type and parameter text, indented to member level. Return types are
        /// passed with square brackets, such as "IList[Order]", which keeps angle brackets that
        /// would read as XML tags out of the comment text.
        /// </summary>
        private static void _startWritingMethodDescription(StreamEscapedWriter writer, string methodName, string summary, string returnType, string parameters)
        {
            writer.WriteLine("\t\t///<Summary>");
            writer.WriteLine(string.Format("\t\t///{0}", methodName));
            writer.WriteLine(string.Format("\t\t///{0}", summary));
            writer.WriteLine("\t\t///</Summary>");
            writer.WriteLine("\t\t///<returns>");
            writer.WriteLine(string.Format("\t\t///{0}", returnType));
            writer.WriteLine("\t\t///</returns>");
            writer.WriteLine("\t\t///<parameters>");
            writer.WriteLine(string.Format("\t\t///{0}", parameters));
            writer.WriteLine("\t\t///</parameters>");
        }
    }
}
