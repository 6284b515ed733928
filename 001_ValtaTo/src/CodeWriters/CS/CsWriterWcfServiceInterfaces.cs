/*
 * Generates C# source files that hold WCF service contract interfaces for a linked WCF project:
 * one file for each selected business object in each data source, plus an optional combined
 * interface. WriteWcfServiceInterfaces drives the run. It creates the ServiceInterfaces folder,
 * then for each file calls WriteBegin (header, usings and the opening namespace brace), an
 * interface writer, and WriteEnd (the closing brace), in that order. The per-object interface is
 * built by separate writers for key lookups, persistence and collection operations, and each of
 * these checks the entity's fields and may write nothing. Every written file path goes into the
 * caller's compile-include list, and progress text goes to the report delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    /// <summary>
    /// Produces the generated code as text lines. Each emitted interface member is an
    /// [OperationContract] preceded by a ten-line doc comment from WriteComment5Line. Members are
    /// indented two tabs, inside an interface indented one tab, inside the namespace.
    /// </summary>
    public sealed class CsWriterWcfServiceInterfaces : CsWriterBase, IWriterWcfServiceInterfaces
    {
        private IWriterProjectFile _projectFileWriter;

        public CsWriterWcfServiceInterfaces(IWriterProjectFile projectFileWriter)
        {
            _projectFileWriter = projectFileWriter;
        }

        public void WriteWcfServiceInterfaces(
            IGeneralSettings generalSettings,
            List<IDataSource> dataSources,
            ReportResultLineDelegate reportResultLineDelegate,
            ref List<string> arrNewProjectIncludeCompileFiles
            )
        {
            // The cast throws if the settings return a linked project of another type for the Wcf
            // kind, so the code below can rely on WCF-specific settings such as WcfSingleService.
            LinkedProjectSettingsWcf linkedProject = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // The path is built by plain string concatenation, so ProjectFolderLocal is expected
            // without a trailing backslash. Every interface file below is placed in this same
            // folder.
            DirectoryInfo dataLayerDirInfo = new DirectoryInfo(linkedProject.ProjectFolderLocal + @"\ServiceInterfaces\");
            if (!dataLayerDirInfo.Exists)
            {
                // Creating the folder first keeps the file writers below from failing on a missing
                // directory.
                dataLayerDirInfo.Create();
            }

            ArrayList arrInterfaceNames = new ArrayList();

            //write service definition class
            //(one per business object per data source)
            foreach (IDataSource dataSource in dataSources)
            {
                foreach (BusinessObject businessObject in dataSource.BusinessObjectCollection)
                {
                    if (businessObject.Selected)
                    {
                        // The recorded name matches the interface name that WriteWcfInterface
                        // declares and the file name built below. For example, class Customer
                        // gives "ICustomerSvc" and "ICustomerSvc.cs".
                        arrInterfaceNames.Add("I" + businessObject.ClassName + "Svc");
                        // The "complete." line at the end of this block finishes the same report
                        // line, so the two calls form one message per file.
                        reportResultLineDelegate.Invoke(string.Format("Writing {0} WCF interface definition class...", businessObject.ClassName));
                        string interfaceFileName = linkedProject.ProjectFolderLocal + @"\ServiceInterfaces\" + "I" + businessObject.ClassName + "Svc.cs";

                        // The using block disposes the writer even if one of the member writers
                        // throws part way through a file.
                        using (StreamEscapedWriter csStreamW = new StreamEscapedWriter(interfaceFileName, false))
                        {
                            //begin file
                            WriteBegin(generalSettings, dataSource, csStreamW);
                            //interface definition
                            WriteWcfInterface(dataSource, businessObject, csStreamW);
                            WriteEnd(csStreamW);
                            csStreamW.Close();
                        }

                        //add it to an array that will be added to the project
                        arrNewProjectIncludeCompileFiles.Add(interfaceFileName);

                        reportResultLineDelegate.Invoke("complete.\r\n");
                    }
                }
            }

            //write the service interface if the user chose to do so
            if (linkedProject.WcfSingleService)
            {
                // The combined interface is named from the user's WcfSingleServiceName with an "I"
                // prefix. For example, "Main" gives file "IMain.cs" and interface IMain, which
                // inherits every per-object interface collected above.
                reportResultLineDelegate.Invoke(string.Format("Writing {0} WCF interface definition class...", linkedProject.WcfSingleServiceName));
                string interfaceFileName = linkedProject.ProjectFolderLocal + @"\ServiceInterfaces\" + "I" + linkedProject.WcfSingleServiceName + ".cs";

                foreach (IDataSource dataSource in dataSources)
                {
                    using (StreamEscapedWriter csStreamW = new StreamEscapedWriter(interfaceFileName, false))
                    {
                        //begin file
                        WriteBegin(generalSettings, dataSource, csStreamW);
                        //interface definition
                        WriteWcfInterface_SingleService(linkedProject.WcfSingleServiceName, arrInterfaceNames, csStreamW);
                        WriteEnd(csStreamW);
                        csStreamW.Close();
                    }

                    //add it to an array that will be added to the project
                    arrNewProjectIncludeCompileFiles.Add(interfaceFileName);
                }

                reportResultLineDelegate.Invoke("complete.\r\n");
            }
        }

        /// <summary>
        /// Emits an empty partial interface whose only content is its base list. With names
        /// ICustomerSvc and IOrderSvc, the header line ends in " : ", then "ICustomerSvc" and
        /// ",IOrderSvc" follow on their own lines, so a comma leads every name except the first.
        /// With no names, the " : " is left out and the interface has no bases.
        /// </summary>
        public void WriteWcfInterface_SingleService(string serviceName, ArrayList arrInterfaces, StreamEscapedWriter csStreamW)
        {
            csStreamW.WriteLine(string.Format("\t#region {0} Interface", serviceName));
            csStreamW.WriteLine("\t[ServiceContract]");
            csStreamW.WriteLine(string.Format("\tpublic partial interface I{0} {1}", serviceName, arrInterfaces.Count > 0 ? " : " : ""));
            for (int ictr = 0; ictr < arrInterfaces.Count; ictr++)
            {
                string interfaceName = (string)arrInterfaces[ictr];
                csStreamW.WriteLine(string.Format("\t\t{0}{1}", ictr > 0 ? "," : "", interfaceName));
            }
            csStreamW.WriteLine("\t{");

            // This placeholder is the body's only line; the operations come from the inherited
            // interfaces.
            csStreamW.WriteLine("\t\t/*auto generated interface list*/");

            csStreamW.WriteLine("\t}");
            csStreamW.WriteLine(@"	#endregion");
            csStreamW.WriteLine("");
        }

        /// <summary>
        /// Static and stateless. It reads the WCF settings again instead of taking them from the
        /// caller. The using for the data source's BOPreferences.ClassNamespace lets the generated
        /// interface refer to business object classes by their short names. The namespace brace is
        /// left open, so WriteEnd must be called after the interface is written.
        /// </summary>
        private static void WriteBegin(IGeneralSettings generalSettings, IDataSource dataSource, StreamEscapedWriter csStreamW)
        {
            _writeCsCompanyComment(csStreamW);

            LinkedProjectSettingsWcf linkedProject = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            csStreamW.WriteLine("using System;");
            csStreamW.WriteLine("using System.Collections.Generic;");
            csStreamW.WriteLine("using System.Runtime.Serialization;");
            csStreamW.WriteLine("using System.ServiceModel;");
            csStreamW.WriteLine("using System.Text;");
            csStreamW.WriteLine("using " + dataSource.BOPreferences.ClassNamespace + ";");
            csStreamW.WriteLine("");
            csStreamW.WriteLine(string.Format("namespace {0}", linkedProject.ProjectNamespace));
            csStreamW.WriteLine(@"{");
        }

        private void WriteEnd(StreamEscapedWriter csStreamW)
        {
            // Closes the namespace brace opened by WriteBegin.
            csStreamW.WriteLine(@"}");
        }

        /// <summary>
        /// Writes a wcf service interface definition.
        /// </summary>
        private void WriteWcfInterface(
            IDataSource dataSource,
            BusinessObject businessObject,
            StreamEscapedWriter csStreamW)
        {
            // The member writers below run in a fixed order, which becomes the order of operations
            // in the generated interface: lookups by key, then persistence, then collections.
            csStreamW.WriteLine(string.Format("\t#region {0}Svc Interface", businessObject.ClassName));
            csStreamW.WriteLine("\t[ServiceContract]");
            // The interface is partial, so other generated or hand-written files can add members
            // to the same contract. Its name matches the entry recorded in arrInterfaceNames.
            csStreamW.WriteLine(string.Format("\tpublic partial interface I{0}Svc", businessObject.ClassName));
            csStreamW.WriteLine("\t{");

            WriteInterfaceMethod_GetAll(businessObject, csStreamW);

            //GetT
            WriteInterfaceMethod_Get(businessObject, csStreamW);

            //GetByT
            WriteInterfaceMethod_GetByUniqueKey(businessObject, csStreamW);

            //Save, Update, Delete and collections
            WriteInterfaceMethod_PersistenceMethods(dataSource, businessObject, csStreamW);

            csStreamW.WriteLine("");

            csStreamW.WriteLine(@"	}");
            csStreamW.WriteLine(@"	#endregion");
            csStreamW.WriteLine("");
        }

        private static void WriteInterfaceMethod_GetAll(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
        }

        /// <summary>
        /// Builds the parameter list from the primary key fields in field order, so a composite key
        /// yields one parameter per key column. For example, key fields of types int and string
        /// give "int a, string b", with the names coming from CsParameterName. An entity with no
        /// primary key returns before anything is written, so it gets no single-object Get
        /// operation.
        /// </summary>
        private void WriteInterfaceMethod_Get(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            string paramList = "";
            string paramNamesList = "";
            foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    paramList += (paramList == "" ? "" : ", ");
                    paramList += field.CsVariableDataType + " " + CsParameterName(field.FieldName);
                    paramNamesList += (paramNamesList == "" ? "" : ", ");
                    paramNamesList += CsParameterName(field.FieldName);
                }
            }
            if (paramList == "")
            {
                return;
            }

            WriteComment5Line(
                csStreamW,
                string.Format("Get{0}", businessObject.ClassName),
                string.Format("This method returns one {0} object by primary key", businessObject.ClassName),
                businessObject.ClassName,
                paramList);

            csStreamW.WriteLine("		[OperationContract]");
            // The operation name uses StrippedEntityName ({0}), while the return type is ClassName
            // ({1}).
            csStreamW.WriteLine(
                string.Format(
                        "		{1} Get{0}({2});",
                        businessObject.DataObject.StrippedEntityName,
                        businessObject.ClassName,
                        paramList
                    ));
            csStreamW.WriteLine("");
        }

        /// <summary>
        /// Writes a lookup by unique constraint. Every field with HasUniqueConstraint becomes a
        /// parameter, in field order; ctr counts these fields and uniqueField keeps the last one.
        /// If no field is unique, nothing is written.
        /// </summary>
        private void WriteInterfaceMethod_GetByUniqueKey(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            int ctr = 0;
            string paramList = "";
            string paramNamesList = "";
            string paramTypeList = "";
            string paramTypeListPk = "";
            IEntityField uniqueField = null;
            foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
            {
                if (field.HasUniqueConstraint)
                {
                    paramList += (paramList == "" ? "" : ", ");
                    paramList += field.CsVariableDataType + " " + CsParameterName(field.FieldName);
                    paramNamesList += (paramNamesList == "" ? "" : ", ");
                    paramNamesList += CsParameterName(field.FieldName);
                    // Type names are joined with no separator, so int then string gives
                    // "intstring". This string is used only for the comparison with the key type
                    // below.
                    paramTypeList += field.CsVariableDataType;
                    uniqueField = field;
                    ctr++;
                }
                if (field.IsPrimaryKey)
                {
                    // Only the last primary key field's type is kept here.
                    paramTypeListPk = field.CsVariableDataType;
                }
            }
            if (uniqueField == null)
            {
                return;
            }
            // When the unique fields' types spell the same text as the key type, no method is
            // written. Example: a single int key that also has a unique constraint gives "int" on
            // both sides and is skipped. An int key with a unique string field gives "string"
            // against "int", so the lookup is written.
            if (paramTypeListPk == paramTypeList)
            {
                return;
            }

            WriteComment5Line(
                csStreamW,
                string.Format("Get{0}By{1}", businessObject.ClassName, CsPropertyName(uniqueField.FieldName)),
                string.Format("This method returns one {0} object by unique key(s)", businessObject.ClassName),
                businessObject.ClassName,
                uniqueField.CsVariableDataType);

            csStreamW.WriteLine("		[OperationContract]");
            // ctr chooses the name. One unique field gives "By" plus its property name; two or
            // more give "ByUniqueFields", with all of the fields still present as parameters.
            csStreamW.WriteLine(
                string.Format(
                        "		{1} Get{0}By{3}({2});",
                        businessObject.DataObject.StrippedEntityName,
                        businessObject.ClassName,
                        paramList,
                        ctr == 1 ? CsPropertyName(uniqueField.FieldName) : "UniqueFields"
                    ));
            csStreamW.WriteLine("");
        }

        /// <summary>
        /// Writes DeleteX, which takes the same primary key parameters as the Get operation.
        /// Entities without a primary key get no delete operation.
        /// </summary>
        private void WriteInterfaceMethod_Delete(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            //write a Delete_T method
            string paramList = "";
            string paramNamesList = "";
            foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    paramList += (paramList == "" ? "" : ", ");
                    paramList += field.CsVariableDataType + " " + CsParameterName(field.FieldName);
                    paramNamesList += (paramNamesList == "" ? "" : ", ");
                    paramNamesList += CsParameterName(field.FieldName);
                }
            }
            if (paramList == "")
            {
                return;
            }

            WriteComment5Line(
                csStreamW,
                "Delete",
                string.Format("This method deletes one {0} record from the store", businessObject.DataObject.StrippedEntityName),
                "void",
                "");

            csStreamW.WriteLine("		[OperationContract]");
            csStreamW.WriteLine(
                string.Format(
                        "		void Delete{0}({1});",
                        businessObject.DataObject.StrippedEntityName,
                        paramList
                    ));
            csStreamW.WriteLine("");
        }

        /// <summary>
        /// Writes UpdateX, which takes the whole business object, only when the entity has at least
        /// one key field and at least one non-key field. An entity made only of key fields, or one
        /// with no key, gets no update operation.
        /// </summary>
        private static void WriteInterfaceMethod_Update(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            //write an Update_T method (updateable object)
            bool hasPK = false;
            bool hasNotPK = false;
            foreach (IEntityField field in businessObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    hasPK = true;
                }
                else
                {
                    hasNotPK = true;
                }
            }
            if (hasPK)
            {
                if (hasNotPK)
                {
                    WriteComment5Line(
                        csStreamW,
                        "Update",
                        string.Format("This method updates one {0} record in the store", businessObject.DataObject.StrippedEntityName),
                        "void",
                        businessObject.ClassName);
                    csStreamW.WriteLine("		[OperationContract]");
                    csStreamW.WriteLine(
                        string.Format(
                                    "		void Update{0}({1} {2});",
                                    businessObject.DataObject.StrippedEntityName,
                                    businessObject.ClassName,
                                    businessObject.ParameterName
                                ));
                    csStreamW.WriteLine("");
                }
            }
        }

        /// <summary>
        /// Written for every entity that reaches it, with no condition on keys. The new object is
        /// passed whole, typed by ClassName and named by ParameterName.
        /// </summary>
        private static void WriteInterfaceMethod_SaveNew(BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            //write a SaveNew_T method
            WriteComment5Line(
                csStreamW,
                string.Format("SaveNew{0}", businessObject.DataObject.StrippedEntityName),
                string.Format("This method saves one {0} record to the store", businessObject.DataObject.StrippedEntityName),
                "void",
                "");

            csStreamW.WriteLine("		[OperationContract]");
            csStreamW.WriteLine(
                string.Format(
                        "		void SaveNew{0}({1} {2});",
                        businessObject.DataObject.StrippedEntityName,
                        businessObject.ClassName,
                        businessObject.ParameterName
                    ));
            csStreamW.WriteLine("");
        }

        /// <summary>
        /// Writes the read-side collection operations: the full collection, its count, a search
        /// that takes a business object as the filter, and that search's count. It then writes a
        /// getter, for each selected child collection, that returns the children of a given parent
        /// object.
        /// </summary>
        private static void WriteInterfaceMethod_TCollectionMethods(IDataSource dataSource, BusinessObject businessObject,  StreamEscapedWriter csStreamW)
        {
            // Return types in the doc comments use square brackets, as in "IList[Customer]",
            // because angle brackets inside a /// line would read as an XML tag. The declaration
            // itself uses IList<Customer>.
            WriteComment5Line(
                csStreamW,
                string.Format("{0}Collection", businessObject.DataObject.StrippedEntityName),
                string.Format("This method returns the population of {0} objects", businessObject.ClassName),
                string.Format("IList[{0}]", businessObject.ClassName),
                businessObject.ClassName);

            csStreamW.WriteLine("		[OperationContract]");
            csStreamW.WriteLine(
                string.Format(
                        "		IList<{0}> {1}Collection();",
                        businessObject.ClassName,
                        businessObject.DataObject.StrippedEntityName
                    ));
            csStreamW.WriteLine(@"		");

            WriteComment5Line(
                csStreamW,
                string.Format("{0}CollectionCount", businessObject.DataObject.StrippedEntityName),
                string.Format("This method returns a count of the population of {0} objects", businessObject.ClassName),
                string.Format("Int32", businessObject.ClassName),
                "");

            csStreamW.WriteLine("		[OperationContract]");
            // The unfiltered count takes no parameters and returns Int32, matching the collection
            // operation above it.
            csStreamW.WriteLine(
                string.Format(
                        "		Int32 {0}CollectionCount();",
                        businessObject.DataObject.StrippedEntityName
                    ));
            csStreamW.WriteLine(@"		");

            WriteComment5Line(
                csStreamW,
                string.Format("{0}CollectionFromSearchFields", businessObject.DataObject.StrippedEntityName),
                string.Format("This method returns a collection of {0} objects, based on search fields", businessObject.ClassName),
                string.Format("IList[{0}]", businessObject.ClassName),
                businessObject.ClassName);

            csStreamW.WriteLine("		[OperationContract]");
            // {0} is used twice, as the return element type and as the filter parameter's type,
            // e.g. "IList<Customer> XCollectionFromSearchFields(Customer customer);".
            csStreamW.WriteLine(
                string.Format(
                        "		IList<{0}> {1}CollectionFromSearchFields({0} {2});",
                        businessObject.ClassName,
                        businessObject.DataObject.StrippedEntityName,
                        businessObject.ParameterName
                    ));
            csStreamW.WriteLine(@"		");

            WriteComment5Line(
                csStreamW,
                string.Format("{0}CollectionFromSearchFieldsCount", businessObject.DataObject.StrippedEntityName),
                string.Format("This method returns a count of its collection of {0} objects, based on search fields", businessObject.ClassName),
                string.Format("Int32", businessObject.ClassName),
                businessObject.ClassName);

            csStreamW.WriteLine("		[OperationContract]");
            csStreamW.WriteLine(
                string.Format(
                        "		Int32 {1}CollectionFromSearchFieldsCount({0} {2});",
                        businessObject.ClassName,
                        businessObject.DataObject.StrippedEntityName,
                        businessObject.ParameterName
                    ));
            csStreamW.WriteLine(@"		");


            foreach (CollectionObject childColl in businessObject.EntityCollections)
            {
                // Only collections marked Selected produce operations. The same test in
                // WriteInterfaceMethod_PersistenceMethods keeps a child's getter and its
                // Add/DeleteAll operations in step.
                if (childColl.Selected)
                {
                    IBusinessObject childBo = childColl.BusinessObject;

                    // When a child collection refers back to the same class, the foreign key's
                    // property name is put in front of the entity name. This gives two
                    // self-references through different keys distinct operation names, e.g.
                    // {parent}_{FK property}{entity}Collection. A child of another class yields
                    // {parent}_{child entity}Collection.
                    string nameAdder = childBo.ClassName == businessObject.ClassName
                                           ? CsPropertyName(childColl.ForeignKeyField.FieldName) + childBo.DataObject.StrippedEntityName
                                           : childBo.DataObject.StrippedEntityName;

                    WriteComment5Line(
                        csStreamW,
                        string.Format("{0}_{1}Collection", businessObject.DataObject.StrippedEntityName, nameAdder),
                        string.Format("This method returns its collection of {0} objects", childBo.ClassName),
                        string.Format("IList[{0}]", childBo.ClassName),
                        businessObject.ClassName);

                    csStreamW.WriteLine("		[OperationContract]");
                    csStreamW.WriteLine(
                        string.Format(
                                    "		IList<{0}> {1}_{2}Collection({3} {4});",
                                    childBo.ClassName,
                                    businessObject.DataObject.StrippedEntityName,
                                    nameAdder,
                                    businessObject.ClassName,
                                    businessObject.ParameterName
                                ));
                    csStreamW.WriteLine(@"		");
                }
            }
        }

        /// <summary>
        /// Writes the write-side operations, then the collection operations. Entities whose
        /// EntityType is "VIEW" get no SaveNew, Update or Delete, but collection operations are
        /// written for every entity. For each selected child collection it then adds
        /// AddChildToParent and DeleteAllChildFromParent, using the same nameAdder rule as
        /// WriteInterfaceMethod_TCollectionMethods so the names line up with the collection
        /// getters.
        /// </summary>
        private void WriteInterfaceMethod_PersistenceMethods(IDataSource dataSource, BusinessObject businessObject, StreamEscapedWriter csStreamW)
        {
            //views are read only
            if (businessObject.DataObject.Entity.EntityType != "VIEW")
            {
                WriteInterfaceMethod_SaveNew(businessObject, csStreamW);
                WriteInterfaceMethod_Update(businessObject, csStreamW);
                WriteInterfaceMethod_Delete(businessObject, csStreamW);
            }

            //TCollection
            WriteInterfaceMethod_TCollectionMethods(dataSource, businessObject, csStreamW);

            foreach (CollectionObject childColl in businessObject.EntityCollections)
            {
                if (childColl.Selected)
                {
                    IBusinessObject childBo = childColl.BusinessObject;

                    string nameAdder = childBo.ClassName == businessObject.ClassName
                                           ? CsPropertyName(childColl.ForeignKeyField.FieldName) + childBo.DataObject.StrippedEntityName
                                           : childBo.DataObject.StrippedEntityName;

                    // For a self-reference, the child parameter name is built from the lower-cased
                    // class prefix, the foreign key property and the entity name, so it does not
                    // have to repeat the parent's ParameterName in the same signature. Other
                    // children use their MemberVariableName.
                    string childParameterName = childBo.ClassName == businessObject.ClassName
                                           ? dataSource.BOPreferences.ClassPrefix.ToLower() + CsPropertyName(childColl.ForeignKeyField.FieldName) + childBo.DataObject.StrippedEntityName
                                           : childBo.MemberVariableName;

                    WriteComment5Line(
                        csStreamW,
                        string.Format("Add{0}To{1}", nameAdder, businessObject.DataObject.StrippedEntityName),
                        string.Format("This method persists a {0} object to the database collection", childBo.ClassName),
                        "void",
                        childBo.ClassName);

                    csStreamW.WriteLine("		[OperationContract]");
                    // The argument positions are: {2} and {5} form the name, {0} {1} the parent
                    // parameter, and {3} {4} the child parameter. This gives "void
                    // Add{nameAdder}To{parent}(Parent p, Child c);".
                    csStreamW.WriteLine(
                        string.Format(
                                    "		void Add{2}To{5}({0} {1}, {3} {4});",
                                    businessObject.ClassName,
                                    businessObject.ParameterName,
                                    nameAdder,
                                    childBo.ClassName,
                                    childParameterName,
                                    businessObject.DataObject.StrippedEntityName
                                ));
                    csStreamW.WriteLine(@"		");

                    WriteComment5Line(
                        csStreamW,
                        string.Format("DeleteAll{0}From{1}", nameAdder, businessObject.DataObject.StrippedEntityName),
                        string.Format("This method deletes all {0} objects from its collection", childBo.ClassName),
                        "void",
                        "");

                    csStreamW.WriteLine("		[OperationContract]");
                    // Only the parent is passed, giving "void
                    // DeleteAll{nameAdder}From{parent}(Parent p);" with no child parameter.
                    csStreamW.WriteLine(
                        string.Format(
                                    "		void DeleteAll{2}From{3}({0} {1});",
                                    businessObject.ClassName,
                                    businessObject.ParameterName,
                                    nameAdder,
                                    businessObject.DataObject.StrippedEntityName
                                ));
                    csStreamW.WriteLine(@"		");
                }
            }
        }

        /// <summary>
        /// Writes a ten-line /// block at member indentation. The method name and description sit
        /// inside Summary, followed by returns and parameters, each value on its own line. An empty
        /// returns or parameters value still produces its tag pair, with a bare "///" line between
        /// them.
        /// </summary>
        private static void WriteComment5Line(StreamEscapedWriter csStreamW, string methodName, string description, string returns, string parameters)
        {
            csStreamW.WriteLine("\t\t///<Summary>");
            csStreamW.WriteLine(string.Format("\t\t///{0}", methodName));
            csStreamW.WriteLine(string.Format("\t\t///{0}", description));
            csStreamW.WriteLine("\t\t///</Summary>");
            csStreamW.WriteLine("\t\t///<returns>");
            csStreamW.WriteLine(string.Format("\t\t///{0}", returns));
            csStreamW.WriteLine("\t\t///</returns>");
            csStreamW.WriteLine("\t\t///<parameters>");
            csStreamW.WriteLine(string.Format("\t\t///{0}", parameters));
            csStreamW.WriteLine("\t\t///</parameters>");
        }
    }
}
