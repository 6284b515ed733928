/*
 * Generates the C# business layer for a data source: for each chosen business object an optional
 * interface file and an implementation class, plus shared files for the transaction base class,
 * criteria queries and the queryable-collection interfaces. WriteBusinessObjects drives the run.
 * It decides which objects qualify, writes each file through a StreamEscapedWriter, and appends
 * every written path to the caller's compile-file list. The interface and implementation writers
 * build one file each by calling the _write helpers in a fixed order, and those helpers decide
 * which members exist from the same GeneralSettings and BOPreferences flags. Several conditions,
 * notably the concurrency-field gate and the self-reference naming rule, are repeated in many
 * helpers and must stay identical, because generated constructors and methods use members that
 * other helpers emit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.Common;
using ValtaTo.Common;


namespace ValtaTo.CodeWriters.CS
{
	///<summary>
	///Writes the business layer classes (c#).
	///</summary>
	public class CsWriterBusinessObjects : CsWriterBase , IWriterBusinessObject
	{
		///<summary>
		///Default constructor.
		///</summary>
		public CsWriterBusinessObjects()
		{
		}

		///<summary>
		///Writes the business objects.
		///</summary>
		public virtual void WriteBusinessObjects(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo,bool forceWriteReferenceObjects)
		{
			// The flags are read once per run. Per-object interface files need both InterfaceScope
			// and GenerateInterfaceDefinitions, while implementation files need only
			// ImplementationScope.
			bool generateInterfaceDefinitions=iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool wantImplementationScope=iDataSource.BOPreferences.ImplementationScope;
			bool wantInterfaceScope=iDataSource.BOPreferences.InterfaceScope;

			// This first pass only counts the objects that will be written. When none qualify, the
			// method returns before any progress line, folder creation or to-do message. The
			// selection test used here is repeated in both writing loops below, and the three
			// copies must stay the same or the count and the output disagree.
			int numBusinessObjectsChecked=0;
			foreach(BusinessObject bo in iDataSource.BusinessObjectCollection)
			{
				// An object qualifies when the user selected it, or when
				// forceWriteReferenceObjects is set and the object is also in the referenced
				// collection. With the flag off, referenced but unselected objects are ignored.
				if(bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					numBusinessObjectsChecked++;
			}

			if(numBusinessObjectsChecked<1)
				return;

			// The progress text goes through the caller's delegate, and each line carries its own
			// CRLF, so the delegate can append it as is.
			reportResultLineDelegate("Writing business layer classes....\r\n");

			// Folders are created only for the scopes that will write into them, so a missing
			// folder for a disabled scope is left alone. File paths below are made by plain string
			// concatenation of folder and file name, so the configured folder strings need a
			// trailing directory separator.
			string imp_folder=iDataSource.BOPreferences.ImplementationFolder;
			DirectoryInfo imp_di = new DirectoryInfo(imp_folder);
			if(wantImplementationScope && !imp_di.Exists)
				imp_di.Create();

			string inf_folder=iDataSource.BOPreferences.InterfaceFolder;
			DirectoryInfo inf_di = new DirectoryInfo(inf_folder);
			if(wantInterfaceScope && !inf_di.Exists)
				inf_di.Create();

			// Interface output has two levels: the scope enables the IQueryableCollection and
			// unit-of-work interfaces, and GenerateInterfaceDefinitions additionally enables the
			// per-object and base-business interfaces.
			if(wantInterfaceScope)
			{
				// Per-object interfaces are written only with interface definitions on, and only
				// then does WriteBusinessObjectImplementation add the I-prefixed interface to each
				// class's base list, so the two stay consistent.
				if(generateInterfaceDefinitions)
				{
					foreach(BusinessObject bo in iDataSource.BusinessObjectCollection)
					{
						if(bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
						{
							reportResultLineDelegate(string.Format("Writing I{0}.cs....\r\n",bo.ClassName));
							// For a class named Customer the path is the interface folder followed
							// by ICustomer.cs.
							string path=inf_folder + "I" + bo.ClassName + ".cs";
							// The using block disposes the writer before the path is added, so
							// every path in the list names a finished file.
							using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter(path ,false))
							{
								WriteBusinessObjectInterface(iDataSource, bo, icsStreamW);
							}
							arrNewProjectIncludeCompileFiles.Add(path);
						}
					}

					// The base business interface follows the per-object interfaces under the same
					// two flags. The base business class implements it only when interface
					// definitions are on, which matches this condition.
					WriteBaseBusinessClassInterface(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
				}
			}

			if(wantImplementationScope)
			{
				// Implementation files use the same qualification test as the counting pass, one
				// file per object named after its class.
				foreach(BusinessObject bo in iDataSource.BusinessObjectCollection)
				{
					if(bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					{
						reportResultLineDelegate(string.Format("Writing {0}.cs....\r\n",bo.ClassName));
						string path=imp_folder + bo.ClassName + ".cs";
						using (StreamEscapedWriter csStreamW=new StreamEscapedWriter(path ,false))
						{
							WriteBusinessObjectImplementation(iDataSource, bo, csStreamW);
						}
						arrNewProjectIncludeCompileFiles.Add(path);
					}
				}

				// The shared base classes are rewritten on every run that writes at least one
				// implementation file, whichever objects were chosen. Every generated class
				// derives from the base business class and implements IQueryableCollection, which
				// Criteria<T> calls, and the criteria expression factory builds on Criteria.cs.
				reportResultLineDelegate(string.Format("Writing business base classes...\r\n"));
				WriteBaseBusinessClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
				WriteBaseCriteriaClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
				WriteBaseExpressionClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
			}

			// IQueryableCollection and the criteria interfaces are written whenever interface
			// scope is on, even without interface definitions, because every generated business
			// class names IQueryableCollection in its base list and Criteria<T> constrains its
			// type parameter to it.
			if(wantInterfaceScope)
				WriteBaseBusinessQueryCollectionInterface(iDataSource ,reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
			
			// IUnitOfWorkEntity is written only when the unit-of-work option is on, which is the
			// only case in which WriteBusinessObjectImplementation can add it to a class
			// declaration.
			if(wantInterfaceScope && iDataSource.GeneralSettings.GenerateUnitOfWorkPattern)
				WriteBaseBusinessUnitOfWorkEntityInterface(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);

			// The finishing line is reported only after all files are closed, so a failure while
			// writing leaves it out.
			reportResultLineDelegate("Finished business layer classes....\r\n");

			// The two follow-up notes are added once per call, after all files. They tell the user
			// to include the new files in the project and to reference the data layer output when
			// it lives in a separate project.
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the '{0}' business layer project file list and include the newly generated business layer files in the project", iDataSource.DataSourceName)));
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("If the '{0}' data layer classes are defined in a separate project from the '{0}' business layer classes, add the output (assembly/dll) of the data layer project as a reference in the business layer project",iDataSource.DataSourceName)));
		}

		///<summary>
		///Writes one business object interface class.
		///</summary>
		protected virtual void WriteBusinessObjectInterface(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter icsStreamW)
		{
			// The generated interface file starts with the shared header comment written by
			// _writeCsCompanyComment, followed by its using directives.
			_writeCsCompanyComment(icsStreamW);

			icsStreamW.WriteLine("using System;");
			icsStreamW.WriteLine("using System.Collections.Generic;");
			// The data layer's Interfaces namespace is imported next to the system namespaces, and
			// the interface itself is declared in the business namespace's own Interfaces
			// sub-namespace, which the implementation file imports.
			icsStreamW.WriteLine(string.Format("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces"));
			icsStreamW.WriteLine("");
			icsStreamW.WriteLine("namespace " + iDataSource.BOPreferences.ClassNamespace + ".Interfaces");
			icsStreamW.WriteLine("{");
				
			_writeClassInterfaceComment(bo,icsStreamW);
			// The interface is partial, so other files can add members to the same interface
			// without editing this generated one.
			icsStreamW.WriteLine(string.Format("\tpublic partial interface I{0} ",bo.ClassName));
			icsStreamW.WriteLine("\t{");
			
			icsStreamW.WriteLine("\t\t#region class methods");
			icsStreamW.WriteLine("\t\t");

			// Method signatures come before properties, which mirrors the layout of the
			// implementation file so that the two can be compared region by region.
			_writeMethodInterfaces(iDataSource, bo, icsStreamW);

			icsStreamW.WriteLine("\t\t#endregion");
			icsStreamW.WriteLine("");

			icsStreamW.WriteLine("\t\t#region member properties");
			_writeMemberPropertyInterfaces(iDataSource, bo, icsStreamW);
			icsStreamW.WriteLine("\t\t");
			icsStreamW.WriteLine("\t\t#endregion");

			icsStreamW.WriteLine("\t}");
			icsStreamW.WriteLine("}");


		}
        
		///<summary>
		///Writes one business object.
		///</summary>
		protected virtual void WriteBusinessObjectImplementation(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Both flags shape the class declaration: one adds the object's own interface and the
			// other can add IUnitOfWorkEntity.
			bool generateInterfaceDefinitions=iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool wantUnitOfWorkSupport=iDataSource.GeneralSettings.GenerateUnitOfWorkPattern;

			_writeCsCompanyComment(csStreamW);

			csStreamW.WriteLine("using System;");
			csStreamW.WriteLine("using System.Collections.Generic;");
			// System.Xml.Serialization is imported under exactly the condition that
			// _writeMemberProperties uses to put [XmlIgnore] on the Repository property. Changing
			// one condition without the other leaves either an attribute that does not resolve or
			// an unused import.
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport || iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("using System.Xml.Serialization;");
			// System.Runtime.Serialization supplies the [DataContract] and [DataMember]
			// attributes, which are emitted only when IncludeWcfAttributes is set.
			if(iDataSource.BOPreferences.IncludeWcfAttributes)
				csStreamW.WriteLine("using System.Runtime.Serialization;");
			csStreamW.WriteLine(string.Format("using {0};", iDataSource.DAOPreferences.ClassNamespace));
			csStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace));
			// When the data and business namespaces are equal, the data Interfaces import on the
			// line above already names the business Interfaces namespace, so writing it again
			// would repeat the directive.
			if((iDataSource.DAOPreferences.ClassNamespace)!=iDataSource.BOPreferences.ClassNamespace)
				csStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace));
			csStreamW.WriteLine("");
			csStreamW.WriteLine(string.Format("namespace {0}" ,iDataSource.BOPreferences.ClassNamespace));
			csStreamW.WriteLine("{");

			// The class summary may name the selected child collections, and [DataContract]
			// directly precedes the declaration when WCF attributes are on.
			_writeClassComment(bo,csStreamW);
			if(iDataSource.BOPreferences.IncludeWcfAttributes)
				csStreamW.WriteLine("\t[DataContract]");

			// The base list always has the per-data-source base business class and
			// IQueryableCollection. It adds the object's interface when definitions are on, and
			// IUnitOfWorkEntity only when the object has key and non-key fields and unit of work
			// is enabled. That test matches the conditions under which SaveNew, Update and Delete
			// are all written, so the class can satisfy IUnitOfWorkEntity. For a table class Order
			// with both kinds of field and every option on, the list reads X_BaseBusiness, IOrder,
			// IQueryableCollection, IUnitOfWorkEntity, where X is the trimmed data source name.
			csStreamW.WriteLine(string.Format("\tpublic partial class {0} : {1}{2}{3}{4}",
				bo.ClassName,
				iDataSource.TrimmedDataSourceName+"_BaseBusiness",
				generateInterfaceDefinitions?", I"+bo.ClassName:"",
				", IQueryableCollection",
				(HasPrimaryKey(bo)==true&&HasNonPrimaryKey(bo)==true&&wantUnitOfWorkSupport==true)?", IUnitOfWorkEntity":""
				));

			csStreamW.WriteLine("\t{");
			csStreamW.WriteLine("\t\t#region member variables");
			// The body order is fixed: member fields, then constructors, then methods, then
			// properties. Constructors and methods assign the protected fields by the names that
			// _writeMemberVariables declares.
			_writeMemberVariables(iDataSource, bo, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");
			csStreamW.WriteLine("\t\t#region class methods");
			// The parameterless constructor is always written. The key constructor and the
			// unique-field constructor appear only when their fields exist. The data-object
			// constructor is always written because the collection, load and add methods use it to
			// wrap query results.
			_writeDefaultConstructor(bo, csStreamW);
			_writePrimaryConstructor(iDataSource, bo, csStreamW);
			_writeConstructorFromUniqueField(iDataSource, bo, csStreamW);
			_writeConstructorFromDataObject(iDataSource, bo, csStreamW);

			csStreamW.WriteLine("");
			_writeMethods(iDataSource, bo, csStreamW);
			
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");

			csStreamW.WriteLine("\t\t#region member properties");
			_writeMemberProperties(iDataSource, bo, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");

			csStreamW.WriteLine("\t}");
			csStreamW.WriteLine("}");
		}

		///<summary>
		///Writes the class comment summary.
		///</summary>
		protected static void _writeClassComment(BusinessObject bo,StreamEscapedWriter csStreamW)
		{
			// The class summary always names the class. The sentence about maintained collections
			// is added only when _getRelevantCollectionsInfo returns something.
			csStreamW.WriteLine("\t///<Summary>");
			csStreamW.WriteLine("\t///Class definition");
			csStreamW.WriteLine(string.Format("\t///This is the definition of the class {0}.",bo.ClassName));

			string relevantCollectionsInfo=_getRelevantCollectionsInfo(bo);
			if(relevantCollectionsInfo!="")
				csStreamW.WriteLine(string.Format("\t///It maintains a collection of {0} objects.",relevantCollectionsInfo));

			csStreamW.WriteLine("\t///</Summary>");
		}

		///<summary>
		///Writes the class interface comment summary.
		///</summary>
		protected static void _writeClassInterfaceComment(BusinessObject bo,StreamEscapedWriter csStreamW)
		{
			// The interface summary is a fixed three-line block and does not list collections,
			// unlike the class summary.
			csStreamW.WriteLine("\t///<Summary>");
			csStreamW.WriteLine("\t///Interface definition");
			csStreamW.WriteLine(string.Format("\t///This is the interface definition for the class {0}.",bo.ClassName));
			csStreamW.WriteLine("\t///</Summary>");
		}

		///<summary>
		///Gets a string containing the names of all objects in the collection (used in class comments).
		///</summary>
		protected static string _getRelevantCollectionsInfo(BusinessObject bo)
		{
			// Joins the class names of the selected child collections with a comma and no space,
			// in collection order. Selected collections of Order and Invoice give "Order,Invoice".
			// With nothing selected the result stays the empty string, which the caller uses to
			// skip its sentence.
			string retStr="";
			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					retStr+=(retStr==""?"":",") + colObj.BusinessObject.ClassName;
				}
			}
			return retStr;
		}

		///<summary>
		///Writes the member variables.
		///</summary>
		protected virtual void _writeMemberVariables(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// With interface definitions on, the prefix turns a child list such as List<Order>
			// into List<IOrder>, so cached child lists hold interface types.
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";

			// Every entity field gets a protected field named by CsVariableName and typed with the
			// business-layer type. Properties, constructors and the save methods all read and
			// write these same names.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
				csStreamW.WriteLine(string.Format("\t\tprotected {0} {1};",field.CsBOVariableDataType,CsVariableName(field.FieldName)));

			// The concurrency gate requires the setting to be on, the entity not to be a VIEW, and
			// both key and non-key fields to be present. The identical gate guards the concurrency
			// property, its interface member and every constructor and save method that copies it,
			// so the field exists exactly when code using it is generated.
			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						// CreateConcurrencyField builds a field description from the configured
						// concurrency field setting. Its type and name are written in addition to
						// the entity's own fields.
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\tprotected {0} {1};",concurrencyField.CsBOVariableDataType,CsVariableName(concurrencyField.FieldName)));
					}
				}
			}

			// _isDirty starts false. Field property setters set it, and a successful generated
			// SaveNew or Update clears it.
			csStreamW.WriteLine("\t\tprotected bool _isDirty = false;");

			csStreamW.WriteLine("\t\t/*collection member objects*******************/");
			// One list field is declared per selected child collection. It stays null until the
			// collection is first loaded, and the lazy accessor, the add method and the delete-all
			// method all test it for null.
			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					IBusinessObject colBO=colObj.BusinessObject;
					// recurring relationships
					string colObjMemberName=(colBO.ClassName==bo.ClassName?"_"+iDataSource.BOPreferences.ClassPrefix.ToLower()+CsPropertyName(colObj.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.MemberVariableName);
					// The list field is declared without an access modifier, so in the generated
					// class it is private.
					csStreamW.WriteLine(string.Format("\t\tList<{0}{1}> {2}Collection;",prefix,colBO.ClassName,colObjMemberName));
				}
			}
			csStreamW.WriteLine("\t\t/*********************************************/");
		}

		///<summary>
		///Writes the member property interfaces.
		///</summary>
		protected virtual void _writeMemberPropertyInterfaces(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The interface declares every field as a get and set property with the same type and
			// name that _writeMemberProperties gives the class.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				csStreamW.WriteLine("\t\t");
				csStreamW.WriteLine(string.Format("\t\t{0} {1}\t{{\tget;\tset;}}",field.CsBOVariableDataType,CsPropertyName(field.FieldName)));
			}

			// In the interface the concurrency value is get-only, while the class gives it a
			// setter too. The class still satisfies the interface, and code that holds only the
			// interface cannot assign the value.
			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						csStreamW.WriteLine("\t\t");
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\t{0} {1}\t{{\tget;\t}}",concurrencyField.CsBOVariableDataType,CsPropertyName(concurrencyField.FieldName)));
					}
				}
			}

			csStreamW.WriteLine("\t\t");
			// IsDirty is part of the interface so that callers working through interfaces can read
			// and reset the change flag.
			csStreamW.WriteLine("\t\tbool IsDirty\t{\tget;\tset;}");
		}

		///<summary>
		///Writes the member properties.
		///</summary>
		protected virtual void _writeMemberProperties(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Each field property reads and writes its backing field. Any assignment through a
			// field property marks the object dirty, even when the new value equals the old one.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				csStreamW.WriteLine("\t\t");
				// [DataMember] is written per property only when WCF attributes are on, matching
				// the [DataContract] on the class.
				if(iDataSource.BOPreferences.IncludeWcfAttributes)
					csStreamW.WriteLine("\t\t[DataMember]");
				csStreamW.WriteLine(string.Format("\t\tpublic virtual {0} {1}",field.CsBOVariableDataType,CsPropertyName(field.FieldName)));
				csStreamW.WriteLine("\t\t{");
				csStreamW.WriteLine("\t\t\tget");
				csStreamW.WriteLine("\t\t\t{");
				csStreamW.WriteLine(string.Format("\t\t\t\t return {0};",CsVariableName(field.FieldName)));
				csStreamW.WriteLine("\t\t\t}");
				csStreamW.WriteLine("\t\t\tset");
				csStreamW.WriteLine("\t\t\t{");
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} = value;",CsVariableName(field.FieldName)));
				csStreamW.WriteLine("\t\t\t\t_isDirty = true;");
				csStreamW.WriteLine("\t\t\t}");
				csStreamW.WriteLine("\t\t}");
			}

			// The concurrency property uses the same gate as its field. Its setter does not touch
			// _isDirty, so assigning it alone does not count as a change.
			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						csStreamW.WriteLine("\t\t");
						if(iDataSource.BOPreferences.IncludeWcfAttributes)
							csStreamW.WriteLine("\t\t[DataMember]");
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\tpublic virtual {0} {1}",concurrencyField.CsBOVariableDataType,CsPropertyName(concurrencyField.FieldName)));
						csStreamW.WriteLine("\t\t{");
						csStreamW.WriteLine("\t\t\tget");
						csStreamW.WriteLine("\t\t\t{");
						csStreamW.WriteLine(string.Format("\t\t\t\t return {0};",CsVariableName(concurrencyField.FieldName)));
						csStreamW.WriteLine("\t\t\t}");
						csStreamW.WriteLine("\t\t\tset");
						csStreamW.WriteLine("\t\t\t{");
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = value;",CsVariableName(concurrencyField.FieldName)));
						csStreamW.WriteLine("\t\t\t}");
						csStreamW.WriteLine("\t\t}");
					}
				}
			}

			csStreamW.WriteLine("\t\t");
			if(iDataSource.BOPreferences.IncludeWcfAttributes)
				csStreamW.WriteLine("\t\t[DataMember]");
			// [XmlIgnore] keeps Repository out of XML serialization, and its condition must stay
			// the same as the one that imports System.Xml.Serialization.
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport || iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t[XmlIgnore]");			
			// With the repository pattern, Repository returns a repository member named from the
			// stripped entity name, and the setter casts its value to the matching repository
			// interface, so any other value throws InvalidCastException in the generated code.
			// Without the pattern the getter returns null and the setter ignores its value.
			// Criteria<T> assigns this property on a fresh T before every query.
			csStreamW.WriteLine("\t\tpublic virtual object Repository");
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateRepositoryPattern)
				csStreamW.WriteLine(string.Format("\t\t\tget {{\treturn (object) _i{0}Repository;\t}}",bo.DataObject.StrippedEntityName));
			else
				csStreamW.WriteLine("\t\t\tget {\treturn null;\t}");
			if(iDataSource.GeneralSettings.GenerateRepositoryPattern)
				csStreamW.WriteLine(string.Format("\t\t\tset {{\t{0}Repository = (I{0}Repository)value;\t}}",bo.DataObject.StrippedEntityName));
			else
				csStreamW.WriteLine("\t\t\tset\t{\t}");
			csStreamW.WriteLine("\t\t}");

			csStreamW.WriteLine("\t\t");
			if(iDataSource.BOPreferences.IncludeWcfAttributes)
				csStreamW.WriteLine("\t\t[DataMember]");
			// IsDirty has a setter, so callers can clear the flag after saving by other means or
			// force it on.
			csStreamW.WriteLine("\t\tpublic virtual bool IsDirty");
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\tget");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\t return _isDirty;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t\tset");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\t_isDirty = value;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
		}

		///<summary>
		///Writes the default constructor.
		///</summary>
		protected static void _writeDefaultConstructor(BusinessObject bo,StreamEscapedWriter csStreamW)
		{
			// Criteria<T> depends on this parameterless constructor through its new() constraint,
			// because it creates a throwaway T before every query to reach the query methods.
			_writeMethodComment(csStreamW,"Constructor","This is the default constructor","void","");
			csStreamW.WriteLine(string.Format("\t\tpublic {0}()",bo.ClassName));
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("");
		}

		///<summary>
		///Writes the primary key based constructor.
		///</summary>
		protected virtual void _writePrimaryConstructor(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The parameter list and the argument list are built together from key fields in field
			// order. For an int key followed by a string key, the signature becomes "int a, string
			// b" and the arguments "a, b", with the names coming from CsParameterName. Separators
			// are added only after the first entry.
			string parameterSignature="";
			string parameterValues="";

			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				if(field.IsPrimaryKey==true)
				{
					parameterSignature+=(parameterSignature==""?"":", ");
					// Parameters use CsVariableDataType, whereas member fields use
					// CsBOVariableDataType. The values are passed straight into the generated
					// SelectOne call.
					parameterSignature+=field.CsVariableDataType + " " + CsParameterName(field.FieldName);
					parameterValues+=(parameterValues==""?"":", ");
					parameterValues+=CsParameterName(field.FieldName);
				}
			}

			// An entity with no key fields gets no key constructor at all.
			if(parameterSignature == "")
				return;

			_writeMethodComment(csStreamW,"Constructor","Constructor using primary key(s)","void",parameterSignature);
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";
			csStreamW.WriteLine(string.Format("\t\tpublic {0}({1})",bo.ClassName, parameterSignature));
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The generated body loads the row through the data class's static SelectOne,
			// declaring the local with the interface type when definitions are on. It then copies
			// every field, not only the key, into the member fields. The format places the prefix
			// argument 3 ahead of the type name.
			csStreamW.WriteLine(string.Format("\t\t\t\t{3}{0} {1} = {0}.SelectOne({2});",bo.DataObject.ClassName, bo.DataObject.ParameterName, parameterValues,prefix));
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(field.FieldName),bo.DataObject.ParameterName, CsPropertyName(field.FieldName)));

			// The concurrency value is copied under the same gate that declared the field. Without
			// it, this assignment would name a field that does not exist.
			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(concurrencyField.FieldName),bo.DataObject.ParameterName, CsPropertyName(concurrencyField.FieldName)));
					}
				}
			}

			csStreamW.WriteLine("\t\t\t}");
			// The generated catch only rethrows, so a failed load reaches the caller unchanged and
			// no half-filled object is returned.
			csStreamW.WriteLine("\t\t\tcatch");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("");
		}

		///<summary>
		///Writes the unique fields based constructor.
		///</summary>
		protected virtual void _writeConstructorFromUniqueField(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Every field with a unique constraint is collected into a signature and an argument
			// list. uniqueField concatenates their types so the result can be compared with the
			// key type, because a constructor with the same parameter types as the key constructor
			// would be a duplicate overload.
			int uniqueFieldCount=0;
			string parameterSignature="";
			string parameterValues="";
			string uniqueField="";
			string primaryKeyType="";
			IEntityField uniqueFieldFound=null;
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				if(field.HasUniqueConstraint==true)
				{
					parameterSignature+=(parameterSignature==""?"":", ");
					parameterSignature+=field.CsVariableDataType + " " + CsParameterName(field.FieldName);
					parameterValues+=(parameterValues==""?"":", ");
					parameterValues+=CsParameterName(field.FieldName);
					uniqueField+=field.CsVariableDataType;
					uniqueFieldFound=field;
					uniqueFieldCount++;
				}
				// primaryKeyType keeps the type of the last key field seen. A single int key with
				// a single int unique field gives "int" on both sides, and no constructor is
				// written. An int key with a string unique field writes one, and two int unique
				// fields give "intint", which also writes one.
				if(field.IsPrimaryKey==true)
				{
					primaryKeyType=field.CsVariableDataType;
				}
			}
			// No unique field means no unique-field constructor. This check also guards the later
			// uses of uniqueFieldFound.
			if(uniqueFieldFound == null)
				return;
			if(primaryKeyType == uniqueField)
				return;

			_writeMethodComment(csStreamW,"Constructor","Constructor using unique field(s)","void",uniqueFieldFound.FieldName);
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";
			csStreamW.WriteLine(string.Format("\t\tpublic {0}({1})",bo.ClassName, parameterSignature));
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// With exactly one unique field, the data call is SelectOneBy followed by that field's
			// property name. With several, it is SelectOneByUniqueFields taking all values in
			// field order.
			csStreamW.WriteLine(string.Format("\t\t\t\t{4}{0} {1} = {0}.SelectOneBy{2}({3});",bo.DataObject.ClassName, bo.DataObject.ParameterName, uniqueFieldCount>1?"UniqueFields":CsPropertyName(uniqueFieldFound.FieldName), parameterValues,prefix));
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(field.FieldName),bo.DataObject.ParameterName, CsPropertyName(field.FieldName)));

			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(concurrencyField.FieldName),bo.DataObject.ParameterName, CsPropertyName(concurrencyField.FieldName)));
					}
				}
			}

			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t\tcatch");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("");
		}

		///<summary>
		///Writes the data object based constructor.
		///</summary>
		protected static void _writeConstructorFromDataObject(IDataSource iDataSource,BusinessObject bo,StreamEscapedWriter csStreamW)
		{
			_writeMethodComment(csStreamW,"Constructor","This constructor initializes the business object from its respective data object","void",bo.DataObject.ClassName);
			// The constructor is protected internal, so code in the same assembly and in
			// subclasses can call it. The generated collection, search, criteria, load and add
			// methods use it to wrap each data object. The parameter type follows the interface
			// setting, taking the data interface when definitions are on.
			csStreamW.WriteLine(string.Format("\t\tprotected internal {0}({1} {2})",bo.ClassName, iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I"+bo.DataObject.ClassName:bo.DataObject.ClassName, bo.DataObject.ParameterName));
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// Every field, and the concurrency value under the usual gate, is copied from the data
			// object. _isDirty keeps its initial false, so an object fresh from storage counts as
			// unchanged.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(field.FieldName),bo.DataObject.ParameterName, CsPropertyName(field.FieldName)));

			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(concurrencyField.FieldName),bo.DataObject.ParameterName, CsPropertyName(concurrencyField.FieldName)));
					}
				}
			}

			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t\tcatch");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
		}

		///<summary>
		///Writes the template for the in-code comment reference.
		///</summary>
		protected static void _writeMethodComment(StreamEscapedWriter csStreamW , string summaryCaption,string summary , string retObj , string parameters)
		{
			// Emits a fixed documentation block with summary, returns and parameters sections.
			// Each argument is written verbatim after ///, so a summary containing \r\n\t\t///
			// continues the comment on a second line, as the load-method writers do.
			csStreamW.WriteLine("\t\t///<Summary>");
			csStreamW.WriteLine(string.Format("\t\t///{0}",summaryCaption));
			csStreamW.WriteLine(string.Format("\t\t///{0}",summary));
			csStreamW.WriteLine("\t\t///</Summary>");
			csStreamW.WriteLine("\t\t///<returns>");
			csStreamW.WriteLine(string.Format("\t\t///{0}",retObj));
			csStreamW.WriteLine("\t\t///</returns>");
			csStreamW.WriteLine("\t\t///<parameters>");
			csStreamW.WriteLine(string.Format("\t\t///{0}",parameters));
			csStreamW.WriteLine("\t\t///</parameters>");
		}

		///<summary>
		///Writes the method interface signatures for the class' Delete method.
		///</summary>
		protected static void _writeMethodInterfaces_Delete(BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Delete is declared only when the entity has a key field. Views never get it, because
			// HasPrimaryKey returns false for them.
			if(HasPrimaryKey(bo))
			{
				_writeMethodComment(csStreamW,
					"Delete",
					string.Format("This method deletes one {0} record from the store",bo.DataObject.StrippedEntityName),
					"void",
					"");
				csStreamW.WriteLine("\t\tvoid Delete();");
			}
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes the method implementations for the class' Delete method.
		///</summary>
		protected virtual void _writeMethods_Delete(IDataSource iDataSource , BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The transaction name is "delete" plus the class name, passed through
			// GetTransactionName so that long class names are cut to at most 32 characters.
			string transName=string.Format("delete{0}",bo.ClassName);
			transName=GetTransactionName(transName);

			if(HasPrimaryKey(bo))
			{
				_writeMethodComment(csStreamW,
					"Delete",
					string.Format("This method deletes one {0} record from the store",bo.DataObject.StrippedEntityName),
					"void",
					"");
				csStreamW.WriteLine("\t\tpublic virtual void Delete()");
				csStreamW.WriteLine("\t\t{");
				// The generated sequence is: optional Doing log, new data object,
				// RegisterDataObject, BeginTransaction, copy key fields, Delete,
				// CommitTransaction, optional Done. Registration gives the data object this
				// object's transactional connection provider, so its Delete runs inside the
				// transaction that BeginTransaction opens.
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine("\t\t\tDoing(this);");
				csStreamW.WriteLine(string.Format("\t\t\t{0} {1} = new {0}();",bo.DataObject.ClassName, bo.DataObject.ParameterName));
				csStreamW.WriteLine(string.Format("\t\t\tRegisterDataObject({0});",bo.DataObject.ParameterName));
				csStreamW.WriteLine(string.Format("\t\t\tBeginTransaction(\"{0}\");",transName));
				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");
				foreach(IEntityField field in bo.DataObject.Entity.Fields)
				{
					// Only key fields are copied into the data object before its Delete, so the
					// rest of the object's state plays no part.
					if(field.IsPrimaryKey==true)
						csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo,field	,"\t\t\t\t"));
				}
				csStreamW.WriteLine(string.Format("\t\t\t\t{0}.Delete();",bo.DataObject.ParameterName));


				csStreamW.WriteLine("\t\t\t\tCommitTransaction();");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine("\t\t\t\tDone(this);");
				csStreamW.WriteLine("\t\t\t}");
				// The catch declares ex only when a Failed or Handle call will use it; otherwise a
				// bare catch is written.
				if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					csStreamW.WriteLine("\t\t\tcatch");
				else
					csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
				csStreamW.WriteLine("\t\t\t{");
				// On failure the generated code logs first and then rolls back. After that it
				// either calls Handle, returning normally unless the handler throws, or rethrows.
				// Rollback uses the same transaction name that BeginTransaction received.
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
				csStreamW.WriteLine(string.Format("\t\t\t\tRollbackTransaction(\"{0}\");",transName));
				if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				else
					csStreamW.WriteLine("\t\t\t\tthrow;");
				csStreamW.WriteLine("\t\t\t}");
				csStreamW.WriteLine("\t\t}");
			}
		}

		///<summary>
		///Writes the method interface signatures for the class' Update method.
		///</summary>
		protected static void _writeMethodInterfaces_Update(BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Update is declared only when there are key fields and at least one non-key field. An
			// all-key entity has nothing to update, and views fail the key test.
			bool hasPrimaryKey=HasPrimaryKey(bo);
			bool hasNonPrimaryKey=HasNonPrimaryKey(bo);

			if(hasPrimaryKey==true)
			{
				if(hasNonPrimaryKey)
				{
					_writeMethodComment(csStreamW,
						"Update",
						string.Format("This method updates one {0} record in the store",bo.DataObject.StrippedEntityName),
						"void",
						bo.ClassName);
					csStreamW.WriteLine("\t\tvoid Update();");
				}
			}
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes the method implementations for the class' Update method.
		///</summary>
		protected virtual void _writeMethods_Update(IDataSource iDataSource , BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The transaction name is "update" plus the class name, shortened like the others.
			string transName=string.Format("update{0}",bo.ClassName);
			transName=GetTransactionName(transName);

			// The concurrency field description is built before the gate is checked, because the
			// gate below may or may not use it. When it applies, the value is sent with the update
			// and read back afterwards.
			IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);

			bool hasPrimaryKey=HasPrimaryKey(bo);
			bool hasNonPrimaryKey=HasNonPrimaryKey(bo);
			if(hasPrimaryKey==true)
			{
				if(hasNonPrimaryKey)
				{

					_writeMethodComment(csStreamW,
						"Update",
						string.Format("This method updates one {0} record in the store",bo.DataObject.StrippedEntityName),
						"void",
						bo.ClassName);
					csStreamW.WriteLine("\t\tpublic virtual void Update()");
					csStreamW.WriteLine("\t\t{");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\tDoing(this);");
					csStreamW.WriteLine(string.Format("\t\t\t{0} {1} = new {0}();",bo.DataObject.ClassName, bo.DataObject.ParameterName));
					csStreamW.WriteLine(string.Format("\t\t\tRegisterDataObject({0});",bo.DataObject.ParameterName));
					csStreamW.WriteLine(string.Format("\t\t\tBeginTransaction(\"{0}\");",transName));
					csStreamW.WriteLine("\t\t\ttry");
					csStreamW.WriteLine("\t\t\t{");
					foreach(IEntityField field in bo.DataObject.Entity.Fields)
					{
						// Computed fields are not sent to the data object. All fields, computed
						// ones included, are copied back after the commit, so whatever the data
						// object holds after Update replaces the member fields.
						if(!field.IsComputed)
							csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo,field	,"\t\t\t\t"));
					}

                    if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
                    {
                        if (bo.DataObject.Entity.EntityType!="VIEW")
                        {
                            if (HasPrimaryKey(bo) == true && HasNonPrimaryKey(bo) == true)
                            {
                                csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo , concurrencyField, "\t\t\t\t"));
                            }
                        }
                    }

					// Update and commit come before the read-back, so the member fields and
					// _isDirty change only after both succeed. A failure leaves the business
					// object as it was before the call.
					csStreamW.WriteLine(string.Format("\t\t\t\t{0}.Update();",bo.DataObject.ParameterName));
					csStreamW.WriteLine("\t\t\t\tCommitTransaction();");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\t\tDone(this);");
					csStreamW.WriteLine("\t\t\t\t");

					foreach(IEntityField field in bo.DataObject.Entity.Fields)
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(field.FieldName), bo.DataObject.ParameterName , CsPropertyName(field.FieldName)));

					if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
					{
						if(bo.DataObject.Entity.EntityType!="VIEW")
						{
							if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
							{
								csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(concurrencyField.FieldName),bo.DataObject.ParameterName, CsPropertyName(concurrencyField.FieldName)));
							}
						}
					}

					csStreamW.WriteLine("\t\t\t\t_isDirty = false;");
					csStreamW.WriteLine("\t\t\t}");
					if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
						csStreamW.WriteLine("\t\t\tcatch");
					else
						csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
					csStreamW.WriteLine("\t\t\t{");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
					csStreamW.WriteLine(string.Format("\t\t\t\tRollbackTransaction(\"{0}\");",transName));
					if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
						csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
					else
						csStreamW.WriteLine("\t\t\t\tthrow;");
					csStreamW.WriteLine("\t\t\t}");
					csStreamW.WriteLine("\t\t}");
				}
			}
		}

		///<summary>
		///Writes the method interface signatures for the class' SaveNew method.
		///</summary>
		protected static void _writeMethodInterfaces_SaveNew(BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// SaveNew is declared for every non-view entity, whether or not it has a key.
			_writeMethodComment(csStreamW,
				"SaveNew",
				string.Format("This method persists a new {0} record to the store",bo.DataObject.StrippedEntityName),
				"void",
				"");
			csStreamW.WriteLine("\t\tvoid SaveNew();");
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes the method implementations for the class' SaveNew method.
		///</summary>
		protected virtual void _writeMethods_SaveNew(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The transaction name is "savenew" plus the class name, shortened when it is 33
			// characters or longer.
			string transName=string.Format("savenew{0}",bo.ClassName);
			transName=GetTransactionName(transName);

			IEntityField concurrencyField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);

			_writeMethodComment(csStreamW,"SaveNew",string.Format("This method persists a new {0} record to the store",bo.DataObject.StrippedEntityName),"void","");
			csStreamW.WriteLine("\t\tpublic virtual void SaveNew()");
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			csStreamW.WriteLine(string.Format("\t\t\t{0} {1} = new {0}();",bo.DataObject.ClassName, bo.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\tRegisterDataObject({0});",bo.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\tBeginTransaction(\"{0}\");",transName));
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// Insert receives every field except computed, identity and concurrency ones. All
			// fields are then copied back from the data object, so values it holds after Insert,
			// identity and concurrency values included, reach the business object.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (!field.IsComputed)
                {
                    if(!field.IsIdentity && !field.IsConcurrency)
					    csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo,field	,"\t\t\t\t"));
                }
            }
			
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}.Insert();",bo.DataObject.ParameterName));

			csStreamW.WriteLine("\t\t\t\tCommitTransaction();");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			csStreamW.WriteLine("\t\t\t\t");

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(field.FieldName), bo.DataObject.ParameterName , CsPropertyName(field.FieldName)));

			if(iDataSource.GeneralSettings.GenerateConcurrencyManagement)
			{
				if(bo.DataObject.Entity.EntityType!="VIEW")
				{
					if(HasPrimaryKey(bo)==true && HasNonPrimaryKey(bo) == true)
					{
						csStreamW.WriteLine(string.Format("\t\t\t\t{0} = {1}.{2};",CsVariableName(concurrencyField.FieldName),bo.DataObject.ParameterName, CsPropertyName(concurrencyField.FieldName)));
					}
				}
			}

			// _isDirty is cleared inside the try, after the read-back, so a failed insert leaves
			// the object marked as changed.
			csStreamW.WriteLine("\t\t\t\t_isDirty = false;");
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			csStreamW.WriteLine(string.Format("\t\t\t\tRollbackTransaction(\"{0}\");",transName));
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes an assignment line for the given field and data accessor variable/instance.
		///</summary>
		protected static string _writeLineHelperBoValueToDao(IBusinessObject bo, IEntityField field, string indent)
		{
			// Produces indent plus "daoParam.Prop = _field;", copying a business member field into
			// the data object's property. The names come from the data object's parameter name,
			// CsPropertyName and CsVariableName.
			string retVal="";
			retVal = string.Format(indent + "{0}.{1} = {2};",
				bo.DataObject.ParameterName,
				CsPropertyName(field.FieldName),
				CsVariableName(field.FieldName));
			return retVal;
		}

		///<summary>
		///Writes an assignment line for the given field and data accessor variable/instance.
		///</summary>
		protected static string _writeLineHelperStaticBoValueToDao(IBusinessObject bo, IEntityField field, string indent)
		{
			// Produces indent plus "daoParam.Prop = boParam.Prop;", reading from a business object
			// parameter instead of this object's fields. It serves generated static methods, which
			// have no instance fields. The format places argument 3 before argument 2.
			string retVal="";
			retVal = string.Format(indent + "{0}.{1} = {3}.{2};",
				bo.DataObject.ParameterName,
				CsPropertyName(field.FieldName),
				CsPropertyName(field.FieldName),
				bo.ParameterName);
			return retVal;
		}

		///<summary>
		///Writes an assignment line for the given field and data accessor variable/instance.
		///</summary>
		protected static string _writeLineHelperStaticCollectionBoValueToDao(IBusinessObject bo, IEntityField field, string indent)
		{
			// Gives the same assignment form as the static helper, reading from the parameter of
			// the given business object. _writeAddChildObject uses it to copy a supplied child
			// object's properties.
			string retVal="";
			retVal = string.Format(indent + "{0}.{1} = {3}.{2};",
				bo.DataObject.ParameterName,
				CsPropertyName(field.FieldName),
				CsPropertyName(field.FieldName),
				bo.ParameterName);
			return retVal;
		}

		///<summary>
		///Writes the method interface signatures for the class' collection methods.
		///</summary>
		protected static void _writeMethodInterfaces_Collections(IDataSource iDataSource,BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The prefix is "I" whenever interface definitions are on, which is always the case on
			// the path that writes interface files.
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";

			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					IBusinessObject colBO=colObj.BusinessObject;
					// recurring relationships
					string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(colObj.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);
					_writeMethodComment(
						csStreamW,
						string.Format("{0}Collection",colObjMemberName),
						string.Format("This method returns its collection of {0} objects",colBO.ClassName),
						string.Format("IList[{0}]",prefix + colBO.ClassName),
						bo.ClassName);
					csStreamW.WriteLine(string.Format("\t\tIList<{1}{0}> {2}Collection();",colBO.ClassName,prefix,colObjMemberName));
					csStreamW.WriteLine("\t\t");
				}
			}
		}

		///<summary>
		///Writes the method implementations for the class' collection methods.
		///</summary>
		protected virtual void _writeMethods_Collections(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Writes, in order: a static all-rows collection and its count, the search-field pair
			// when a WCF linked project is configured, one lazy accessor per selected child
			// collection, and the three IQueryableCollection members Projections, Collection<T>
			// and CollectionCount that Criteria<T> calls through a fresh instance.
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";

			csStreamW.WriteLine("\t\t");
			_writeMethodComment(csStreamW,
				string.Format("{0}Collection",bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection of {0} objects",bo.ClassName),
				string.Format("List[{0}]",prefix + bo.ClassName),
				"");
			// The all-rows method is static and named from the stripped entity name, for example
			// CustomerCollection.
			csStreamW.WriteLine(string.Format("\t\tpublic static IList<{2}{0}> {1}Collection()",bo.ClassName,bo.DataObject.StrippedEntityName,prefix));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(null);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// Two lists are declared: the result named from the business parameter name and the
			// raw rows named from the data parameter name, filled by the data class's SelectAll.
			// Each row is then wrapped by the data-object constructor.
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<{2}{0}> {1}Collection = new List<{2}{0}>();",bo.ClassName, bo.ParameterName,prefix));
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<{2}{0}> {1}Collection = {0}.SelectAll();",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(null);");
			csStreamW.WriteLine("\t\t\t");
			csStreamW.WriteLine(string.Format("\t\t\t\tforeach({2}{0} {1} in {1}Collection)",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Add(new {1}({2}));",bo.ParameterName,bo.ClassName,bo.DataObject.ParameterName));
			csStreamW.WriteLine("\t\t\t");
			csStreamW.WriteLine(string.Format("\t\t\t\treturn {0}Collection;",bo.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(null, ex);");
			// With exception handling on, the generated catch must still return a value, so after
			// Handle the collection methods return null and the count methods return -1. Without
			// it, the exception is rethrown.
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			csStreamW.WriteLine("\t\t");
			_writeMethodComment(csStreamW,
				string.Format("{0}CollectionCount",bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection count of {0} objects",bo.ClassName),
				string.Format("Int32"),
				"");
			csStreamW.WriteLine(string.Format("\t\tpublic static Int32 {0}CollectionCount()",bo.DataObject.StrippedEntityName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(null);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The count comes from the data class's SelectAllCount without loading rows.
			csStreamW.WriteLine(string.Format("\t\t\t\tInt32 objCount = {0}.SelectAllCount();",bo.DataObject.ClassName));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(null);");
			csStreamW.WriteLine(string.Format("\t\t\t\treturn objCount;",bo.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(null, ex);");
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
				csStreamW.WriteLine("\t\t\t\treturn -1;");
			}
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");


			// wcf search collection method
			if(iDataSource.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wcf))
			{
				csStreamW.WriteLine("\t\t");
				_writeMethodComment(csStreamW,
					string.Format("{0}CollectionFromSearchFields",bo.DataObject.StrippedEntityName),
					string.Format("This method returns the collection of {0} objects, filtered by a search object",bo.ClassName),
					string.Format("List<{1}{0}>",bo.ClassName,prefix),
					"");
				csStreamW.WriteLine(string.Format("\t\tpublic static IList<{3}{0}> {1}CollectionFromSearchFields({3}{0} {2})",bo.ClassName,bo.DataObject.StrippedEntityName,bo.ParameterName,prefix));
				csStreamW.WriteLine("\t\t{");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine(string.Format("\t\t\tDoing({0});",bo.ParameterName));
				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");
				// A data object is created only to carry the search values into
				// SelectAllBySearchFields, without a connection registration.
				csStreamW.WriteLine(string.Format("\t\t\t\tIList<{2}{0}> {1}Collection = new List<{2}{0}>();",bo.ClassName, bo.ParameterName,prefix));
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} {1} = new {0}();",bo.DataObject.ClassName, bo.DataObject.ParameterName));
				// Field values are copied from the search object into the new data object. Fields
				// whose SQL parameter type is text, ntext, image, sql_variant or xml are left out,
				// so those columns never take part in the filter.
				foreach(IEntityField field in bo.DataObject.Entity.Fields)
				{
					// translate all intrinsic types
					if(field.SqlParamDataType!="text" && field.SqlParamDataType!="ntext" && field.SqlParamDataType!="image" && field.SqlParamDataType!="sql_variant" && field.SqlParamDataType!="xml")
						csStreamW.WriteLine(_writeLineHelperStaticBoValueToDao(bo,field	,"\t\t\t\t"));
				}
				csStreamW.WriteLine(string.Format("\t\t\t\tIList<{2}{0}> {1}Collection = {0}.SelectAllBySearchFields({1});",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine(string.Format("\t\t\t\tDone({0});",bo.ParameterName));
				csStreamW.WriteLine("\t\t\t");
				// The loop variable is "res" plus the data parameter name, because the plain
				// parameter name is already taken by the search data object declared above.
				csStreamW.WriteLine(string.Format("\t\t\t\tforeach({2}{0} res{1} in {1}Collection)",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
				csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Add(new {1}(res{2}));",bo.ParameterName,bo.ClassName,bo.DataObject.ParameterName));
				csStreamW.WriteLine("\t\t\t");
				csStreamW.WriteLine(string.Format("\t\t\t\treturn {0}Collection;",bo.ParameterName));
				csStreamW.WriteLine("\t\t\t}");
				if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					csStreamW.WriteLine("\t\t\tcatch");
				else
					csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
				csStreamW.WriteLine("\t\t\t{");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine("\t\t\t\tFailed(null, ex);");
				if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
					csStreamW.WriteLine("\t\t\t\treturn null;");
				}
				else
					csStreamW.WriteLine("\t\t\t\tthrow;");
				csStreamW.WriteLine("\t\t\t}");
				csStreamW.WriteLine("\t\t}");
				csStreamW.WriteLine("\t\t");
				
				csStreamW.WriteLine("\t\t");
				_writeMethodComment(csStreamW,
					string.Format("{0}CollectionFromSearchFieldsCount",bo.DataObject.StrippedEntityName),
					string.Format("This method returns the collection count of {0} objects, filtered by a search object",bo.ClassName),
					string.Format("Int32"),
					"");
				// The count variant builds the same search data object but calls
				// SelectAllBySearchFieldsCount. The prefix argument in its format call has no
				// placeholder.
				csStreamW.WriteLine(string.Format("\t\tpublic static Int32 {1}CollectionFromSearchFieldsCount({3}{0} {2})",bo.ClassName,bo.DataObject.StrippedEntityName,bo.ParameterName,prefix));
				csStreamW.WriteLine("\t\t{");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine(string.Format("\t\t\tDoing({0});",bo.ParameterName));
				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");
				csStreamW.WriteLine(string.Format("\t\t\t\t{0} {1} = new {0}();",bo.DataObject.ClassName, bo.DataObject.ParameterName));
				// This copy loop must skip the same SQL types as the search method above, or the
				// count and the list would filter differently.
				foreach(IEntityField field in bo.DataObject.Entity.Fields)
				{
					// translate all intrinsic types
					if(field.SqlParamDataType!="text" && field.SqlParamDataType!="ntext" && field.SqlParamDataType!="image" && field.SqlParamDataType!="sql_variant" && field.SqlParamDataType!="xml")
						csStreamW.WriteLine(_writeLineHelperStaticBoValueToDao(bo,field	,"\t\t\t\t"));
				}
				csStreamW.WriteLine(string.Format("\t\t\t\tInt32 objCount = {0}.SelectAllBySearchFieldsCount({1});",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine(string.Format("\t\t\t\tDone({0});",bo.ParameterName));
				csStreamW.WriteLine(string.Format("\t\t\t\treturn objCount;"));
				csStreamW.WriteLine("\t\t\t}");
				if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					csStreamW.WriteLine("\t\t\tcatch");
				else
					csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
				csStreamW.WriteLine("\t\t\t{");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
					csStreamW.WriteLine("\t\t\t\tFailed(null, ex);");
				if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
					csStreamW.WriteLine("\t\t\t\treturn -1;");
				}
				else
					csStreamW.WriteLine("\t\t\t\tthrow;");
				csStreamW.WriteLine("\t\t\t}");
				csStreamW.WriteLine("\t\t}");
				csStreamW.WriteLine("\t\t");
			}
			// end wcf search collection method


			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					IBusinessObject colBO=colObj.BusinessObject;
					// recurring relationships
					string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(colObj.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);
					// The member variable name follows the rule in _writeMemberVariables, while
					// the method name follows the shorter rule without underscore or class prefix.
					// Both are needed because the accessor calls the load method and returns the
					// field.
					string colObjMemberVariableName=(colBO.ClassName==bo.ClassName?"_"+iDataSource.BOPreferences.ClassPrefix.ToLower()+CsPropertyName(colObj.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.MemberVariableName);
					_writeMethodComment(
						csStreamW,
						string.Format("{0}Collection",colObjMemberName),
						string.Format("This method returns its collection of {0} objects",colBO.ClassName),
						string.Format("IList[{0}]",prefix + colBO.ClassName),
						bo.ClassName);
					csStreamW.WriteLine(string.Format("\t\tpublic virtual IList<{1}{0}> {2}Collection()",colBO.ClassName,prefix,colObjMemberName));
					csStreamW.WriteLine("\t\t{");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\tDoing(this);");
					csStreamW.WriteLine("\t\t\ttry");
					csStreamW.WriteLine("\t\t\t{");
					// The accessor loads lazily: a null list triggers Load...Collection, and the
					// cached list is returned wrapped by AsReadOnly. Callers therefore cannot add
					// to it directly and use the Add method instead. Calling the load method again
					// refreshes the cache.
					csStreamW.WriteLine(string.Format("\t\t\t\tif({0}Collection == null)",colObjMemberVariableName));
					csStreamW.WriteLine(string.Format("\t\t\t\t\tLoad{0}Collection();",colObjMemberName));
					csStreamW.WriteLine("\t\t\t\t");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\t\tDone(this);");
					csStreamW.WriteLine(string.Format("\t\t\t\treturn {0}Collection.AsReadOnly();",colObjMemberVariableName));
					csStreamW.WriteLine("\t\t\t}");
					if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
						csStreamW.WriteLine("\t\t\tcatch");
					else
						csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
					csStreamW.WriteLine("\t\t\t{");
					if(iDataSource.GeneralSettings.GenerateLoggingSupport)
						csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
					if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					{
						csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
						csStreamW.WriteLine("\t\t\t\treturn null;");
					}
					else
						csStreamW.WriteLine("\t\t\t\tthrow;");
					csStreamW.WriteLine("\t\t\t}");
					csStreamW.WriteLine("\t\t}");
					csStreamW.WriteLine("\t\t");
				}
			}

			// criteria based query methods
			csStreamW.WriteLine("\t\t");
			_writeMethodComment(
				csStreamW,
				string.Format("Projections"),
				string.Format("This method returns the collection of projections, ordered and filtered by optional criteria"),
				string.Format("List<{1}{0}>",bo.ClassName,prefix),
				"ICriteria icriteria");
			// Projections takes object, not ICriteria, to match the IQueryableCollection
			// signature. A null argument passes null lists and null skip and take to
			// SelectAllByCriteriaProjection, and a non-ICriteria argument makes the generated cast
			// throw.
			csStreamW.WriteLine(string.Format("\t\tpublic virtual IDictionary<string, IList<object>> Projections(object o)",bo.DataObject.StrippedEntityName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			// Each part of the criteria is read separately: projections, filter criteria,
			// ordering, take and skip. They are passed in the order the data-layer method takes
			// them, with skip before take.
			csStreamW.WriteLine("\t\t\t\tIList<IDataProjection> lstDataProjection = (icriteria == null) ? null : icriteria.ListDataProjection();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataOrderBy> lstDataOrder = (icriteria == null) ? null : icriteria.ListDataOrder();");
			csStreamW.WriteLine("\t\t\t\tIDataTake dataTake = (icriteria == null) ? null : icriteria.DataTake();");
			csStreamW.WriteLine("\t\t\t\tIDataSkip dataSkip = (icriteria == null) ? null : icriteria.DataSkip();");
			csStreamW.WriteLine(string.Format("\t\t\t\tIDictionary<string, IList<object>> retObj = {0}.SelectAllByCriteriaProjection(lstDataProjection, lstDataCriteria, lstDataOrder, dataSkip, dataTake);",bo.DataObject.ClassName));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDone(this);");
			csStreamW.WriteLine(string.Format("\t\t\t\treturn retObj;"));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			csStreamW.WriteLine("\t\t");
			_writeMethodComment(
				csStreamW,
				string.Format("{0}Collection<T>",bo.DataObject.StrippedEntityName),
				string.Format("This method implements the IQueryable Collection<T> method, returning a collection of {0} objects, filtered by optional criteria",bo.ClassName),
				string.Format("IList<T>"),
				"object o");
			// Collection<T> wraps each data row in a new business object and converts it with
			// (T)(object), the double cast C# needs to turn a concrete class into an unconstrained
			// type parameter. An incompatible T throws InvalidCastException at that cast, although
			// Criteria<T>.List checks the type before calling.
			csStreamW.WriteLine(string.Format("\t\tpublic virtual IList<T> Collection<T>(object o)",bo.DataObject.StrippedEntityName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<T> {0}Collection = new List<T>();",bo.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();",bo.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<IDataOrderBy> lstDataOrder = (icriteria == null) ? null : icriteria.ListDataOrder();",bo.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tIDataTake dataTake = (icriteria == null) ? null : icriteria.DataTake();",bo.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tIDataSkip dataSkip = (icriteria == null) ? null : icriteria.DataSkip();",bo.ParameterName));			
			// The criteria query returns raw data objects in the order and page the criteria
			// request. Wrapping keeps that order.
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<{2}{0}> {1}Collection = {0}.SelectAllByCriteria(lstDataCriteria, lstDataOrder, dataSkip, dataTake);",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			csStreamW.WriteLine("\t\t\t");
			csStreamW.WriteLine(string.Format("\t\t\t\tforeach({2}{0} res{1} in {1}Collection)",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Add((T)(object)new {1}(res{2}));",bo.ParameterName,bo.ClassName,bo.DataObject.ParameterName));
			csStreamW.WriteLine("\t\t\t");
			csStreamW.WriteLine(string.Format("\t\t\t\treturn {0}Collection;",bo.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			csStreamW.WriteLine("\t\t");
			_writeMethodComment(
				csStreamW,
				string.Format("{0}CollectionCount",bo.DataObject.StrippedEntityName),
				string.Format("This method implements the IQueryable CollectionCount method, returning a collection count of {0} objects, filtered by optional criteria",bo.ClassName),
				string.Format("Int32"),
				"object o");
			// CollectionCount passes only the filter criteria, so ordering, skip and take do not
			// change the count.
			csStreamW.WriteLine(string.Format("\t\tpublic virtual Int32 CollectionCount(object o)",bo.DataObject.StrippedEntityName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();",bo.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tInt32 objCount = {0}.SelectAllByCriteriaCount(lstDataCriteria);",bo.DataObject.ClassName, bo.DataObject.ParameterName,prefix));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			csStreamW.WriteLine(string.Format("\t\t\t\treturn objCount;",bo.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn -1;");
			}
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes all of the method interface signatures for a business object.
		///</summary>
		protected virtual void _writeMethodInterfaces(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// Views get no SaveNew, Update or Delete signatures, matching the view test in
			// _writeMethods, so the interface never declares a method the class lacks.
			if(bo.DataObject.Entity.EntityType!="VIEW")
			{
				_writeMethodInterfaces_SaveNew(bo, csStreamW);
				_writeMethodInterfaces_Update(bo, csStreamW);
				_writeMethodInterfaces_Delete(bo, csStreamW);
			}
			_writeMethodInterfaces_Collections(iDataSource,bo, csStreamW);
			
			// This writer runs only when interface definitions are on, so the fixed "I" in the Add
			// signature names the child's generated interface and agrees with the prefix used in
			// the class.
			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					IBusinessObject colBO=colObj.BusinessObject;
					// recurring relationships
					string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(colObj.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);

					_writeMethodComment(csStreamW,
						string.Format("Load{0}Collection",colObjMemberName),
						string.Format("This method loads the internal collection of {0} objects from storage. \r\n\t\t///Call this if you need to ensure the collection is up-to-date (concurrency)",colBO.ClassName),
						"void",
						"");
					// The Load, Add and DeleteAll signatures use the same member name rule as
					// their implementations in _writeLoadChildCollection, _writeAddChildObject and
					// _writeDeleteAllChildObjects.
					csStreamW.WriteLine(string.Format("\t\tvoid Load{0}Collection();",colObjMemberName));
					csStreamW.WriteLine("\t\t");

					_writeMethodComment(
						csStreamW,
						string.Format("Add{0}",colObjMemberName),
						string.Format("This method persists a {0} object to the database collection",colBO.ClassName),
						"void",
						colBO.ClassName);
					csStreamW.WriteLine(string.Format("\t\tvoid Add{0}(I{1} {2});",colObjMemberName,colBO.ClassName,colBO.ParameterName));
					csStreamW.WriteLine("\t\t");

					_writeMethodComment(
						csStreamW,
						string.Format("DeleteAll{0}",colObjMemberName),
						string.Format("This method deletes all {0} objects from its collection",colBO.ClassName),
						"void",
						"");
					csStreamW.WriteLine(string.Format("\t\tvoid DeleteAll{0}();",colObjMemberName));
					csStreamW.WriteLine("\t\t");
				}
			}
		}

		///<summary>
		///Writes all of the method implementations for a business object.
		///</summary>
		protected virtual void _writeMethods(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// This mirrors _writeMethodInterfaces, with the same view test and the same trio per
			// selected collection, so every interface member has an implementation. Update and
			// Delete apply their own key tests inside, matching their interface writers.
			if(bo.DataObject.Entity.EntityType!="VIEW")
			{
				_writeMethods_SaveNew(iDataSource, bo, csStreamW);
				_writeMethods_Update(iDataSource, bo, csStreamW);
				_writeMethods_Delete(iDataSource, bo, csStreamW);
			}
			_writeMethods_Collections(iDataSource, bo, csStreamW);
			
			foreach(CollectionObject colObj in bo.EntityCollections)
			{
				if(colObj.Selected==true)
				{
					_writeLoadChildCollection(iDataSource, bo, colObj, csStreamW);
					_writeAddChildObject(iDataSource, bo, colObj, csStreamW);
					_writeDeleteAllChildObjects(iDataSource, bo, colObj, csStreamW);
				}
			}
		}

		///<summary>
		///Writes the load child collection method for the given child collection.
		///</summary>
		protected virtual void _writeLoadChildCollection(IDataSource iDataSource,BusinessObject bo,CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			// The child business object describes the collection's element type, while the foreign
			// and primary key fields on collectionObject link child rows to this object.
			IBusinessObject colBO=collectionObject.BusinessObject;
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";
			// recurring relationships
			string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);
			string colObjMemberVariableName=(colBO.ClassName==bo.ClassName?"_"+iDataSource.BOPreferences.ClassPrefix.ToLower()+CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.MemberVariableName);

			_writeMethodComment(csStreamW,
				string.Format("Load{0}Collection",colObjMemberName),
				string.Format("This method loads the internal collection of {0} objects from storage. \r\n\t\t///Call this if you need to ensure the collection is up-to-date (concurrency)",colBO.ClassName),
				"void",
				"");
			csStreamW.WriteLine(string.Format("\t\tpublic virtual void Load{0}Collection()",colObjMemberName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The cached list is replaced with a new empty list before querying, so reloading
			// discards earlier contents instead of appending to them.
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}Collection = new List<{1}>();", colObjMemberVariableName,prefix + colBO.ClassName));
			// The child data class's SelectAllBy method for the foreign key property receives this
			// object's key expression from CsVariableNameNullableBOType, and so returns the
			// children whose foreign key points at this object.
			csStreamW.WriteLine(string.Format("\t\t\t\tIList<{0}> {1}Collection = {2}.SelectAllBy{3}({4});",prefix + collectionObject.BusinessObject.DataObject.ClassName , collectionObject.BusinessObject.DataObject.ParameterName , collectionObject.BusinessObject.DataObject.ClassName , CsPropertyName(collectionObject.ForeignKeyField.FieldName) , CsVariableNameNullableBOType(collectionObject.PrimaryKeyField)));
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			csStreamW.WriteLine("\t\t\t\t");
			// Each child data object is wrapped through the child's data-object constructor, so
			// the cache holds business objects typed by the prefix rule.
			csStreamW.WriteLine(string.Format("\t\t\t\tforeach({0}{1} {2} in {2}Collection)",prefix, collectionObject.BusinessObject.DataObject.ClassName, collectionObject.BusinessObject.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Add(new {1}({2}));",colObjMemberVariableName,colBO.ClassName,collectionObject.BusinessObject.DataObject.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}


		///<summary>
		///Writes the add child object method for the given collection.
		///</summary>
		protected virtual void _writeAddChildObject(IDataSource iDataSource, BusinessObject bo, CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			// The transaction name is "add" plus the collection member name, shortened when it is
			// 33 characters or longer.
			string transName="";
			IBusinessObject colBO=collectionObject.BusinessObject;
			string prefix=iDataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"";
			// recurring relationships
			string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);
			string colObjMemberVariableName=(colBO.ClassName==bo.ClassName?"_"+iDataSource.BOPreferences.ClassPrefix.ToLower()+CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.MemberVariableName);
			
			transName=string.Format("add{0}",colObjMemberName);
			transName=GetTransactionName(transName);
		
			_writeMethodComment(csStreamW,
				string.Format("Add{0}",colObjMemberName),
				string.Format("This method persists a {0} object to the database collection",colBO.ClassName),
				"void",
				colBO.ClassName);
			csStreamW.WriteLine(string.Format("\t\tpublic virtual void Add{0}({3}{1} {2})",colObjMemberName,colBO.ClassName,colBO.ParameterName,prefix));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			// The child row is inserted through a new data object registered on this parent's
			// connection provider, so the insert joins the parent's transaction and not the
			// child's.
			csStreamW.WriteLine(string.Format("\t\t\t{0} {1} = new {0}();",colBO.DataObject.ClassName, colBO.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\tRegisterDataObject({0});",colBO.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\tBeginTransaction(\"{0}\");",transName));
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			foreach(IEntityField field in colBO.DataObject.Entity.Fields)
			{
				// Every child field except the foreign key and computed fields is copied from the
				// supplied child. The foreign key is then set from this object's key, so any value
				// the caller put there is replaced.
				if(field.FieldName!=collectionObject.ForeignKeyField.FieldName && !field.IsComputed)
					csStreamW.WriteLine(_writeLineHelperStaticCollectionBoValueToDao(colBO,field	,"\t\t\t\t"));
			}
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}.{1} = {2};",colBO.DataObject.ParameterName,CsPropertyName(collectionObject.ForeignKeyField.FieldName),CsVariableNameNullableBOType(collectionObject.PrimaryKeyField)));
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}.Insert();",colBO.DataObject.ParameterName));
			csStreamW.WriteLine("\t\t\t\tCommitTransaction();");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			csStreamW.WriteLine("\t\t\t\t");
			// After commit the child is rebuilt from the data object. Assigning to the parameter
			// rebinds only the local variable, so the refreshed object goes into the cache while
			// the caller's reference keeps the original object. When the collection was never
			// loaded nothing is appended, and the first access loads it from storage anyway.
			csStreamW.WriteLine("\t\t\t\t/*pick up any primary keys, computed values etc*/");
			csStreamW.WriteLine(string.Format("\t\t\t\t{0} = new {1}({2});",colBO.ParameterName,colBO.ClassName,colBO.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\t\tif({0}Collection != null)",colObjMemberVariableName));
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Add({1});",colObjMemberVariableName,colBO.ParameterName));
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			csStreamW.WriteLine(string.Format("\t\t\t\tRollbackTransaction(\"{0}\");",transName));
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Writes the delete child collection objects method for the given collection.
		///</summary>
		protected virtual void _writeDeleteAllChildObjects(IDataSource iDataSource, BusinessObject bo, CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			string transName="";
			IBusinessObject colBO=collectionObject.BusinessObject;
			// recurring relationships
			string colObjMemberName=(colBO.ClassName==bo.ClassName?CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.DataObject.StrippedEntityName);
			string colObjMemberVariableName=(colBO.ClassName==bo.ClassName?"_"+iDataSource.BOPreferences.ClassPrefix.ToLower()+CsPropertyName(collectionObject.ForeignKeyField.FieldName)+colBO.DataObject.StrippedEntityName:colBO.MemberVariableName);
			
			// The transaction name is "deleteAll" plus the collection member name, shortened like
			// the others.
			transName=string.Format("deleteAll{0}",colObjMemberName);
			transName=GetTransactionName(transName);

			_writeMethodComment(csStreamW,
				string.Format("DeleteAll{0}",colObjMemberName),
				string.Format("This method deletes all {0} objects from its collection",colBO.ClassName),
				"void",
				"");
			csStreamW.WriteLine(string.Format("\t\tpublic virtual void DeleteAll{0}()",colObjMemberName));
			csStreamW.WriteLine("\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\tDoing(this);");
			// RegisterDataObject(null) only makes sure a connection provider exists, since no data
			// object instance is created. The static DeleteAllBy call receives ConnectionProvider
			// explicitly and so runs inside the transaction.
			csStreamW.WriteLine(string.Format("\t\t\tRegisterDataObject(null);",colBO.DataObject.ClassName, colBO.DataObject.ParameterName));
			csStreamW.WriteLine(string.Format("\t\t\tBeginTransaction(\"{0}\");",transName));
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The delete goes through the child data class's static DeleteAllBy method for the
			// foreign key, using this object's key expression as in the load method.
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}.DeleteAllBy{1}(ConnectionProvider, {2});",colBO.DataObject.ClassName , CsPropertyName(collectionObject.ForeignKeyField.FieldName) , CsVariableNameNullableBOType(collectionObject.PrimaryKeyField)));
			csStreamW.WriteLine("\t\t\t\tCommitTransaction();");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tDone(this);");
			// After commit the cached list is cleared and set to null, so the next accessor call
			// reloads from storage and reflects the deletion.
			csStreamW.WriteLine(string.Format("\t\t\t\tif({0}Collection != null)",colObjMemberVariableName));
			csStreamW.WriteLine("\t\t\t\t{");
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection.Clear();",colObjMemberVariableName));
			csStreamW.WriteLine(string.Format("\t\t\t\t\t{0}Collection = null;",colObjMemberVariableName));
			csStreamW.WriteLine("\t\t\t\t}");
			csStreamW.WriteLine("\t\t\t}");
			if(!iDataSource.GeneralSettings.GenerateLoggingSupport && !iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\tcatch");
			else
				csStreamW.WriteLine("\t\t\tcatch(Exception ex)");
			csStreamW.WriteLine("\t\t\t{");
			if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				csStreamW.WriteLine("\t\t\t\tFailed(this, ex);");
			csStreamW.WriteLine(string.Format("\t\t\t\tRollbackTransaction(\"{0}\");",transName));
			if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
			else
				csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		///<summary>
		///Trims the transaction name if it is too long.
		///</summary>
		protected static string GetTransactionName(string transName)
		{
			// if the name is too long, trim it and append a random suffix to keep it unique
			if(transName.Length<33)
				return transName;
			// Names shorter than 33 characters come back unchanged. Longer ones keep their first
			// 28 characters and get a number from 0 to 9998 appended, so the result is at most 32
			// characters. A 40-character name becomes its first 28 characters followed by, for
			// instance, 417.
			transName=transName.Substring(0,28);
			Random rand = new Random(DateTime.Now.Millisecond);
			int rndVal=rand.Next(9999);
			transName+=rndVal.ToString();
			return transName;
		}

		///<summary>
		///Determines if a given object has a primary key field.
		///</summary>
		protected static bool HasPrimaryKey(BusinessObject bo)
		{
			// Views count as having no key, whatever their fields are flagged as. That is why
			// views get no Update, no Delete and no IUnitOfWorkEntity.
			if(bo.DataObject.Entity.EntityType=="VIEW")
				return false;
			bool hasPrimaryKey=false;
			// Otherwise the test stops at the first key field. An empty field list gives false.
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				if(field.IsPrimaryKey==true)
				{
					hasPrimaryKey=true;
					break;
				}
			}
			return hasPrimaryKey;
		}

		///<summary>
		///Determines if a given object has a non-primary key field.
		///</summary>
		protected static bool HasNonPrimaryKey(BusinessObject bo)
		{
			// Returns true as soon as any field is outside the key. An entity whose fields are all
			// key columns returns false and so gets no Update, and an empty field list also gives
			// false. Unlike HasPrimaryKey, this test does not check for views.
			bool hasNonPrimaryKey=false;
			foreach(IEntityField field in bo.DataObject.Entity.Fields)
			{
				if(field.IsPrimaryKey==false)
				{
					hasNonPrimaryKey=true;
					break;
				}
			}
			return hasNonPrimaryKey;
		}

		///<summary>
		///Writes the base criteria file.
		///</summary>
		protected virtual void WriteBaseCriteriaClass(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes Criteria.cs into the implementation folder. It holds Projection, Criteria<T>,
			// OrderBy, Skip, Take and the criterion hierarchy, all turned into data-layer objects
			// such as IDataCriterion from the imported data namespaces before a query runs.
			bool generateInterfaceDefinitions=iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			
			string targetPath = iDataSource.BOPreferences.ImplementationFolder; 
			string filename="Criteria.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter csStreamW=new StreamEscapedWriter( filename,false))
			{
				csStreamW.WriteLine("/*************************************************************");
				csStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				csStreamW.WriteLine("**************************************************************/");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("using System;");
				// System.Linq is needed by the generated EvaluateSubQueries, which uses Select and
				// ToArray, and by the Single and First helpers.
				csStreamW.WriteLine("using System.Linq;");
				csStreamW.WriteLine("using System.Collections.Generic;");
				if(iDataSource.BOPreferences.IncludeWcfAttributes)
					csStreamW.WriteLine("using System.Runtime.Serialization;");
				csStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				csStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ".Interfaces;");
				if((iDataSource.DAOPreferences.ClassNamespace)!=iDataSource.BOPreferences.ClassNamespace)
					csStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace));
				csStreamW.WriteLine("");

				csStreamW.WriteLine(string.Format("namespace {0}" ,iDataSource.BOPreferences.ClassNamespace));
				csStreamW.WriteLine("{");
				csStreamW.WriteLine("	#region implementation");
				csStreamW.WriteLine("");
				// A projection names one member to return. DataProjection copies that name into a
				// new data-layer DataProjection each time it is called.
				csStreamW.WriteLine("	public partial class Projection : IProjection");
		 		csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public Projection(string member) { Member = member; }");
                csStreamW.WriteLine("		public IDataProjection DataProjection() { return new DataProjection() { Member = this.Member }; }");
				csStreamW.WriteLine("		public string Member { get; set; }");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// Criteria<T> collects criteria, orderings, projections, skip and take. The
				// constraint lets it create a T and call that instance's IQueryableCollection
				// members to run the query.
				csStreamW.WriteLine("	public partial class Criteria<T> : ICriteria where T : IQueryableCollection, new()");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		List<IProjection> _listProjection = new List<IProjection>();");
				csStreamW.WriteLine("		List<ICriterion> _listCriterion = new List<ICriterion>();");
				csStreamW.WriteLine("		List<IOrderBy> _listOrderBy = new List<IOrderBy>();");
				csStreamW.WriteLine("		ITake _take = null;");
				csStreamW.WriteLine("		ISkip _skip = null;");
				// The repository is optional and is handed to the fresh T before each query. It
				// stays null unless given to the constructor or the Repository setter.
				csStreamW.WriteLine("		object _repository = null;");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public Criteria() { }");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public Criteria(object repository)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_repository = repository;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// This constructor lets a one-criterion Criteria object be passed to
				// Expression.Or, which reads only Criterion(0) from each argument.
				csStreamW.WriteLine("		public Criteria(ICriterion criterion)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_listCriterion.Add(criterion);");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Each Add overload appends to its own list and returns this, so calls can be
				// chained.
				csStreamW.WriteLine("		public ICriteria Add(ICriterion criterion)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_listCriterion.Add(criterion);");
				csStreamW.WriteLine("			return this;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public ICriteria Add(IOrderBy orderBy)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_listOrderBy.Add(orderBy);");
				csStreamW.WriteLine("			return this;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public ICriteria Add(IProjection projection)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_listProjection.Add(projection);");
				csStreamW.WriteLine("			return this;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Skip and Take replace any earlier value, so only the last call counts.
				csStreamW.WriteLine("		public ICriteria Skip(int val)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_skip = new Skip(val);");
				csStreamW.WriteLine("			return this;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public ICriteria Take(int val)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_take = new Take(val);");
				csStreamW.WriteLine("			return this;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Criterion(pos) indexes the list directly, so a position past the end throws
				// ArgumentOutOfRangeException.
				csStreamW.WriteLine("		public ICriterion Criterion(int pos)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return _listCriterion[pos];");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
                // ListDataProjection, ListDataCriteria and ListDataOrder turn each stored item
                // into its data-layer form in insertion order. They return read-only wrappers over
                // new lists, so the data layer cannot change the stored items.
                csStreamW.WriteLine("		public IList<IDataProjection> ListDataProjection()");
                csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			List<IDataProjection> lst = new List<IDataProjection>();");
                csStreamW.WriteLine("			foreach (IProjection val in _listProjection)");
                csStreamW.WriteLine("				lst.Add(val.DataProjection());");
                csStreamW.WriteLine("			return lst.AsReadOnly();");
                csStreamW.WriteLine("		}");
                csStreamW.WriteLine("");
                csStreamW.WriteLine("		public IList<IDataCriterion> ListDataCriteria()");
                csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			List<IDataCriterion> lst = new List<IDataCriterion>();");
                csStreamW.WriteLine("			foreach (ICriterion val in _listCriterion)");
                csStreamW.WriteLine("				lst.Add(val.DataCriterion());");
                csStreamW.WriteLine("			return lst.AsReadOnly();");
                csStreamW.WriteLine("		}");
                csStreamW.WriteLine("");
                csStreamW.WriteLine("		public IList<IDataOrderBy> ListDataOrder()");
                csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			List<IDataOrderBy> lst = new List<IDataOrderBy>();");
                csStreamW.WriteLine("			foreach (IOrderBy val in _listOrderBy)");
                csStreamW.WriteLine("				lst.Add(val.DataOrderBy());");
                csStreamW.WriteLine("			return lst.AsReadOnly();");
                csStreamW.WriteLine("		}");
                csStreamW.WriteLine("");
                csStreamW.WriteLine("		public IDataSkip DataSkip()");
                csStreamW.WriteLine("		{");
                // DataSkip and DataTake return null when no skip or take was set, and the business
                // query methods pass that null on to the data layer unchanged.
                csStreamW.WriteLine("			if (_skip != null)");
                csStreamW.WriteLine("				return _skip.DataSkip();");
                csStreamW.WriteLine("			return null;");
                csStreamW.WriteLine("		}");
                csStreamW.WriteLine("");
                csStreamW.WriteLine("		public IDataTake DataTake()");
                csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			if (_take != null)");
                csStreamW.WriteLine("				return _take.DataTake();");
                csStreamW.WriteLine("			return null;");
                csStreamW.WriteLine("		}");
                csStreamW.WriteLine("");
				// EvaluateSubQueries replaces each InSubQueryCriterion with an InCriterion built
				// from the values its nested criteria returns. The sub-criterion's PropertyValue
				// must be an ICriteria and its Formatter, when set, a Func<object, string>, or the
				// generated casts throw.
				csStreamW.WriteLine("		public void EvaluateSubQueries()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			for (int k = 0; k < _listCriterion.Count; k++)");
				csStreamW.WriteLine("			{");
				csStreamW.WriteLine("				if (_listCriterion[k] is InSubQueryCriterion)");
				csStreamW.WriteLine("				{");
				csStreamW.WriteLine("					InSubQueryCriterion sub = (InSubQueryCriterion)_listCriterion[k];");
				csStreamW.WriteLine("					ICriteria subQuery = (ICriteria)sub.PropertyValue;");
				csStreamW.WriteLine("					Func<object, string> formatter = (Func<object, string>)sub.Formatter;");
				csStreamW.WriteLine("					IList<IList<object>> listObjs = subQuery.List<IList<object>>();");
				// Only the first projected list of the sub-query, listObjs[0], is used. Each value
				// goes through the formatter, or through ToString when none was given, and the
				// results are joined with ", ". Values 3 and 7 with no formatter give "3, 7", and
				// an empty list gives the literal NULL. The sub-query needs at least one
				// projection, because without one its List call rejects the IList<object> type.
				csStreamW.WriteLine("					string[] strValsArr = listObjs[0].Select((Func<object, string>)formatter ?? (Func<object, string>)((i) => i.ToString())).ToArray();");
				csStreamW.WriteLine("					string strVals = strValsArr.Length > 0 ? String.Join(\", \", strValsArr) : \"NULL\";");
				// The sub-query criterion is removed and the InCriterion appended at the end. k--
				// makes the loop look again at the element that moved into position k. The
				// replacement is permanent, so later List or Count calls reuse the resolved values
				// without running the sub-query again.
				csStreamW.WriteLine("					_listCriterion.RemoveAt(k);");
				csStreamW.WriteLine("					_listCriterion.Add(new InCriterion() { PropertyName = sub.PropertyName, PropertyValue = strVals});");
				csStreamW.WriteLine("					k--;");
				csStreamW.WriteLine("				}");
				csStreamW.WriteLine("			}");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public IList<U> List<U>()");
				csStreamW.WriteLine("		{");
				// Without projections, U must be T, a base class of T, or an interface of T found
				// by its simple name. With projections, U must be exactly IList<object>.
				// Criteria<Order>.List<IOrder>() therefore passes, while List<string>() without
				// projections throws.
				csStreamW.WriteLine("			if ((_listProjection.Count == 0) &&");
				csStreamW.WriteLine("				!(typeof(T) == typeof(U)) &&");
				csStreamW.WriteLine("				!typeof(T).IsSubclassOf(typeof(U)) &&");
				csStreamW.WriteLine("				(typeof(T).GetInterface(typeof(U).Name) == null))");
				csStreamW.WriteLine("				throw new Exception(\"Collection type requested is not the same type as criteria root\");");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("			if ((_listProjection.Count > 0) && (typeof(U) != typeof(IList<object>)))");
				csStreamW.WriteLine("				throw new Exception(\"IList<object> is the only currently supported projection collection type.\");");
				csStreamW.WriteLine("");
				// A fresh T exists only to reach the query methods. Its Repository is set from the
				// criteria first so that repository-aware properties see it.
				csStreamW.WriteLine("			T t = new T();");
				csStreamW.WriteLine("			t.Repository = _repository;");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("			/*evaluate any sub querys*************************************************/");
				// Sub-queries must be resolved before any list is built, because
				// InSubQueryCriterion.DataCriterion returns null.
				csStreamW.WriteLine("			EvaluateSubQueries();");
				csStreamW.WriteLine("			/*************************************************************************/");
				csStreamW.WriteLine("			");
				csStreamW.WriteLine("			IList<U> outList = null;");
				csStreamW.WriteLine("			/*evaluate projections****************************************************/");
				csStreamW.WriteLine("			if (_listProjection.Count > 0)");
				csStreamW.WriteLine("			{");
				// Projection results come back as a dictionary of value lists keyed by string.
				// Each dictionary value becomes one element of the output, so the result has one
				// list per entry and not one per row.
				csStreamW.WriteLine("				IDictionary<string, IList<object>> dict = t.Projections(this);");
				csStreamW.WriteLine("				outList = new List<U>();");
				csStreamW.WriteLine("				foreach (var item in dict.Values)");
				csStreamW.WriteLine("				outList.Add((U)item);");
				csStreamW.WriteLine("				return outList;");
				csStreamW.WriteLine("			}");
				csStreamW.WriteLine("			/*************************************************************************/");
				csStreamW.WriteLine("			outList = t.Collection<U>(this);");
				csStreamW.WriteLine("			return outList;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Count follows the same steps as List but calls CollectionCount, so ordering,
				// skip and take do not affect it. Sub-queries are resolved here too.
				csStreamW.WriteLine("		public Int32 Count()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			T t = new T();");
				csStreamW.WriteLine("			t.Repository = _repository;");
				csStreamW.WriteLine("			/*evaluate any sub querys*************************************************/");
				csStreamW.WriteLine("			EvaluateSubQueries();");
				csStreamW.WriteLine("			/************************************************************************/");
				csStreamW.WriteLine("			return t.CollectionCount(this);");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Single, SingleOrDefault, First and FirstOrDefault load the whole list through
				// List<U> and then apply the LINQ operator. Single therefore throws when the query
				// returns zero or several items, and SingleOrDefault throws when it returns
				// several.
				csStreamW.WriteLine("		public U Single<U>()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return List<U>().Single();");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public U SingleOrDefault<U>()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return List<U>().SingleOrDefault();");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public U First<U>()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return List<U>().First();");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public U FirstOrDefault<U>()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return List<U>().FirstOrDefault();");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Repository is write-only on the criteria, which only passes it to the T
				// instances it creates.
				csStreamW.WriteLine("		public object Repository");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			set { _repository = value; }");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class OrderBy : IOrderBy");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		protected string _propertyName;");
				csStreamW.WriteLine("		protected OrderDirection _direction;");
				// Ascending is 1 and Descending 2. DataOrderBy maps Ascending to "ASC" and
				// anything else to "DESC".
				csStreamW.WriteLine("		public enum OrderDirection { Ascending = 1, Descending }");
				csStreamW.WriteLine("		public OrderBy(string propertyName, OrderDirection orderDirection)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			_propertyName = propertyName;");
				csStreamW.WriteLine("			_direction = orderDirection;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		public virtual string PropertyName");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			get { return _propertyName; }");
				csStreamW.WriteLine("			set { _propertyName = value; }");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		public virtual OrderDirection Direction");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			get { return _direction; }");
				csStreamW.WriteLine("			set { _direction = value; }");
				csStreamW.WriteLine("		}");
                csStreamW.WriteLine("		public static OrderBy Asc(string propertyName) { return new OrderBy(propertyName, OrderDirection.Ascending); }");
                csStreamW.WriteLine("		public static OrderBy Desc(string propertyName) { return new OrderBy(propertyName, OrderDirection.Descending); }");
				// Clone copies the name and direction into a new OrderBy, and Skip and Take clone
				// the same way with their value.
				csStreamW.WriteLine("		public object Clone() { return new OrderBy(this.PropertyName, this.Direction); }");

				csStreamW.WriteLine("		public IDataOrderBy DataOrderBy() { return new DataOrderBy(this.PropertyName, this.Direction == OrderDirection.Ascending ? \"ASC\" : \"DESC\");} ");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class Skip : ISkip");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		protected int _val;");
				csStreamW.WriteLine("		public Skip(int val) { _val = val; }");
				csStreamW.WriteLine("		public virtual int Value");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			get { return _val; }");
				csStreamW.WriteLine("			set { _val = value; }");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		public object Clone() { return new Skip(this.Value); }");
                csStreamW.WriteLine("		public IDataSkip DataSkip() { return new DataSkip(_val); }");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class Take : ITake");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		protected int _val;");
				csStreamW.WriteLine("		public Take(int val) { _val = val; }");
				csStreamW.WriteLine("		public virtual int Value");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			get { return _val; }");
				csStreamW.WriteLine("			set { _val = value; }");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		public object Clone() { return new Take(this.Value); }");
				csStreamW.WriteLine("		public IDataTake DataTake() { return new DataTake(_val); }");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// Criterion holds one property name and value plus an optional formatter that
				// turns values into text. DuplexCriterion holds two values for Between, and
				// MultiCriterion holds a list of restrictions for Or.
				csStreamW.WriteLine("	public abstract class Criterion : ICriterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public virtual string PropertyName { get; set; }");
				csStreamW.WriteLine("		public virtual object PropertyValue { get; set; }");
                csStreamW.WriteLine("		public virtual Func<object, string> Formatter { get; set; }");
				csStreamW.WriteLine("		public abstract IDataCriterion DataCriterion();");
				csStreamW.WriteLine("		public abstract object Clone();");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public abstract class DuplexCriterion : ICriterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public virtual string PropertyName { get; set; }");
				csStreamW.WriteLine("		public virtual object PropertyValue1 { get; set; }");
                csStreamW.WriteLine("		public virtual object PropertyValue2 { get; set; }");
                csStreamW.WriteLine("		public virtual Func<object, string> Formatter { get; set; }");
				csStreamW.WriteLine("		public abstract IDataCriterion DataCriterion();");
				csStreamW.WriteLine("		public abstract object Clone();");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public abstract class MultiCriterion : ICriterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public virtual List<ICriterion> Restrictions { get; set; }");
				csStreamW.WriteLine("		public abstract IDataCriterion DataCriterion();");
				csStreamW.WriteLine("		public abstract object Clone();");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// Each concrete criterion copies its name, value and formatter into the matching
				// data-layer criterion class. Clone makes a new instance sharing the same value
				// and formatter references.
				csStreamW.WriteLine("	public class EqCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new EqCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionEq() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class NotEqCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new NotEqCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionNotEq() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class LtCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new LtCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionLt() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class LteCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new LteCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionLte() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class GtCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new GtCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionGt() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class GteCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new GteCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionGte() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class InCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new InCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionIn() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// InSqlSubQueryCriterion hands its value to the data layer unchanged.
				// InSubQueryCriterion, by contrast, is resolved on the business side.
				csStreamW.WriteLine("	public partial class InSqlSubQueryCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new InSqlSubQueryCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionInSqlSubQuery() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// InSubQueryCriterion has no data-layer form and returns null from DataCriterion.
				// It works only because List and Count run EvaluateSubQueries before
				// ListDataCriteria is read.
				csStreamW.WriteLine("	public partial class InSubQueryCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new InSubQueryCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("		");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return null;");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class NullCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new NullCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionNull() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class NotNullCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new NotNullCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionNotNull() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class LikeCriterion : Criterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new LikeCriterion() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionLike() { PropertyName = this.PropertyName, PropertyValue = this.PropertyValue, Formatter = this.Formatter };");
                csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				// OrCriterion's Clone reuses the same Restrictions list instead of copying it, so
				// changes to that list show in both objects.
				csStreamW.WriteLine("	public class OrCriterion : MultiCriterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return new OrCriterion() { Restrictions = this.Restrictions };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			List<IDataCriterion> lst = new List<IDataCriterion>();");
				csStreamW.WriteLine("			foreach (Criterion criterion in this.Restrictions)");
				csStreamW.WriteLine("				lst.Add(criterion.DataCriterion());");
				csStreamW.WriteLine("");
				// The data-layer Or receives the converted restrictions in the order they were
				// given to Expression.Or.
				csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionOr() { List = lst };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	public class BetweenCriterion : DuplexCriterion");
				csStreamW.WriteLine("	{");
				csStreamW.WriteLine("		public override object Clone()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return new BetweenCriterion() { PropertyName = this.PropertyName, PropertyValue1 = this.PropertyValue1, PropertyValue2 = this.PropertyValue2, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public override IDataCriterion DataCriterion()");
				csStreamW.WriteLine("		{");
                csStreamW.WriteLine("			return (IDataCriterion)new DataCriterionBetween() { PropertyName = this.PropertyName, PropertyValue1 = this.PropertyValue1, PropertyValue2 = this.PropertyValue2, Formatter = this.Formatter };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("	#endregion");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("}");

				// The path is added to the compile list only after the writer is closed and the
				// using block ends.
				csStreamW.Close();
			}    		
    		arrProjectIncludeCompileFiles.Add(filename);
		}

		///<summary>
		///Writes the base Expression file.
		///</summary>
		protected virtual void WriteBaseExpressionClass(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes CriteriaExpression.cs, whose static Expression class builds the criterion
			// objects declared in Criteria.cs, so the two files must agree on class and property
			// names.
			bool generateInterfaceDefinitions=iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			
			string targetPath = iDataSource.BOPreferences.ImplementationFolder; 
			string filename="CriteriaExpression.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter csStreamW=new StreamEscapedWriter( filename,false))
			{
				csStreamW.WriteLine("/*************************************************************");
				csStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				csStreamW.WriteLine("**************************************************************/");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("using System;");
				csStreamW.WriteLine("using System.Collections.Generic;");
				if(iDataSource.BOPreferences.IncludeWcfAttributes)
					csStreamW.WriteLine("using System.Runtime.Serialization;");
				csStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				csStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace));
				csStreamW.WriteLine("");
				csStreamW.WriteLine(string.Format("namespace {0}" ,iDataSource.BOPreferences.ClassNamespace));
				csStreamW.WriteLine("{");
				csStreamW.WriteLine("	#region implementation");
				csStreamW.WriteLine("	public class Expression");
				csStreamW.WriteLine("	{");
				// Value arguments use params: value[0] is the compared value and an optional
				// value[1] is cast to Func<object, string> as the formatter. Expression.Eq("Name",
				// "Smith") gives no formatter. Passing no value throws IndexOutOfRangeException on
				// value[0], and a second argument that is not that delegate type throws
				// InvalidCastException.
				csStreamW.WriteLine("		public static ICriterion Eq(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new EqCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion NotEq(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new NotEqCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion Lt(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new LtCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion Lte(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new LteCriterion() { PropertyName = propertyName, PropertyValue = value[0],  Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion Gt(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new GtCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion Gte(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new GteCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion In(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new InCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion InSqlSubQuery(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new InSqlSubQueryCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion InSubQuery(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new InSubQueryCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Null and NotNull take only a property name, so their value and formatter stay
				// null.
				csStreamW.WriteLine("		public static ICriterion Null(string propertyName)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new NullCriterion() { PropertyName = propertyName };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion NotNull(string propertyName)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new NotNullCriterion() { PropertyName = propertyName};");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("		public static ICriterion Like(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new LikeCriterion() { PropertyName = propertyName, PropertyValue = value[0], Formatter = value.Length > 1 ? (Func<object, string>)value[1] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Each argument to Or must be an ICriteria, and only its first criterion is taken.
				// Expression.Or(new Criteria<Order>(Expression.Eq("A", 1)), new
				// Criteria<Order>(Expression.Eq("B", 2))) gives an OrCriterion holding the two Eq
				// criteria.
				csStreamW.WriteLine("		public static ICriterion Or(params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			List<ICriterion> lstCriterion = new List<ICriterion>();");
				csStreamW.WriteLine("			foreach (object obj in value)");
				csStreamW.WriteLine("				lstCriterion.Add(((ICriteria)obj).Criterion(0));"); 
				csStreamW.WriteLine("			return (ICriterion)new OrCriterion() { Restrictions = lstCriterion };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("");
				// Between reads value[0] and value[1] as the two bounds and an optional value[2]
				// as the formatter. Fewer than two values throws IndexOutOfRangeException.
				csStreamW.WriteLine("		public static ICriterion Between(string propertyName, params object[] value)");
				csStreamW.WriteLine("		{");
				csStreamW.WriteLine("			return (ICriterion)new BetweenCriterion() { PropertyName = propertyName, PropertyValue1 = value[0], PropertyValue2 = value[1], Formatter = value.Length > 2 ? (Func<object, string>)value[2] : null };");
				csStreamW.WriteLine("		}");
				csStreamW.WriteLine("	}");
				csStreamW.WriteLine("	#endregion");
				csStreamW.WriteLine("");
				csStreamW.WriteLine("}");

				csStreamW.Close();
			}    		
    		arrProjectIncludeCompileFiles.Add(filename);
		}

		
		///<summary>
		///Writes the base business class interface.
		///</summary>
		protected virtual void WriteBaseBusinessClassInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes I<name>_BaseBusiness.cs to the interface folder. It declares the transaction
			// calls and connection provider property that the base business class implements when
			// interface definitions are on.
			string targetPath = iDataSource.BOPreferences.InterfaceFolder; 
			string filename="I"+iDataSource.TrimmedDataSourceName + "_BaseBusiness.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter( filename,false))
			{
				icsStreamW.WriteLine("/*************************************************************");
				icsStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				icsStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				icsStreamW.WriteLine("**************************************************************/");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("using System;");
				icsStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				// WriteBusinessObjects calls this method only when interface definitions are on,
				// so the data Interfaces import is written on that path.
				if(iDataSource.GeneralSettings.GenerateInterfaceDefinitions)
					icsStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace));
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("namespace " + iDataSource.BOPreferences.ClassNamespace + ".Interfaces"));
			    icsStreamW.WriteLine("{");
			    icsStreamW.WriteLine(string.Format("\tpublic partial interface I{0}_BaseBusiness",iDataSource.TrimmedDataSourceName));
			    icsStreamW.WriteLine("\t{"); 						 
				icsStreamW.WriteLine("		void BeginTransaction(string trans);");
				icsStreamW.WriteLine("		void MarkSubTransaction();");
				icsStreamW.WriteLine("		void UnMarkSubTransaction();");
				icsStreamW.WriteLine("		void RollbackTransaction(string trans);");
				icsStreamW.WriteLine("		void CommitTransaction();");
				// The property is typed with the I-prefixed transactional provider interface, so
				// code using the interface does not depend on the concrete provider class.
				icsStreamW.WriteLine(string.Format("		I{0}_TxConnectionProvider ConnectionProvider	{{	get;	set;	}}",iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("}");
				
				icsStreamW.Close();
			}		
			arrProjectIncludeCompileFiles.Add(filename);
		}		

		///<summary>
		///Writes the base business unit of work entity core interface.
		///</summary>
		protected virtual void WriteBaseBusinessUnitOfWorkEntityInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes IUnitOfWorkEntity.cs. The interface lists SaveNew, Update and Delete, which
			// business classes that pass the key and non-key test provide.
			string targetPath = iDataSource.BOPreferences.InterfaceFolder; 
			string filename="IUnitOfWorkEntity.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter( filename,false))
			{
				icsStreamW.WriteLine("/*************************************************************");
				icsStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				icsStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				icsStreamW.WriteLine("**************************************************************/");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("using System;");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("namespace " + iDataSource.BOPreferences.ClassNamespace + ".Interfaces"));
			    icsStreamW.WriteLine("{");
			    icsStreamW.WriteLine(string.Format("\tpublic partial interface IUnitOfWorkEntity",iDataSource.TrimmedDataSourceName));
			    icsStreamW.WriteLine("\t{"); 						 
				icsStreamW.WriteLine("		void SaveNew();");
				icsStreamW.WriteLine("		void Update();");
				icsStreamW.WriteLine("		void Delete();");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("}");

				icsStreamW.Close();
			}		
			arrProjectIncludeCompileFiles.Add(filename);
		}

		///<summary>
		///Writes the base business unit of work core interface.
		///</summary>
		protected virtual void WriteBaseBusinessUnitOfWorkInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes IUnitOfWork.cs. Its Create, Update and Delete take an IUnitOfWorkEntity, and
			// Commit reports success as a bool with a message through its out parameter.
			string targetPath = iDataSource.BOPreferences.InterfaceFolder; 
			string filename="IUnitOfWork.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter( filename,false))
			{
				icsStreamW.WriteLine("/*************************************************************");
				icsStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				icsStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				icsStreamW.WriteLine("**************************************************************/");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("using System;");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("namespace " + iDataSource.BOPreferences.ClassNamespace + ".Interfaces"));
			    icsStreamW.WriteLine("{");
			    icsStreamW.WriteLine(string.Format("\tpublic partial interface IUnitOfWork",iDataSource.TrimmedDataSourceName));
			    icsStreamW.WriteLine("\t{"); 						 
				icsStreamW.WriteLine("		void Create(IUnitOfWorkEntity busObj);");
				icsStreamW.WriteLine("		void Update(IUnitOfWorkEntity busObj);");
				icsStreamW.WriteLine("		void Delete(IUnitOfWorkEntity busObj);");
				icsStreamW.WriteLine("		bool Commit(out string message);");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("}");

				icsStreamW.Close();
			}		
		}

		///<summary>
		///Writes the base business interface.
		///</summary>
		protected virtual void WriteBaseBusinessQueryCollectionInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes IQueryableCollection.cs with IQueryableCollection and the criteria-side
			// interfaces that Criteria.cs and CriteriaExpression.cs implement.
			string targetPath = iDataSource.BOPreferences.InterfaceFolder; 
			string filename="IQueryableCollection.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter( filename,false))
			{

				icsStreamW.WriteLine("/*************************************************************");
				icsStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				icsStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				icsStreamW.WriteLine("**************************************************************/");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("using System;");
				icsStreamW.WriteLine("using System.Collections.Generic;");
				icsStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ".Interfaces;");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("namespace " + iDataSource.BOPreferences.ClassNamespace + ".Interfaces" ));
			    icsStreamW.WriteLine("{");
			    icsStreamW.WriteLine(string.Format("\tpublic partial interface IQueryableCollection",iDataSource.TrimmedDataSourceName));
			    icsStreamW.WriteLine("\t{"); 						 
				// These four members are what every generated business class implements and what
				// Criteria<T> calls on its fresh T.
				icsStreamW.WriteLine("		IDictionary<string, IList<object>> Projections(object o);");
				icsStreamW.WriteLine("		IList<T> Collection<T>(object criteria);");
				icsStreamW.WriteLine("		Int32 CollectionCount(object criteria);");
				icsStreamW.WriteLine("		object Repository { get; set; }");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				// The ordering, paging and criterion interfaces extend ICloneable, which the
				// generated classes satisfy with their Clone methods. IProjection does not, so
				// Projection has no Clone.
				icsStreamW.WriteLine("	public partial interface IOrderBy : ICloneable");
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		IDataOrderBy DataOrderBy();");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("	public partial interface ISkip : ICloneable");
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		IDataSkip DataSkip();");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("	public partial interface ITake : ICloneable");
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		IDataTake DataTake();");
				icsStreamW.WriteLine("	}");				
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("	public partial interface ICriterion : ICloneable");
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		IDataCriterion DataCriterion();");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("	public partial interface IProjection");
				icsStreamW.WriteLine("	{");
                icsStreamW.WriteLine("		IDataProjection DataProjection();");
				icsStreamW.WriteLine("		string Member { get; set; }");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				// ICriteria exposes both the builder side (Add, Skip, Take) and the data-layer
				// conversion side (List*, DataSkip, DataTake), because the generated business
				// classes read criteria only through this interface.
				icsStreamW.WriteLine("	public partial interface ICriteria");
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		ICriteria Add(IProjection projection);");
				icsStreamW.WriteLine("		ICriteria Add(ICriterion criterion);");
				icsStreamW.WriteLine("		ICriteria Add(IOrderBy orderBy);");
				icsStreamW.WriteLine("		ICriteria Skip(int val);");				
				icsStreamW.WriteLine("		ICriteria Take(int val);");				
				icsStreamW.WriteLine("		ICriterion Criterion(int pos);");
                icsStreamW.WriteLine("		IList<IDataProjection> ListDataProjection();");
                icsStreamW.WriteLine("		IList<IDataCriterion> ListDataCriteria();");
                icsStreamW.WriteLine("		IList<IDataOrderBy> ListDataOrder();");
                icsStreamW.WriteLine("		IDataSkip DataSkip();");
                icsStreamW.WriteLine("		IDataTake DataTake();");
				icsStreamW.WriteLine("		IList<T> List<T>();");
				icsStreamW.WriteLine("		Int32 Count();");
				icsStreamW.WriteLine("		T Single<T>();");
				icsStreamW.WriteLine("		T SingleOrDefault<T>();");
				icsStreamW.WriteLine("		T First<T>();");
				icsStreamW.WriteLine("		T FirstOrDefault<T>();");
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("}");

				icsStreamW.Close();
			}		
			arrProjectIncludeCompileFiles.Add(filename);
		}

		///<summary>
		///Writes the base business class.
		///</summary>
		protected virtual void WriteBaseBusinessClass(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			// Writes <name>_BaseBusiness.cs, the base of every generated business class. It
			// supplies nested transaction handling over a shared transactional connection
			// provider, registration of data and business objects onto that provider, disposal,
			// and optional logging and exception hooks.
			bool generateInterfaceDefinitions=iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			string prefix=generateInterfaceDefinitions?"I":"";
			
			string targetPath = iDataSource.BOPreferences.ImplementationFolder; 
			string filename=iDataSource.TrimmedDataSourceName+"_BaseBusiness.cs";
			filename = targetPath + filename;
			using (StreamEscapedWriter icsStreamW=new StreamEscapedWriter( filename,false))
			{

				icsStreamW.WriteLine("/*************************************************************");
				icsStreamW.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				icsStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				icsStreamW.WriteLine("**************************************************************/");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("using System;");
				icsStreamW.WriteLine("using System.Data;");
				icsStreamW.WriteLine("using System.Data.SqlTypes;");
				icsStreamW.WriteLine("using System.Data.SqlClient;");
				icsStreamW.WriteLine("using System.Configuration;");
				icsStreamW.WriteLine("using System.Collections.Generic;");
				if(iDataSource.BOPreferences.IncludeWcfAttributes)
					icsStreamW.WriteLine("using System.Runtime.Serialization;");
				icsStreamW.WriteLine("using System.Runtime.CompilerServices;");
				icsStreamW.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				if(generateInterfaceDefinitions)
				{
					icsStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace));
					if((iDataSource.DAOPreferences.ClassNamespace)!=iDataSource.BOPreferences.ClassNamespace)
						icsStreamW.WriteLine(string.Format("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace));
				}
					
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("namespace " + iDataSource.BOPreferences.ClassNamespace ));
				icsStreamW.WriteLine("{");

				if(iDataSource.BOPreferences.IncludeWcfAttributes)
					icsStreamW.WriteLine("\t[DataContract]");
				// The base class implements IDisposable always and its own interface only when
				// definitions are on, matching whether WriteBaseBusinessClassInterface ran.
				icsStreamW.WriteLine(string.Format("\tpublic partial class {0}_BaseBusiness : IDisposable{1}",iDataSource.TrimmedDataSourceName,generateInterfaceDefinitions?", "+prefix+iDataSource.TrimmedDataSourceName+"_BaseBusiness":""));
				icsStreamW.WriteLine("	{");
				icsStreamW.WriteLine("		#region members");
				// _nestLevel counts how many transactions this object is inside. _listBusObjects
				// holds business objects registered to share this object's provider, and
				// _txConnectionProvider is created lazily and set to null again after commit or
				// rollback.
				icsStreamW.WriteLine("		bool _isDisposed = false;");
				icsStreamW.WriteLine(string.Format("		protected {0}{1}_TxConnectionProvider _txConnectionProvider;",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine(string.Format("		protected List<{0}{1}_BaseBusiness> _listBusObjects = new List<{0}{1}_BaseBusiness>();",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine(string.Format("		int _nestLevel;"));
				icsStreamW.WriteLine("		#endregion");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		#region initialization");
				icsStreamW.WriteLine(string.Format("		public {0}_BaseBusiness()",iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			Init();");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		private void Init()");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			_nestLevel = 0;");
				icsStreamW.WriteLine("			_txConnectionProvider = null;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("		");
				// RegisterDataObject creates the provider when none exists and hands it to the
				// data object, so data calls made afterwards run on this object's connection and
				// transaction.
				icsStreamW.WriteLine(string.Format("		protected virtual void RegisterDataObject({0}{1}_BaseData dataObject)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("				if(_txConnectionProvider == null)");
				icsStreamW.WriteLine(string.Format("					_txConnectionProvider = new {0}_TxConnectionProvider();",iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("		");
				icsStreamW.WriteLine("				if(dataObject != null)");
				icsStreamW.WriteLine("					dataObject.ConnectionProvider = _txConnectionProvider;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				// RegisterBusinessObject hands this object's provider to another business object,
				// replacing that object's own, and lists it once. From then on this object's
				// Begin, Commit and Rollback also move that object's nest level.
				icsStreamW.WriteLine(string.Format("		protected virtual void RegisterBusinessObject({0}{1}_BaseBusiness busObject)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("				if(_txConnectionProvider == null)");
				icsStreamW.WriteLine(string.Format("					_txConnectionProvider = new {0}_TxConnectionProvider();",iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("				busObject.ConnectionProvider = _txConnectionProvider;");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("				if(!_listBusObjects.Contains(busObject))");
				icsStreamW.WriteLine("					_listBusObjects.Add(busObject);");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("		#endregion");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		#region disposable interface support");
				icsStreamW.WriteLine("		public void Dispose()");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			Dispose(true);");
				icsStreamW.WriteLine("			GC.SuppressFinalize(this);");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		protected virtual void Dispose(bool isDisposing)");
				icsStreamW.WriteLine("		{");
				// Only an explicit Dispose releases the provider. A call with isDisposing false
				// only sets the flag, and a second Dispose does nothing.
				icsStreamW.WriteLine("			if(!_isDisposed)");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				if(isDisposing)");
				icsStreamW.WriteLine("				{");
				icsStreamW.WriteLine("					if(_txConnectionProvider != null)");
				icsStreamW.WriteLine("					{");
				icsStreamW.WriteLine("						((IDisposable)_txConnectionProvider).Dispose();");
				icsStreamW.WriteLine("						_txConnectionProvider = null;");
				icsStreamW.WriteLine("					}");
				icsStreamW.WriteLine("				}");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("			_isDisposed = true;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("		#endregion");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		#region transaction support");
				// MarkSubTransaction raises the level without touching the connection.
				// UnMarkSubTransaction never lets it drop below zero.
				icsStreamW.WriteLine("		public virtual void MarkSubTransaction()");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			_nestLevel++;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		public virtual void UnMarkSubTransaction()");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			if (_nestLevel > 0)");
				icsStreamW.WriteLine("				_nestLevel--;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				// Only the outermost Begin opens the connection and starts the transaction; nested
				// ones just raise the level. Suppose A registered B: A.Begin opens the connection,
				// raises B to 1 and A to 1. B.Begin inside B's SaveNew finds level 1, so it only
				// raises B to 2. B.Commit lowers B to 1 without committing. A.Commit lowers B to 0
				// and A to 0, and then commits once.
				icsStreamW.WriteLine("		public virtual void BeginTransaction(string trans)");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			if(_nestLevel == 0)");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				if(_txConnectionProvider == null)");
				icsStreamW.WriteLine(string.Format("					_txConnectionProvider = new {0}_TxConnectionProvider();",iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("				");
				icsStreamW.WriteLine("				_txConnectionProvider.OpenConnection();");
				icsStreamW.WriteLine("				_txConnectionProvider.BeginTransaction(trans);");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine(string.Format("				if(_listBusObjects != null)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine(string.Format("					foreach ({0}{1}_BaseBusiness busObj in _listBusObjects)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("						busObj.MarkSubTransaction();");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("			_nestLevel++;");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				// Registered objects are unmarked first, then the level drops. Only at level zero
				// is the provider rolled back, closed and dropped, so a rollback inside a nested
				// call leaves the outer transaction to its owner. An InvalidOperationException
				// from rollback or close is written to the console and not rethrown, while any
				// other exception is rethrown with the provider still set.
				icsStreamW.WriteLine("		public virtual void RollbackTransaction(string trans)");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine(string.Format("			if(_listBusObjects != null)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine(string.Format("				foreach ({0}{1}_BaseBusiness busObj in _listBusObjects)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("					busObj.UnMarkSubTransaction();");
				icsStreamW.WriteLine("			");
				icsStreamW.WriteLine("			if(_nestLevel > 0)");
				icsStreamW.WriteLine("				_nestLevel--;");
				icsStreamW.WriteLine("			");
				icsStreamW.WriteLine("			if(_nestLevel == 0)");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				try");
				icsStreamW.WriteLine("				{");
				icsStreamW.WriteLine("					_txConnectionProvider.RollbackTransaction(trans);");
				icsStreamW.WriteLine("					_txConnectionProvider.CloseConnection(false);");
				icsStreamW.WriteLine("					_txConnectionProvider = null;");
				icsStreamW.WriteLine("				}");
				icsStreamW.WriteLine("				catch(InvalidOperationException ex2)");
				icsStreamW.WriteLine("				{	//if transaction completed exception, swallow it");
				icsStreamW.WriteLine("					Console.WriteLine(\"Rollback Exception Type: {0}\", ex2.GetType());");
				icsStreamW.WriteLine("					Console.WriteLine(\"Message: {0}\", ex2.Message);");
				icsStreamW.WriteLine("				}");
				icsStreamW.WriteLine("				catch");
				icsStreamW.WriteLine("				{");
				icsStreamW.WriteLine("					throw;");
				icsStreamW.WriteLine("				}");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("");
				// Commit mirrors Rollback. Registered objects are unmarked, the level drops, and
				// only at level zero is the transaction committed, the connection closed and the
				// provider dropped, so the next Begin creates a new provider.
				icsStreamW.WriteLine("		public virtual void CommitTransaction()");
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine(string.Format("			if(_listBusObjects != null)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine(string.Format("				foreach ({0}{1}_BaseBusiness busObj in _listBusObjects)",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("					busObj.UnMarkSubTransaction();");
				icsStreamW.WriteLine("			");
				icsStreamW.WriteLine("			if(_nestLevel > 0)");
				icsStreamW.WriteLine("				_nestLevel--;");
				icsStreamW.WriteLine("			");
				icsStreamW.WriteLine("			if(_nestLevel == 0)");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				_txConnectionProvider.CommitTransaction();");
				icsStreamW.WriteLine("				_txConnectionProvider.CloseConnection(false);");
				icsStreamW.WriteLine("				_txConnectionProvider = null;");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("		}");
				icsStreamW.WriteLine("		#endregion");
				icsStreamW.WriteLine("");
				icsStreamW.WriteLine("		#region connection support");
				// The getter may return null before the first registration or Begin. The setter
				// refuses null, so RegisterBusinessObject never gives another object an empty
				// provider.
				icsStreamW.WriteLine(string.Format("		public {0}{1}_TxConnectionProvider ConnectionProvider",prefix,iDataSource.TrimmedDataSourceName));
				icsStreamW.WriteLine("		{");
				icsStreamW.WriteLine("			get");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				return _txConnectionProvider;");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("			set");
				icsStreamW.WriteLine("			{");
				icsStreamW.WriteLine("				if(value == null)");
				icsStreamW.WriteLine("					throw new Exception(\"Connection provider cannot be null\");");
				icsStreamW.WriteLine("				");
				icsStreamW.WriteLine("				_txConnectionProvider = value;");
				icsStreamW.WriteLine("			}");
				icsStreamW.WriteLine("		}");
            	icsStreamW.WriteLine("		#endregion");
				if(iDataSource.GeneralSettings.GenerateLoggingSupport)
				{
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		#region logging support");
					// These are partial methods without bodies. If no other part of the class
					// implements LogDoing, LogDone or LogFailed, C# removes the calls and Doing,
					// Done and Failed do nothing. CallerMemberName fills memberName with the
					// calling method's name, such as SaveNew.
					icsStreamW.WriteLine("		static partial void LogDoing(object o, string memberName);");
					icsStreamW.WriteLine("		static partial void LogDone(object o, string memberName);");
					icsStreamW.WriteLine("		static partial void LogFailed(object o, Exception ex, string memberName);");
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		static protected void Doing(object o, [CallerMemberName] string memberName = \"\")");
					icsStreamW.WriteLine("		{");
					icsStreamW.WriteLine("			LogDoing(o, memberName);");
					icsStreamW.WriteLine("		}");
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		static protected void Done(object o, [CallerMemberName] string memberName = \"\")");
					icsStreamW.WriteLine("		{");
					icsStreamW.WriteLine("			LogDone(o, memberName);");
					icsStreamW.WriteLine("		}");
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		static protected void Failed(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					icsStreamW.WriteLine("		{");
					icsStreamW.WriteLine("			LogFailed(o, ex, memberName);");
					icsStreamW.WriteLine("		}");
					icsStreamW.WriteLine("		#endregion");
				}
				if(iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		#region exception handling support");
					// Handle forwards to the partial HandleException. With no implementation, C#
					// removes that call, so generated catch blocks that call Handle instead of
					// throw; end without rethrowing.
					icsStreamW.WriteLine("		static partial void HandleException(object o, Exception ex, string memberName);");
					icsStreamW.WriteLine("		");
					icsStreamW.WriteLine("		static protected void Handle(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					icsStreamW.WriteLine("		{");
					icsStreamW.WriteLine("			HandleException(o, ex, memberName);");
					icsStreamW.WriteLine("		}");
                	icsStreamW.WriteLine("		#endregion");
				}
				icsStreamW.WriteLine("	}");
				icsStreamW.WriteLine("}");
				
				icsStreamW.Close();
			}		
			arrProjectIncludeCompileFiles.Add(filename);
		}
	}
}
