/*
 * Generates a MySQL data access layer: C# base classes, criteria classes, a transaction connection
 * provider, a partial class and optional interface per business object, and one stored procedure
 * script. WriteDataLayerClasses casts the data source, creates the enabled output folders, writes
 * the shared files and then calls WriteDataObjects. That method first streams each qualifying
 * object's procedures through the injected writer, then writes the per-object files. WriteOp maps
 * an operation code to flags that choose the generated method's signature, connection, result
 * mapping and error path. Every written path goes to the caller's compile list, and follow-up
 * tasks go to its things-to-do list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using ValtaTo;
using ValtaTo.Interfaces;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using Enums = ValtaTo.Enums;

namespace ValtaTo.CodeWriters.CS.MYSQL1
{
	/// <summary>
	/// Emits code as text, so the generated classes must agree with each other by name. Every data
	/// class derives from &lt;TrimmedDataSourceName&gt;_BaseData and calls members that
	/// WriteBaseDataClass emits, such as StaticSqlConnection, MapException and
	/// GetSelectionCriteria. Renaming a generated member in one writer means changing every writer
	/// that emits a call to it.
	/// </summary>
	public class CsWriterDataObjects : CsWriterBase, IWriterDataObject
	{
		/// <summary>
		/// Stored procedure writer, used only while WriteDataObjects holds the script stream open.
		/// It receives that stream and writes the procedure text, while this class writes the C#
		/// that calls those procedures by their ProcedureName.
		/// </summary>
		protected readonly MYSQLSpWriter _spWriter;

		/// <summary>
		/// The writer is stored as given, with no null check. A null writer fails only when
		/// WriteDataObjects runs with implementation scope on.
		/// </summary>
		public CsWriterDataObjects(MYSQLSpWriter spWriter)
		{
			_spWriter = spWriter;
		}

		///<Summary>
		/// Entry point from higher levels for the data layer code writer
		/// Write out the complete set of data layer classes into the supplied directories
		///</Summary>
		public void WriteDataLayerClasses
			(IDataSource		dataSource,
			ReportResultLineDelegate	reportResultLineDelegate,
			ref List<string>			arrNewProjectIncludeCompileFiles,
			ref List<ThingsToDoMessage>	arrThingsToDo,
			bool forceWriteReferenceObjects)
		{
			// This is a direct cast, so any data source that is not a MYSQL1_DataSourceController
			// throws InvalidCastException before any file is touched. Three settings read next
			// decide what follows: interface scope gates interface files, and implementation scope
			// gates class files and the script. GenerateInterfaceDefinitions gates the base and
			// per-object interfaces and also adds the "I" prefix to generated type references.
			MYSQL1_DataSourceController mySql1DataSource = (MYSQL1_DataSourceController)dataSource;

			// open the sp file for appending all SP declarations
			//
			bool generateInterfaces		= mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool implementationScope	= mySql1DataSource.DAOPreferences.ImplementationScope;
			bool interfaceScope			= mySql1DataSource.DAOPreferences.InterfaceScope;
			string daoImplementationFolder	= mySql1DataSource.DAOPreferences.ImplementationFolder;
			// The DirectoryInfo is built even when its scope is off, so the folder setting must
			// still be a usable path string. The folder itself is created only for an enabled
			// scope, and DirectoryInfo.Create also creates any missing parent folders.
			DirectoryInfo implDirInfo		= new DirectoryInfo(daoImplementationFolder);
			if(implementationScope)
				if(!implDirInfo.Exists)
					implDirInfo.Create();

			string daoInterfaceFolder		= mySql1DataSource.DAOPreferences.InterfaceFolder;
			DirectoryInfo intDirInfo		= new DirectoryInfo(daoInterfaceFolder);
			if(interfaceScope)
				if(!intDirInfo.Exists)
					intDirInfo.Create();

			// write the base, 'core' generated artifacts
			//
			if(interfaceScope)
			{
				// The base data and connection provider interfaces need both interface scope and
				// GenerateInterfaceDefinitions. With interfaces off, the generated classes refer
				// to the concrete <name>_BaseData and <name>_TxConnectionProvider types, so these
				// interface files are not referenced.
				if(generateInterfaces)
				{
					WriteBaseDataClassInterface(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
					WriteBaseSharedConnectionClassInterface(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
				}
			}
			if(implementationScope)
			{
				// These are the shared implementation files. Per-object classes written later
				// derive from the base data class and use its static connection and criteria
				// helpers. The base data and provider classes read their connection string through
				// <name>_ConfigWrapper, so all four belong in the same compile.
				WriteBaseDataClass(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteBaseSharedConnectionClass(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteBaseDataCriteriaClass(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteConfigWrapper(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
			}

			// now, write out the data layer classes for each scope
			//
			WriteDataObjects(
				mySql1DataSource,
				reportResultLineDelegate, 
				ref arrNewProjectIncludeCompileFiles, 
				ref arrThingsToDo,
				forceWriteReferenceObjects);

			// the WriteCriteria api's
			//
			if(interfaceScope)
			{
				// This file is written last and whenever interface scope is on, whether or not
				// GenerateInterfaceDefinitions is set. The generated criteria classes, the base
				// data class and the criteria operations all use IDataCriterion, IDataOrderBy,
				// IDataSkip, IDataTake and IDataProjection from the Interfaces namespace.
				WriteBaseDataCriteriaClassInterface(mySql1DataSource, ref arrNewProjectIncludeCompileFiles);
			}
		}

		/// <summary>
		/// Makes two passes over the business object collection with the same filter. The first
		/// writes the stored procedures into one script, with implementation scope only; the second
		/// writes per-object interface and class files. An object qualifies when it is selected, or
		/// when forceWriteReferenceObjects is set and the object is in the referenced collection.
		/// When the flag is set, every written object gets all its operations, selected or not.
		/// </summary>
		protected  virtual void WriteDataObjects(
			MYSQL1_DataSourceController		mySql1DataSource,
			ReportResultLineDelegate		reportResultLineDelegate,
			ref List<string>				arrNewProjectIncludeCompileFiles,
			ref List<ThingsToDoMessage>		arrThingsToDo,
			bool forceWriteReferenceObjects)
		{
			// open the sp file for appending all SP declarations
			//
			bool generateInterfaces		= mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool implementationScope	= mySql1DataSource.DAOPreferences.ImplementationScope;
			bool interfaceScope			= mySql1DataSource.DAOPreferences.InterfaceScope;

			// Progress text goes out through the caller's delegate. The delegate is invoked
			// unchecked, so a null one throws here.
			reportResultLineDelegate("Writing data layer classes/interfaces....\r\n");

			// open the sp file for writing
			//
			string spDeclFilename		= mySql1DataSource.ScriptOutputFileName;

			// The stored procedure script is produced only with implementation scope, as a single
			// file named by ScriptOutputFileName that holds the procedures of all qualifying
			// objects.
			if(implementationScope)
			{
				// The whole script is written inside one using block, so the writer is disposed
				// even if a stored procedure writer call throws. In that case the things-to-do
				// entry for running the script is never added.
				using(StreamEscapedWriter spCodeStreamWriter = new StreamEscapedWriter(spDeclFilename, false))
				{
					// Keep the open call first and the close call last, with all per-object output
					// and the optional versioning schema procedure written between them on the
					// same stream.
					_spWriter.OpenSpFileForWriting(mySql1DataSource, spCodeStreamWriter);
					if(mySql1DataSource.GeneralSettings.GenerateConcurrencyManagement)
					{
						// The versioning schema name is SPPrefix plus "_versioning_schema", so an
						// SPPrefix of "app" gives "app_versioning_schema". The same expression is
						// passed to WriteConcurrencySchemaUpdate below, so the two must change
						// together.
						_spWriter.WriteConcurrencySchemaProc(spCodeStreamWriter, mySql1DataSource.SchemaName, 
							(mySql1DataSource.DAOPreferences.SPPrefix + @"_versioning_schema"), 
							mySql1DataSource.GeneralSettings.ConcurrencyField.ToLower());
					}

					// write the 'non-child' data access classes (primary data objects)
					//
					foreach(BusinessObject bo in mySql1DataSource.BusinessObjectCollection)
					{
						// only write selected business objects, or bo's that are part of the
						// ReferencedObjects collection (process those 'extra')
						//
						if(bo.DataObject.Selected ||
							(forceWriteReferenceObjects && mySql1DataSource.ReferencedBusinessObjectCollection.Contains(bo)))
						{
							// for concurrency, write out the schema table maintenance SP's based
							// on changes to primary/foreign keys
							//
							if( mySql1DataSource.GeneralSettings.GenerateConcurrencyManagement &&
								(bo.DataObject.Entity.EntityType != @"VIEW") &&
								HasPrimaryKey(bo.DataObject) && HasNonPrimaryKey(bo.DataObject))
							{
								// Uses the same four-part test as the concurrency members that
								// WriteDataObjectInterface and WriteDataObject emit: concurrency
								// on, not a view, at least one primary key and at least one
								// non-key column. A table made only of key columns gets no
								// versioning update and no concurrency property.
								_spWriter.WriteConcurrencySchemaUpdate((DataObject)bo.DataObject, spCodeStreamWriter, 
									(mySql1DataSource.DAOPreferences.SPPrefix + @"_versioning_schema"));
							}

							// now write out the all operations for this data object into the SP script
							//
							_spWriter.WriteOperations(mySql1DataSource, (DataObject)bo.DataObject, spCodeStreamWriter, 
								forceWriteReferenceObjects);
						}
					}

					// close the SP code file
					//
					_spWriter.CloseSpFileForWriting(mySql1DataSource, spCodeStreamWriter);

					// Progress and the things-to-do entry are posted only after the script has
					// been closed. The entry tells the user to run the script against the data
					// source, because the generated classes call the procedures it defines by
					// name.
					reportResultLineDelegate("Writing SQL stored procedures...\r\n");
					arrThingsToDo.Add(
						new ThingsToDoMessage(false, false, true,
						string.Format("Run the generated SQL script '{0}' against the {1} database", spDeclFilename, mySql1DataSource.DataSourceDescription)));
					spCodeStreamWriter.Close();
				}
			}
			
			// now, write out the data layer classes for each scope
			//
			foreach(BusinessObject bo in mySql1DataSource.BusinessObjectCollection)
			{
				// only write selected business objects, or bo's that are part of the
				// ReferencedObjects collection (process those 'extra')
				//
				if(bo.DataObject.Selected ||
					(forceWriteReferenceObjects && mySql1DataSource.ReferencedBusinessObjectCollection.Contains(bo)))
				{

					// filenames for the class implementation file and the nterface file
					//
					string implementationFolder	= mySql1DataSource.DAOPreferences.ImplementationFolder;
					// Paths are built by plain concatenation, so each folder setting needs its
					// trailing separator. Folder "Dal/" and class "Customer" give
					// "Dal/Customer.cs" and "Dal/ICustomer.cs", while "Dal" would give
					// "DalCustomer.cs".
					string interfaceFolder		= mySql1DataSource.DAOPreferences.InterfaceFolder;
					string daoDebugFilename		= implementationFolder + bo.DataObject.ClassName + @".cs";
					string daoInterfaceFilename	= interfaceFolder + @"I" + bo.DataObject.ClassName + @".cs";

					// interface files
					//
					if(interfaceScope)
					{
						// Per-object interfaces need both interface scope and
						// GenerateInterfaceDefinitions, the same as the base interfaces. The class
						// file written below names I<ClassName> in its base list only when
						// GenerateInterfaceDefinitions is on.
						if(generateInterfaces)
						{
							using(StreamEscapedWriter csIntCodeStreamWriter = new StreamEscapedWriter(daoInterfaceFilename, false))
							{
								reportResultLineDelegate(string.Format("Writing I{0}.cs....\r\n", bo.DataObject.ClassName));
								WriteDataObjectInterface(mySql1DataSource, bo.DataObject, csIntCodeStreamWriter, forceWriteReferenceObjects);
								// The path is recorded only after the content has been written. A
								// failure while writing throws out of the loop without adding the
								// partial file to the include list.
								arrNewProjectIncludeCompileFiles.Add(daoInterfaceFilename);
								csIntCodeStreamWriter.Close();
							}
						}
					}

					// implementation files
					//
					if(implementationScope)
					{
						// The implementation file is written for every qualifying object when
						// implementation scope is on, regardless of the interface settings.
						using(StreamEscapedWriter csCodeStreamWriter = new StreamEscapedWriter(daoDebugFilename, false))
						{
							reportResultLineDelegate(string.Format("Writing {0}.cs....\r\n", bo.DataObject.ClassName));
							WriteDataObject(mySql1DataSource, bo.DataObject, csCodeStreamWriter, forceWriteReferenceObjects);
							arrNewProjectIncludeCompileFiles.Add(daoDebugFilename);
							csCodeStreamWriter.Close();
						}
					}
				}
			}

			reportResultLineDelegate("Finished writing data layer classes/interfaces....\r\n");
			// The refresh reminder is added unconditionally, even when neither scope is on and no
			// file was written.
			arrThingsToDo.Add(
				new ThingsToDoMessage(false, true, false,
				string.Format("Refresh the '{0}' data layer project file list and include the newly generated data layer files in the project", mySql1DataSource.DataSourceName)));
		}


		#region write data object interfaces
		///<Summary>
		/// Write the interface definition class to a DataObject file
		///</Summary>
		protected void WriteDataObjectInterface(MYSQL1_DataSourceController mySql1DataSource, IDataObject idataObject, StreamEscapedWriter icsStreamW, bool forcedWrite)
		{
			// convert to implementation class
			//
			DataObject		dataObject		= (DataObject)idataObject;

			// write out namespaces
			//
			_writeCsCompanyComment(icsStreamW);
			// Emits I<ClassName> as a partial interface that holds the instance operations and one
			// property per entity field. WriteOpInterface leaves out every operation that WriteOp
			// generates as static, so the interface and the class from WriteDataObject agree
			// member for member. The cast to DataObject above throws for any other IDataObject
			// implementation.
			icsStreamW.WriteLine(@"using System;");
			icsStreamW.WriteLine(@"");

			// write out namespaces
			//
			icsStreamW.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces");
			icsStreamW.WriteLine(@"{");
			// The interface is partial, so hand-written parts in other files can extend it. For
			// class "Customer" this gives "public partial interface ICustomer" inside
			// <ClassNamespace>.Interfaces.
			icsStreamW.WriteLine(@"	public partial interface I" + dataObject.ClassName);
			icsStreamW.WriteLine(@"	{");

			// write out operations interface declarations
			//
			icsStreamW.WriteLine(@"		#region class methods");
			// Operations are written when selected or when the forced flag is set.
			// WriteOpInterface writes nothing for operations generated as static, so only instance
			// methods appear here.
			foreach(IDataObjectOperation dataObjectOp in dataObject.Operations)
			{
				if(dataObjectOp.Selected || forcedWrite)
					WriteOpInterface(mySql1DataSource, dataObjectOp, dataObject, icsStreamW);
			}
			icsStreamW.WriteLine(@"		#endregion");
			icsStreamW.WriteLine(@"");

			// write properties for data mambers
			//
			icsStreamW.WriteLine(@"		#region member properties");
			// Each entity field becomes a get/set property typed by CsDAOVariableDataType and
			// named by CsPropertyName. WriteDataObject uses the same type and name for the class
			// property, which keeps the class a valid implementation.
			foreach(IEntityField dataEntity in dataObject.Entity.Fields)
			{
				icsStreamW.WriteLine("\t\t" +
					dataEntity.CsDAOVariableDataType + " " +
					CsWriterBase.CsPropertyName(dataEntity.FieldName) + "\t\t{\tget;\tset;\t}");
				icsStreamW.WriteLine("\t\t");
			}

			// This must use the same condition as the class writer's member-variable and property
			// blocks. Otherwise the interface declares a concurrency property the class lacks, or
			// the reverse.
			if(mySql1DataSource.GeneralSettings.GenerateConcurrencyManagement &&
				(dataObject.Entity.EntityType != @"VIEW") &&
				HasPrimaryKey(dataObject) && HasNonPrimaryKey(dataObject))
			{
				IEntityField cField = MYSQL1FieldTypeConverter.NewConcurrencyField(mySql1DataSource.GeneralSettings.ConcurrencyField);
				icsStreamW.WriteLine("\t\t" +
					cField.CsDAOVariableDataType + " " +
					CsWriterBase.CsPropertyName(cField.FieldName) + "\t{\tget;\tset;\t}");
				icsStreamW.WriteLine("\t\t");
			}
			// The error code property is get-only here and in the property WriteDataObject emits,
			// so the two stay compatible.
			if(mySql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField errCodeField = MYSQL1FieldTypeConverter.NewErrorCodeField;
				icsStreamW.WriteLine("\t\t" +
					errCodeField.CsDAOVariableDataType + " " +
					CsWriterBase.CsPropertyName(errCodeField.FieldName) + "\t{\tget;\t}");
				icsStreamW.WriteLine("\t\t");
			}

			icsStreamW.WriteLine(@"		#endregion");

			// write the daoclass-derived class end
			//
			icsStreamW.WriteLine(@"	}");

			// write the namespace end
			//
			icsStreamW.WriteLine(@"}");
		}

		///<Summary>
		/// Write the partial class definition class to a DataObject file
		///</Summary>
		protected void WriteDataObject(MYSQL1_DataSourceController mySql1DataSource, IDataObject idataObject, StreamEscapedWriter csStreamW, bool forcedWrite)
		{
			// convert to implementation class
			//
			bool generateInterfaces		= mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			// Builds the partial data class in this order: usings, class header, protected member
			// variables, an empty constructor, one method per written operation, then public
			// properties over the member variables. Generated fill code assigns member variables
			// of new instances directly. The names from CsVariableName(name, true) must therefore
			// match across declarations, properties, parameter values and fill code.
			DataObject	dataObject		= (DataObject)idataObject;

			// write out namespaces
			//
			_writeCsCompanyComment(csStreamW);
			csStreamW.WriteLine(@"using System;");
			csStreamW.WriteLine(@"using System.Data;");
			csStreamW.WriteLine(@"using MySql.Data.MySqlClient;");
			csStreamW.WriteLine(@"using System.Collections.Generic;");
			// The Interfaces using is emitted even without interface generation, because criteria
			// operations take IList<IDataCriterion> and related types declared in that namespace.
			csStreamW.WriteLine(@"using " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces;");
			csStreamW.WriteLine(@"");

			// write out namespaces
			//
			csStreamW.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace);
			csStreamW.WriteLine(@"{");
			// For trimmed source name "Shop" and class "Customer" with interfaces on, this gives
			// "public partial class Customer : Shop_BaseData, ICustomer". With interfaces off, the
			// ", ICustomer" part is dropped.
			csStreamW.WriteLine(@"	public partial class " + dataObject.ClassName + @" : " +
				mySql1DataSource.TrimmedDataSourceName + @"_BaseData" + ( generateInterfaces ? (@", I" + dataObject.ClassName) : "" ));
			csStreamW.WriteLine(@"	{");

			// write out member variable declarations
			//
			csStreamW.WriteLine(@"		#region member variables");

			// Member variables are protected, so generated static methods of the same class can
			// assign them on new instances and subclasses can reach them.
			foreach(IEntityField dataEntity in dataObject.Entity.Fields)
				csStreamW.WriteLine(@"		protected " + 
					dataEntity.CsDAOVariableDataType + 
					@" " + 
					CsVariableName(dataEntity.FieldName, true) + @";");

			// Uses the same four-part concurrency test as the interface writer and the script
			// pass. The field itself is built from the configured concurrency column name.
			if(mySql1DataSource.GeneralSettings.GenerateConcurrencyManagement &&
				(dataObject.Entity.EntityType != @"VIEW") &&
				HasPrimaryKey(dataObject) && HasNonPrimaryKey(dataObject))
			{
				IEntityField cField = MYSQL1FieldTypeConverter.NewConcurrencyField(mySql1DataSource.GeneralSettings.ConcurrencyField);
				csStreamW.WriteLine(@"		protected " + 
					cField.CsDAOVariableDataType + 
					@" " + 
					CsVariableName(cField.FieldName, true) + @";");
			}

			if(mySql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField ec = MYSQL1FieldTypeConverter.NewErrorCodeField;
				csStreamW.WriteLine(@"		protected " + 
					ec.CsDAOVariableDataType + 
					@" " + 
					CsVariableName(ec.FieldName, true) + @";");
			}

			csStreamW.WriteLine(@"		#endregion");
			csStreamW.WriteLine(@"");

			// write out constructor
			//
			csStreamW.WriteLine(@"		#region class methods");
			// A public parameterless constructor is required, because generated select methods
			// create their results with new <ClassName>().
			csStreamW.WriteLine(@"		public " + dataObject.ClassName + @"()");
			csStreamW.WriteLine(@"		{");
			csStreamW.WriteLine(@"		}");

			// write member op's
			//
			foreach(IDataObjectOperation dataObjectOp in dataObject.Operations)
			{
				// Operation methods are written in the order of dataObject.Operations. WriteOp may
				// add synthetic fields to an operation and removes the ones it added once the
				// parameters are written.
				if(dataObjectOp.Selected || forcedWrite)
					WriteOp(mySql1DataSource, dataObjectOp, dataObject, csStreamW);
			}

			csStreamW.WriteLine(@"		#endregion");
			csStreamW.WriteLine(@"");

			// write properties for data mambers
			//
			csStreamW.WriteLine(@"		#region member properties");
			foreach(IEntityField dataEntity in dataObject.Entity.Fields)
			{
				csStreamW.WriteLine(@"		public " + 
					dataEntity.CsDAOVariableDataType + 
					@" " + 
					CsWriterBase.CsPropertyName(dataEntity.FieldName));
				csStreamW.WriteLine(@"		{");
				csStreamW.WriteLine(@"			get");
				csStreamW.WriteLine(@"			{");
				csStreamW.WriteLine(@"				return " + CsVariableName(dataEntity.FieldName, true) + @";");
				csStreamW.WriteLine(@"			}");
				csStreamW.WriteLine(@"			set");
				csStreamW.WriteLine(@"			{");
				csStreamW.WriteLine(@"				" + CsVariableName(dataEntity.FieldName, true) + @" = value;");
				csStreamW.WriteLine(@"			}");
				csStreamW.WriteLine(@"		}");
			}

			// The concurrency property is guarded by the same test as its member variable above,
			// so the property never refers to a variable that was not declared.
			if(mySql1DataSource.GeneralSettings.GenerateConcurrencyManagement &&
				(dataObject.Entity.EntityType != @"VIEW") &&
				HasPrimaryKey(dataObject) && HasNonPrimaryKey(dataObject))
			{
				IEntityField cField = MYSQL1FieldTypeConverter.NewConcurrencyField(mySql1DataSource.GeneralSettings.ConcurrencyField);
				csStreamW.WriteLine(@"		public " + cField.CsDAOVariableDataType + @" " + CsPropertyName(cField.FieldName));
				csStreamW.WriteLine(@"		{");
				csStreamW.WriteLine(@"			get");
				csStreamW.WriteLine(@"			{");
				csStreamW.WriteLine(@"				return " + CsVariableName(cField.FieldName, true) + @";");
				csStreamW.WriteLine(@"			}");
				csStreamW.WriteLine(@"			set");
				csStreamW.WriteLine(@"			{");
				csStreamW.WriteLine(@"				" + CsVariableName(cField.FieldName, true) + @" = value;");
				csStreamW.WriteLine(@"			}");
				csStreamW.WriteLine(@"		}");
				csStreamW.WriteLine(@"");
			}

			// The error code property has no setter, so only code inside the class assigns its
			// member variable.
			if(mySql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField errCodeField = MYSQL1FieldTypeConverter.NewErrorCodeField;
				csStreamW.WriteLine(@"		public " + errCodeField.CsDAOVariableDataType + @" " + CsPropertyName(errCodeField.FieldName));
				csStreamW.WriteLine(@"		{");
				csStreamW.WriteLine(@"			get");
				csStreamW.WriteLine(@"			{");
				csStreamW.WriteLine(@"				return " + CsVariableName(errCodeField.FieldName, true) + @";");
				csStreamW.WriteLine(@"			}");
				csStreamW.WriteLine(@"		}");
			}
			csStreamW.WriteLine(@"		#endregion");

			// write the daoclass-derived class end
			//
			csStreamW.WriteLine(@"	}");

			// write the namespace end
			//
			csStreamW.WriteLine(@"}");
		}

		#endregion write data object

		#region write operations
		///<Summary>
		/// Write all the current operations in the supplied input stream
		///</Summary>
		protected void WriteOpInterface(MYSQL1_DataSourceController mySql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			// Classifies the operation only to decide whether it belongs in the interface. Every
			// operation that WriteOp makes static is marked isNestedType and returns before
			// anything is written. The remaining ones (insert, update, delete by primary key,
			// delete by unique constraint, and any unlisted code) set no array or count flag.
			// Every interface member emitted is therefore a void method.
			bool isArrayResult = false;		// default value
			bool isScalarResult = false;	// default value
			bool isNestedType = false;
			bool isReturnCount = false;

			string paramList	= "";
			string className	= dataObject.ClassName;
			string dbEntityName	= dataObject.Entity.EntityName;
			// The "I" prefix is applied to generated type names only when interface definitions
			// are on, for example List<ICustomer> instead of List<Customer>.
			string interfacePrefix = mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? @"I" : "";

			switch(op.OperationTypeCode)
			{
				// bulk reads, return a complete collection
				//
				case Enums.OperationTypeCode.SelectAllByForeignKey:
				case Enums.OperationTypeCode.SelectAll:
					isArrayResult	= true;
					isScalarResult	= true;
					isNestedType	= true;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						// The separator is skipped while the list is still empty. Fields of types
						// Int32 and String therefore give "Int32 <a>, String <b>", with the names
						// coming from CsParameterName.
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// delete child, return success or failure
				//
				case Enums.OperationTypeCode.DeleteAllByForeignKey:

					isArrayResult	= false;
					isScalarResult	= false;
					isNestedType	= true;

					// The connection provider always comes first, so every input field after it is
					// joined with a plain ", ".
					paramList	+= (interfacePrefix + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider connectionProvider");

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= @", ";
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single reads/updates, return an object or nothing
				//
				case Enums.OperationTypeCode.SelectOneByPrimaryKey:
				case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
					isArrayResult	= true;
					isScalarResult	= false;
					isNestedType	= true;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single operations on the object itself, returns nothing
				//
				case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
				case Enums.OperationTypeCode.InsertOne:
				case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
				// default shares the group of the single-object operations. Any code not listed
				// elsewhere is therefore treated as a parameterless void instance method.
				default:
					isArrayResult	= false;
					isScalarResult	= false;
					break;

				// single operations, returns nothing
				//
				case Enums.OperationTypeCode.DeleteOneByUniqueConstraint:
					// Unlike the primary-key delete, this operation takes the constraint fields as
					// parameters. It stays in the interface because isNestedType remains false.
					isArrayResult	= false;
					isScalarResult	= false;
					isNestedType	= false;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single count operation via aggregate select
				//
				case Enums.OperationTypeCode.SelectAllCount:		// all rows
				case Enums.OperationTypeCode.SelectAllByForeignKeyCount:	// all rows by foreign key
					isArrayResult	= false;
					isScalarResult	= false;
					isNestedType	= true;
					isReturnCount	= true;

					// assume that either input field is a SQL type integer
					// or the uniqueifier is cast to one if not
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// Search-field operations take one instance of the data class as their only
				// parameter. They are static, so the early return below drops them from the
				// interface.
				case Enums.OperationTypeCode.SelectAllBySearchFieldsCount:		// all rows
					isNestedType	= true;
					isReturnCount	= true;

					// the routine parameter signature
					//
					paramList	= $@"{dataObject.ClassName} {dataObject.ParameterName}";
					break;

				case Enums.OperationTypeCode.SelectAllBySearchFields:
					isArrayResult	= true;
					isScalarResult	= true;
					isNestedType	= true;

					// the routine parameter signature
					//
					paramList	= $@"{dataObject.ClassName} {dataObject.ParameterName}";
					break;

				// criteria api operations
				//
				case Enums.OperationTypeCode.SelectAllByCriteria:
				case Enums.OperationTypeCode.SelectAllByCriteriaCount:
				case Enums.OperationTypeCode.SelectAllByCriteriaProjection:
					// The criteria operations only set isNestedType here, because WriteOp alone
					// builds their parameter lists.
					isNestedType	= true;
					break;
			}

			// static members are not part of the interface
			//
			if(isNestedType)
				return;

			// write out the member comments
			//
			string retObj =
				(isArrayResult ?
				(isScalarResult ? (@"List<" + interfacePrefix + className + @">") : (interfacePrefix + className)) :
				(@"void"));

			// A count result is Int32 and takes precedence over the collection or single-object
			// type.
			retObj = isReturnCount ? "Int32" : retObj;

			// The doc comment is written before the signature so that it sits directly above the
			// member in the output.
			_writeMethodComments(op, dbEntityName, streamW, paramList, retObj);

			// For an operation named Insert this writes "void Insert();" followed by a blank line.
			streamW.WriteLine(@"		" + retObj + @" " + op.OperationName + @"(" + paramList + @");");
			streamW.WriteLine(@"");
		}

		///<Summary>
		/// Write one op
		///</Summary>
		protected virtual void WriteOp(MYSQL1_DataSourceController mySql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			// Turns the operation code into flags and emits a complete method: signature, optional
			// logging, a stored procedure MySqlCommand, connection setup, parameters, execution,
			// result mapping, and try/catch/finally. isSharedConnection makes the method static
			// with its own short-lived connection. isControlledConnection, set only for delete by
			// foreign key, keeps it static but uses the caller's provider connection and
			// transaction. With neither flag, the result is a virtual instance method that uses
			// the object's _connectionProvider.
			bool isArrayResult = false;					// default values
			bool isScalarResult = false;
			bool isProjectionResult = false;
			bool isSharedConnection = false;
			bool isControlledConnection = false;
			bool isDynamicWhere = false;
			bool isDynamicOrder = false;
			bool isDynamicSkip = false;
			bool isDynamicTake = false;
			bool isReturnCount = false;

			string paramList	= "";
			string className	= dataObject.ClassName;
			string dbEntityName	= dataObject.Entity.EntityName;
			string interfacePrefix = mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? @"I" : "";

			// bulk reads, return a complete collection
			//
			switch(op.OperationTypeCode)
			{
				case Enums.OperationTypeCode.SelectAll:
				case Enums.OperationTypeCode.SelectAllByForeignKey:
					// When isArrayResult is set, isScalarResult true selects the List<...> return
					// type and the collection fill, while isScalarResult false selects a single
					// object and the one-row fill.
					isArrayResult		= true;
					isScalarResult		= true;
					isSharedConnection	= true;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// delete child, return success or failure
				//
				case Enums.OperationTypeCode.DeleteAllByForeignKey:

					// Static void method whose first parameter is the transaction provider. Its
					// command joins the provider's connection and current transaction, and the
					// generated method neither opens nor closes that connection.
					isArrayResult		= false;
					isScalarResult		= false;
					isSharedConnection	= true;
					isControlledConnection = true;

					paramList	+= (interfacePrefix + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider connectionProvider");

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= @", ";
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single reads/updates, return an object or nothing
				//
				case Enums.OperationTypeCode.SelectOneByPrimaryKey:
				// Single-row reads return one object built from the first row, or null when the
				// procedure returns no rows.
				case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
					isArrayResult	= true;
					isScalarResult	= false;
					isSharedConnection	= true;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single operations on the object itself, returns nothing
				//
				case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
				case Enums.OperationTypeCode.InsertOne:
				case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
				// Instance operations take no parameters. Their values come from the object's own
				// member variables, and output parameters are copied back into those variables
				// after execution.
				default:
					isArrayResult		= false;
					isScalarResult		= false;
					break;

				// single operations, returns nothing
				//
				case Enums.OperationTypeCode.DeleteOneByUniqueConstraint:

					isArrayResult		= false;
					isScalarResult		= false;
					// This case stays non-static, so it is generated as a virtual instance method
					// and also appears in the interface.
					isSharedConnection	= false;

					// the routine parameter signature
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				// single count operation via aggregate select
				//
				case Enums.OperationTypeCode.SelectAllCount:				// all rows
				// Count operations return Int32 read with ExecuteScalar. As with the collection
				// reads, the input fields form the signature.
				case Enums.OperationTypeCode.SelectAllByForeignKeyCount:	// all rows by foreign key
					isArrayResult		= false;
					isSharedConnection	= true;
					isReturnCount		= true;

					// assume that either input field is a SQL type integer
					// or the uniqueifier is cast to one if not
					//
					foreach(IEntityField dataField in op.InputFields)
					{
						paramList	+= (paramList == "" ? "" : ", ");
						paramList	+= (dataField.CsDAOVariableDataType + " " + CsParameterName(dataField.FieldName));
					}

					break;

				case Enums.OperationTypeCode.SelectAllByCriteria:   // all rows with filter criteria
					isArrayResult = true;
					isScalarResult = true;
					isSharedConnection = true;
					isDynamicWhere = true;
					isDynamicOrder = true;
					isDynamicSkip = true;
					isDynamicTake = true;
					isReturnCount = false;

					// the routine parameter signature
					//
					paramList = @"IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					break;
				// Projection reads return a dictionary from projected member name to a list of
				// that column's values, one per row, instead of data objects.
				case Enums.OperationTypeCode.SelectAllByCriteriaProjection:     // Specific fields of all rows with filter criteria
					isArrayResult = true;
					isProjectionResult = true;
					isScalarResult = true;
					isSharedConnection = true;
					isDynamicWhere = true;
					isDynamicOrder = true;
					isDynamicSkip = true;
					isDynamicTake = true;
					isReturnCount = false;

					// the routine parameter signature
					//
					paramList = @"IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					break;
				// The count variant takes only the criteria list, so only the WHERE string is
				// built and no ordering or paging is applied.
				case Enums.OperationTypeCode.SelectAllByCriteriaCount:       // all rows with filter criteria
					isArrayResult      = false;
					isScalarResult     = false;
					isSharedConnection = true;
					isDynamicWhere     = true;
					isReturnCount      = true;

					// the routine parameter signature
					//
					paramList = @"IList<IDataCriterion> listCriterion";
					break;

				// Search-field operations pass one data object whose values become the procedure
				// inputs. _writeCsQueryParameters reads each input from that object's properties
				// rather than from method parameters.
				case Enums.OperationTypeCode.SelectAllBySearchFieldsCount:       // all rows matching the search fields
					isArrayResult      = false;
					isScalarResult     = false;
					isSharedConnection = true;
					isReturnCount      = true;

					// the routine parameter signature
					//
					paramList = $@"{interfacePrefix}{dataObject.ClassName} {dataObject.ParameterName}";
					break;

				case Enums.OperationTypeCode.SelectAllBySearchFields:   // all rows matching the search fields
					isArrayResult = true;
					isScalarResult = true;
					isSharedConnection = true;

					// the routine parameter signature
					//
					paramList = $@"{interfacePrefix}{dataObject.ClassName} {dataObject.ParameterName}";
					break;
			}

			// write out the member comments
			//
			string retObj = 
				(isArrayResult ? 
					(isScalarResult ? (@"List<" + interfacePrefix + className + @">") : (interfacePrefix + className)) : 
					(@"void"));

			// The return type follows this precedence: a count beats a projection, and a
			// projection beats the collection or single-object type; with none of these flags the
			// method is void. For the criteria count, isArrayResult false first gives "void", and
			// isReturnCount then turns it into "Int32".
			retObj = isProjectionResult ? (@"IDictionary<string, IList<object>>") : retObj;
			retObj = isReturnCount ? "Int32" : retObj;

			_writeMethodComments(op, dbEntityName, streamW, paramList, retObj);


			// write the routine signature
			//
			streamW.WriteLine("\t\tpublic" + (isSharedConnection ? (" " + "static" + " ") : (" virtual ")) + (retObj + " " + op.OperationName + "(" + paramList + ")"));
			streamW.WriteLine(@"		{");

			// logging
			if(mySql1DataSource.GeneralSettings.GenerateLoggingSupport)
			{
				// Static methods have no instance, so null is passed to the logging hook instead
				// of this. The same rule applies to Done, Failed and Handle below.
				streamW.WriteLine(@"			Doing(" + (isSharedConnection ? "null" : "this") + ");");
			}

			// use a db internal transaction if none is available
			//
			streamW.WriteLine(@"			MySqlCommand	command = new MySqlCommand();");
			// ProcedureName is placed between double quotes as it stands, so it must be a plain
			// procedure identifier.
			streamW.WriteLine(@"			command.CommandText = " + "\"" + op.ProcedureName + "\";");
			streamW.WriteLine(@"			command.CommandType = CommandType.StoredProcedure;");

			// The connection source depends on the kind of method. Delete by foreign key uses the
			// caller's provider connection and current transaction, other static methods use a new
			// static connection, and instance methods use the object's provider connection.
			// ConnectionProvider must therefore be set before any instance operation is called.
			if(isControlledConnection)
			{
				streamW.WriteLine(@"			command.Connection = connectionProvider.Connection;");
				streamW.WriteLine(@"			command.Transaction = connectionProvider.CurrentTransaction;");
			}
			else
			{
				if(isSharedConnection)
				{
					// StaticSqlConnection creates a new connection on every read, so it is
					// captured once in a local. Opening, use and closing must all go through that
					// same object.
					streamW.WriteLine(@"			MySqlConnection staticConnection = StaticSqlConnection;");
					streamW.WriteLine(@"			command.Connection = staticConnection;");
				}
				else
				{
					streamW.WriteLine(@"			command.Connection = _connectionProvider.Connection;");
				}
			}

			streamW.WriteLine(@"");
			// Result-set operations fill a DataTable named after the database entity through a
			// MySqlDataAdapter over the same command. Count and non-query operations skip both.
			if(isArrayResult)
			{
				// if we are returning an array, create the db adapter/table holder
				//
				streamW.WriteLine(@"			DataTable dt = new DataTable(" + @"""" + dbEntityName + @"""" + @");");
				streamW.WriteLine(@"			MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(command);");
			}

			streamW.WriteLine(@"			try");
			streamW.WriteLine(@"			{");

			// Fresh synthetic fields are created on each call. Only those matching the set flags
			// are added to op.InputFields, so that _writeCsQueryParameters emits matching
			// MySqlParameters, and they are removed again right after.
			IEntityField dynamicWhereField	= MYSQL1FieldTypeConverter.NewDynamicWhereField;
			IEntityField dynamicOrderField	= MYSQL1FieldTypeConverter.NewDynamicOrderField;
			IEntityField dynamicSkipField	= MYSQL1FieldTypeConverter.NewDynamicSkipField;
			IEntityField dynamicTakeField	= MYSQL1FieldTypeConverter.NewDynamicTakeField;
			IEntityField dynamicFieldsField	= MYSQL1FieldTypeConverter.NewDynamicFieldsField;

			if (isProjectionResult)
			{
				op.InputFields.Add(dynamicFieldsField);
				// The generated helper calls sit inside the generated try, so a failing helper is
				// caught by the same handler as the database call.
				streamW.WriteLine("\t\t\t\tstring fieldsField = GetProjections(listProjection);");
			}

			if (isDynamicWhere)
			{
				op.InputFields.Add(dynamicWhereField);
				streamW.WriteLine("\t\t\t\tstring whereClause = GetSelectionCriteria(listCriterion);");
			}

			if (isDynamicOrder)
			{
				op.InputFields.Add(dynamicOrderField);
				streamW.WriteLine("\t\t\t\tstring orderClause = GetSelectionOrder(listOrder);");
			}

			if (isDynamicSkip)
			{
				op.InputFields.Add(dynamicSkipField);
				streamW.WriteLine("\t\t\t\tstring skipClause = GetSelectionSkip(dataSkip);");
			}

			if (isDynamicTake)
			{
				op.InputFields.Add(dynamicTakeField);
				streamW.WriteLine("\t\t\t\tstring takeClause = GetSelectionTake(dataTake);");
			}

			// isSharedConnection is passed as isStatic. This switches parameter values from member
			// variables to method parameters, and output values to null.
			_writeCsQueryParameters(
				mySql1DataSource,
				op, 
				isSharedConnection,
				isReturnCount,
				isScalarResult,
				dataObject,
				streamW);

			// The removals mirror the additions above. Without them the synthetic fields would
			// stay in the operation and be emitted again the next time it is written.
			if (isProjectionResult)
				op.InputFields.Remove(dynamicFieldsField);

			if(isDynamicWhere)
				op.InputFields.Remove(dynamicWhereField);

			if(isDynamicOrder)
				op.InputFields.Remove(dynamicOrderField);

			if(isDynamicSkip)
				op.InputFields.Remove(dynamicSkipField);

			if(isDynamicTake)
				op.InputFields.Remove(dynamicTakeField);

			streamW.WriteLine(@"");
			// Only plain shared-connection methods open their connection. The controlled path
			// expects the provider's connection to be open already, and instance methods use their
			// provider's connection in whatever state it is.
			if(isSharedConnection)
			{
				if(!isControlledConnection)
					streamW.WriteLine(@"				staticConnection.Open();");
			}

			// now fill array or execute the sp
			//
			if(isArrayResult)
				streamW.WriteLine(@"				sqlAdapter.Fill(dt);");
			else if(isReturnCount)
			{
				// ExecuteScalar returns an object, which can be unboxed only to its exact type.
				// The value is therefore unboxed as Int64 first and then narrowed to Int32. A
				// scalar of another type throws InvalidCastException at the unbox, and a null
				// result throws as well. This writes "Int32 retCount = (Int32)(Int64)
				// command.ExecuteScalar();".
				streamW.WriteLine(@"				" + retObj + " retCount = (" + retObj + @")(Int64) command.ExecuteScalar();");
			}
			else
				streamW.WriteLine(@"				command.ExecuteNonQuery();");

			// logging
			if (mySql1DataSource.GeneralSettings.GenerateLoggingSupport)
			{
				streamW.WriteLine(@"				Done(" + (isSharedConnection ? "null" : "this") + ");");
			}

			// update diff between in/output sql variables and host object
			//
			if(!isReturnCount)
				streamW.WriteLine(@"");

			// Output parameters are copied back into member variables only for instance methods,
			// because static methods have no member variables to update.
			if(!isSharedConnection)
				_writeUpdatedObjectOutputReturn(streamW, (IDataSource)mySql1DataSource, op);
			streamW.WriteLine(@"");

			// and load the result set and return it for the GetAll
			//
			if(isProjectionResult)
			{
				// After execution, projections build the dictionary, single-object and collection
				// reads build data objects from dt, and counts return retCount. The remaining void
				// operations return nothing.
				_FillProjectionCollection(op, interfacePrefix, className, dbEntityName, streamW);
			}
			else
			{
				if(isSharedConnection && isArrayResult != false && isScalarResult == false)
				{
					_writeCsFillOneObject(op, className, dbEntityName, streamW);
				}
				else if(isSharedConnection && isArrayResult != false && isScalarResult != false) 
				{
					_writeCsFillObjectCollection(op, interfacePrefix, className, dbEntityName, streamW);
				}
				else if(isReturnCount)
				{
					streamW.WriteLine(@"				return retCount;");
				}
			}

			streamW.WriteLine(@"			}");
			// The catch takes every exception; with logging on, Failed is written first.
			streamW.WriteLine(@"			catch(Exception ex)");
			streamW.WriteLine(@"			{");

			// logging
			if(mySql1DataSource.GeneralSettings.GenerateLoggingSupport)
			{
				streamW.WriteLine(@"				Failed(" + (isSharedConnection ? "null" : "this") + @", ex);");
			}
			// With exception-handling support, the generated method reports through Handle and
			// then returns a sentinel: -1 for counts, null for object, list or dictionary results,
			// and nothing for void methods. Callers must check for these values. Without this
			// support, the exception is mapped and rethrown.
			if(mySql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				streamW.WriteLine(@"				Handle(" + (isSharedConnection ? "null" : "this") + @", ex);");

				if(isReturnCount)
				{
					streamW.WriteLine(@"				return -1;");
				}
				else if(isArrayResult)
				{
					streamW.WriteLine(@"				return null;");
				}
			}
			else
			{
				// MapException returns a wrapping exception when the message holds one of its two
				// markers, and null otherwise. The bare throw then rethrows the original exception
				// with its stack trace intact.
				streamW.WriteLine(@"				Exception map = MapException(ex);");
				streamW.WriteLine(@"				if(map != null) throw map; ");
				streamW.WriteLine(@"				else throw;");
			}
			streamW.WriteLine(@"			}");
			streamW.WriteLine(@"			finally");
			streamW.WriteLine(@"			{");

			// The finally closes only a connection this method opened, leaving the provider's
			// connection to the provider. The command is disposed on every path.
			if(isSharedConnection)
			{
				if(!isControlledConnection)
					streamW.WriteLine(@"				staticConnection.Close();");
			}

			streamW.WriteLine(@"				command.Dispose();");
			streamW.WriteLine(@"			}");

			streamW.WriteLine(@"		}");
			streamW.WriteLine(@"");
		}

		/// <summary>
		/// Builds the value expression for an input parameter so that a null becomes DBNull.Value:
		/// "_name" gives "(object)_name?? (object)DBNull.Value". A non-null value type boxes to a
		/// non-null object, while a null Nullable&lt;T&gt; boxes to null, so only real nulls fall
		/// through to DBNull.
		/// </summary>
		protected string _writeCsQueryParameterHelper(string fieldName)
		{
			return "(object)" + fieldName + @"?? (object)DBNull.Value";
		}

		///<Summary>
		/// Add the input parameters to the command parameter collection
		///</Summary>
		protected void _writeCsQueryParameters(
			MYSQL1_DataSourceController mySql1DataSource,
			IDataObjectOperation op, 
			bool isStatic,
			bool addCountParam,
			bool isBulkReturn,
			DataObject dataObject,
			StreamEscapedWriter streamW)
		{
			// Writes one command.Parameters.Add line per parameter, using the ten-argument
			// MySqlParameter constructor: name, type, size, direction, nullability, precision,
			// scale, source column, row version, value. Inputs come from op.ExclusivelyInputFields
			// and outputs from op.OutputFields. Names come from SqlParamName2 with
			// SPPrefixParameters, and the read-back code uses the same call, so they must match
			// the procedure's parameter names.
			string paramDecl;

			// add the input parameters first
			//
			foreach(IEntityField dataField in op.ExclusivelyInputFields)
			{
				// mysql parameter declaration
				//
				paramDecl	= "new MySqlParameter(\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) + 
					"\", ";			// <param name>, 
				paramDecl	+= (dataField.CsSqlParamDataType + ", ");	// <data type>,
				paramDecl	+= (dataField.Length.ToString()	+ ", ");	// <data length>,
				paramDecl	+= "ParameterDirection.Input, ";			// <direction>
				paramDecl	+= ((dataField.IsNullable ? "true" : "false") + ", ");// <nullability flag>,
				paramDecl	+= (dataField.Precision.ToString() + ", ");	// <data precision>,
				paramDecl	+= (dataField.Scale.ToString() + ", ");		// <data scale>,
				paramDecl	+= ("\"\", ");								// <sourceVersion>
				paramDecl	+= ("DataRowVersion.Proposed, ");			// <source data row version>
				// The value source depends on the operation. Search-field operations read
				// "<ParameterName>.<Property>" from the passed object, other static methods read
				// the method parameter named by CsParameterName, and instance methods read the
				// member variable. Each value is wrapped by _writeCsQueryParameterHelper so that
				// nulls become DBNull.
				paramDecl	+= ((op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount) ||
									(op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields) ?
									_writeCsQueryParameterHelper(dataObject.ParameterName + "." + CsPropertyName(dataField.FieldName)) + ")" :
									_writeCsQueryParameterHelper(isStatic ? CsWriterBase.CsParameterName(dataField.FieldName) : CsVariableName(dataField.FieldName, true)) + ")");	// value.

				// add it
				streamW.WriteLine("				command.Parameters.Add(" + paramDecl + ");");
			}

			// add the output parameters and associate them with the value slots
			// if they are not already in the input param list
			//
			foreach(IEntityField dataField in op.OutputFields)
			{
				// mysql parameter declaration
				string paramDir	= op.InputFields.Contains(dataField) ? 
					@"ParameterDirection.InputOutput" : @"ParameterDirection.Output";

				// The operation's error code and error message fields are not declared as command
				// parameters here. An output field that is also in op.InputFields is declared
				// InputOutput.
				if (dataField != op.GetErrorCodeField() && dataField != op.GetErrorMsgField())
				{
					paramDecl = "new MySqlParameter(\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) +
						"\", ";         // <param name>, 
					paramDecl += (dataField.CsSqlParamDataType + ", ");     // <data type>,
					paramDecl += (dataField.Length.ToString() + ", ");      // <data length>,
					paramDecl += (paramDir + ", ");                         // <direction>
					// Output parameters are always declared nullable, whatever the field's own
					// IsNullable says.
					paramDecl += ("true, ");                                // <nullability flag>,
					paramDecl += (dataField.Precision.ToString() + ", ");   // <data precision>,
					paramDecl += (dataField.Scale.ToString() + ", ");       // <data scale>,
					paramDecl += ("\"\", ");                                // <sourceVersion>
					paramDecl += ("DataRowVersion.Proposed, ");             // <source data row version>
					// Static methods give output parameters a null initial value. Instance methods
					// pass the current member value, which is what an InputOutput parameter sends
					// in.
					paramDecl += (isStatic ? @"null" : CsVariableName(dataField.FieldName, true)) + ")";   // value.

					// add it
					streamW.WriteLine("				command.Parameters.Add(" + paramDecl + ");");
				}
			}
		}

		///<Summary>
		/// Copy the output parameter values back into the member variables
		///</Summary>
		protected virtual void _writeUpdatedObjectOutputReturn(StreamEscapedWriter streamW, IDataSource iDataSource, IDataObjectOperation op)
		{
			// Writes one assignment per output field, run after execution, from
			// command.Parameters[name].Value into the member variable, with DBNull mapped to null.
			// The cast is direct, so any other data source type throws.
			MYSQL1_DataSourceController mySql1DataSource = (MYSQL1_DataSourceController)iDataSource;

			// read back the output parameters
			//
			foreach(IEntityField dataField in op.OutputFields)
			{
				// A nullable value type such as "Int32?" needs null cast to that type so both
				// branches of the generated conditional share a type, while reference types can
				// use a bare null. This gives "_id =
				// Convert.IsDBNull(command.Parameters["<name>"].Value) ? (Int32?)null :
				// (Int32?)<conversion>;".
				if(dataField.CsDAOVariableDataType.Contains(@"?"))
				{
					streamW.WriteLine(@"				" +
						CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(command.Parameters[" +
						"\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) + "\"" +
						@"].Value) ? ("+ dataField.CsDAOVariableDataType + @")null : (" + dataField.CsDAOVariableDataType + @")" +
						GetSqlParameterConvertTo(dataField, @"command.Parameters[" +
							"\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) + "\"" +
							@"].Value") +
						@";");
				}
				else
				{
					streamW.WriteLine(@"				" +
						CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(command.Parameters[" +
						"\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) + "\"" +
						@"].Value) ? null : (" + dataField.CsDAOVariableDataType + @")" +
						GetSqlParameterConvertTo(dataField, @"command.Parameters[" +
							"\"" + dataField.SqlParamName2(mySql1DataSource.DAOPreferences.SPPrefixParameters) + "\"" +
							@"].Value") +
						@";");
				}
			}
		}

		///<Summary>
		/// Build the cast expression for reading a data row value
		///</Summary>
		protected string GetFillDataRetrievalCast(IEntityField field, string convertable)
		{
			// Builds a read expression for a DataRow value. An interim type containing "#" is a
			// template in which "#" is replaced by the expression; any other non-empty interim
			// type becomes a cast prefix, and an empty one adds nothing. The DAO type cast always
			// wraps the result. For "Int32?" and row["Id"]: "Convert.ToInt32(#)" gives
			// "(Int32?)Convert.ToInt32(row["Id"])", "Int64" gives "(Int32?)(Int64)row["Id"]", and
			// empty gives "(Int32?)row["Id"]".
			string intCast = field.CsDAOVariableInterimCastDataType;

			if(!string.IsNullOrEmpty(intCast))
			{
				if(intCast.Contains(@"#"))
					intCast = intCast.Replace("#", convertable);

				else
					intCast = "(" + intCast + ")" + convertable;
			}
			else
				intCast = convertable;

			return "(" + field.CsDAOVariableDataType + ")" + intCast;
		}

		///<Summary>
		/// Build the conversion expression for reading an output parameter value
		///</Summary>
		protected string GetSqlParameterConvertTo(IEntityField field, string convertable)
		{
			// This output-parameter variant applies only the "#" template form. An interim type
			// without "#" is ignored, and no outer cast is added because the caller writes its
			// own. For example, "Convert.ToInt32(#)" with command.Parameters["p"].Value gives
			// "Convert.ToInt32(command.Parameters["p"].Value)".
			string intCast = field.CsDAOVariableInterimCastDataType;

			if (!string.IsNullOrEmpty(intCast) && intCast.Contains("#"))
				intCast = intCast.Replace("#", convertable);
			else
				intCast = convertable;

			return intCast;
		}

		/// <summary>
		/// Writes the projection result body: a dictionary with one list per requested projection,
		/// keyed by its Member. For each row the generated code compares the member with every
		/// select field name, ignoring case, and adds the converted value or null to that
		/// projection's list. A member matching no select field yields an empty list. dict.Add
		/// throws ArgumentException if the same member is requested twice.
		/// </summary>
		protected virtual void _FillProjectionCollection(
			IDataObjectOperation op,
			string interfacePrefix,
			string className,
			string dbEntityName,
			StreamEscapedWriter streamW)
		{
			streamW.WriteLine(@"				IDictionary<string, IList<object>> dict = new Dictionary<string, IList<object>>();");
			streamW.WriteLine(@"				foreach (IDataProjection projection in listProjection)");
			streamW.WriteLine(@"				{");
			streamW.WriteLine(@"					IList<object> lst = new List<object>();");
			streamW.WriteLine(@"					dict.Add(projection.Member, lst);");
			streamW.WriteLine(@"					foreach (DataRow row in dt.Rows)");
			streamW.WriteLine(@"					{");
			// One if statement per select field is emitted inside the row loop. The generated loop
			// body therefore grows with the number of select fields, not with the number of
			// projections.
			foreach (IEntityField dataField in op.SelectFields)
			{
				if (dataField.CsDAOVariableDataType.Contains("?"))
				{
					// Nullable value types cast null to their own type so that the generated
					// conditional compiles, the same as in the output-parameter copy.
					streamW.WriteLine(@"						if (string.Compare(projection.Member, " + "\"" + dataField.FieldName + "\", true) == 0)" +
										" lst.Add(Convert.IsDBNull(row[" + "\"" + dataField.FieldName + "\"" + @"]) ? (" + dataField.CsDAOVariableDataType + @")null : " + GetFillDataRetrievalCast(dataField, "row[\"" + dataField.FieldName + "\"]") + ");");
				}
				else
				{
					streamW.WriteLine(@"						if (string.Compare(projection.Member, " + "\"" + dataField.FieldName + "\", true) == 0)" +
										" lst.Add(Convert.IsDBNull(row[" + "\"" + dataField.FieldName + "\"" + @"]) ? null : " + GetFillDataRetrievalCast(dataField, "row[\"" + dataField.FieldName + "\"]") + ");");
				}
			}
			streamW.WriteLine(@"					}");
			streamW.WriteLine(@"				}");
			streamW.WriteLine(@"				return dict;");
		}

		///<Summary>
		/// Write collection load from sql parameter collection for user override
		///</Summary>
		protected void _writeCsFillObjectCollection(IDataObjectOperation op, string interfacePrefix, 
			string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			// create the return collection
			//
			streamW.WriteLine(@"				List<" + interfacePrefix + className + @"> objList = new List<" + interfacePrefix + className + @">();");
			// Writes the collection body: a List of the prefixed class type, filled with one new
			// object per DataRow, each select field copied into its member variable with DBNull
			// giving null. An empty table returns an empty list. Objects are created as the
			// concrete class and stored in a list of the interface type when prefixes are on.
			streamW.WriteLine(@"				if(dt.Rows.Count > 0)");
			streamW.WriteLine(@"				{");
			streamW.WriteLine(@"					foreach(DataRow row in dt.Rows)");
			streamW.WriteLine(@"					{");

			// create the return object
			//
			streamW.WriteLine(@"						" + className + @" retObj = new " + className + @"();");
			
			// fill in the member variables based on the values in the rowset
			//
			foreach(IEntityField dataField in op.SelectFields)
			{
				if(dataField.CsDAOVariableDataType.Contains(@"?"))
				{
					streamW.WriteLine(@"						retObj" + @"."+
					CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(row[" +
					"\"" + dataField.FieldName + "\"" + @"]) ? (" + dataField.CsDAOVariableDataType + @")null : " + GetFillDataRetrievalCast(dataField, "row[\"" + dataField.FieldName + "\"]") +
					@";");
				}
				else
				{
					streamW.WriteLine(@"						retObj" + @"." +
					CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(row[" +
					"\"" + dataField.FieldName + "\"" + @"]) ? null : " + GetFillDataRetrievalCast(dataField, "row[\"" + dataField.FieldName + "\"]") +
					@";");
				}
			}

			// add the object to the return collection
			//
			streamW.WriteLine(@"						objList.Add(retObj);");
			streamW.WriteLine(@"					}");
			streamW.WriteLine(@"				}");
			streamW.WriteLine(@"				return objList;");
		}

		///<Summary>
		/// Write collection load from sql parameter collection for user override with single return value
		///</Summary>
		protected void _writeCsFillOneObject(IDataObjectOperation op, string className, 
			string dbEntityName, StreamEscapedWriter streamW)
		{
			// create the return object
			//
			streamW.WriteLine(@"				" + className + @" retObj = null;");
			// Returns null when the table is empty. Otherwise it builds one object from dt.Rows[0]
			// only, ignoring further rows, using the same DBNull and cast rules as the collection
			// fill.
			streamW.WriteLine(@"				if(dt.Rows.Count > 0)");
			streamW.WriteLine(@"				{");
			streamW.WriteLine(@"					retObj = new " + className + @"();");
			
			// fill in the member variables based on the values in the rowset
			//
			foreach(IEntityField dataField in op.SelectFields)
			{
				if(dataField.CsDAOVariableDataType.Contains(@"?"))
				{
					streamW.WriteLine(@"					retObj" + @"." +
					CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][" +
					"\"" + dataField.FieldName + "\"" + @"]) ? (" + dataField.CsDAOVariableDataType + @")null : " + GetFillDataRetrievalCast(dataField, "dt.Rows[0]" + "[\"" + dataField.FieldName + "\"]") +
					@";");
				}
				else
				{
					streamW.WriteLine(@"					retObj" + @"." +
					CsVariableName(dataField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][" +
					"\"" + dataField.FieldName + "\"" + @"]) ? null : " + GetFillDataRetrievalCast(dataField, "dt.Rows[0]" + "[\"" + dataField.FieldName + "\"]") +
					@";");
				}
			}

			streamW.WriteLine(@"				}");
			streamW.WriteLine(@"				return retObj;");
		}

		///<Summary>
		/// Write comments using the table english name to drive
		///</Summary>
		protected static void _writeMethodComments(IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW, string paramList, string retObj)
		{
			// Writes a doc comment above each generated member. The count and search-field
			// operation codes have no case here, so their summary is empty, but they still get
			// returns and parameters sections.
			streamW.WriteLine(@"		///<Summary>");
			switch(op.OperationTypeCode)
			{
				case Enums.OperationTypeCode.SelectOneByPrimaryKey:
					streamW.WriteLine(@"		///Select one row by primary key(s)");
					streamW.WriteLine(@"		///This method returns one row from the table " + dbEntityName + @" based on the primary key(s)");
					break;

				case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
					streamW.WriteLine(@"		///Update one row by primary key(s)");
					streamW.WriteLine(@"		///This method allows the object to update itself in the table " + dbEntityName + @" based on its primary key(s)");
					break;

				case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
					streamW.WriteLine(@"		///Delete one row by primary key(s)");
					streamW.WriteLine(@"		///this method allows the object to delete itself from the table " + dbEntityName + @" based on its primary key");
					break;

				case Enums.OperationTypeCode.InsertOne:
					streamW.WriteLine(@"		///Insert a new row");
					streamW.WriteLine(@"		///This method saves a new object to the table " + dbEntityName); 
					break;

				case Enums.OperationTypeCode.SelectAll:
					streamW.WriteLine(@"		///Select all rows");
					streamW.WriteLine(@"		///This method returns all data rows in the table " + dbEntityName); 
					break;

				case Enums.OperationTypeCode.SelectAllByForeignKey:
					streamW.WriteLine(@"		///Select all rows by foreign key");
					streamW.WriteLine(@"		///This method returns all data rows in the table " + dbEntityName + @" based on a foreign key");
					break;

				case Enums.OperationTypeCode.DeleteAllByForeignKey:
					streamW.WriteLine(@"		///Delete all by foreign key");
					streamW.WriteLine(@"		///This method deletes all rows in the table " + dbEntityName + @" with a given foreign key");
					break;

				case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
					streamW.WriteLine(@"		///Select one row by unique constraint");
					streamW.WriteLine(@"		///This method returns one row from the table " + dbEntityName + @" based on a unique constraint");
					break;

				case Enums.OperationTypeCode.DeleteOneByUniqueConstraint:
					streamW.WriteLine(@"		///Delete one row by unique constraint");
					streamW.WriteLine(@"		///This method deletes one row from the table " + dbEntityName + @" based on a unique constraint");
					break;

				case Enums.OperationTypeCode.SelectAllByCriteria:
					streamW.WriteLine(@"		///Select all rows by filter criteria");
					streamW.WriteLine(@"		///This method returns all data rows in the table using criteriaquery api " + dbEntityName);
					break;

				case Enums.OperationTypeCode.SelectAllByCriteriaCount:
					streamW.WriteLine(@"		///Select count of all rows using criteriaquery api");
					streamW.WriteLine(@"		///This method returns all data rows in the table using criteriaquery api " + dbEntityName);
					break;

				case Enums.OperationTypeCode.SelectAllByCriteriaProjection:
					streamW.WriteLine(@"		///Select specific fields of all rows using criteriaquery api");
					streamW.WriteLine(@"		///This method returns specific fields of all data rows in the table using criteriaquery api" + dbEntityName);
					break;
			}

			streamW.WriteLine(@"		///</Summary>");
			streamW.WriteLine(@"		///<returns>");
			// Angle brackets in the return type are replaced so the comment text contains no
			// tag-like brackets: "List<ICustomer>" becomes "List-ICustomer.".
			streamW.WriteLine(@"		///" + retObj.Replace(@"<", @"-").Replace(@">", @"."));
			streamW.WriteLine(@"		///</returns>");
			streamW.WriteLine(@"		///<parameters>");
			// The parameter list is copied as written, on a single line.
			streamW.WriteLine(@"		///" + paramList);
			streamW.WriteLine(@"		///</parameters>");
		}
		#endregion write operations

		///<Summary>
		/// Write the base data object file (Connection interfaces)
		///</Summary>
		protected void WriteBaseSharedConnectionClassInterface(MYSQL1_DataSourceController mySql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes I<TrimmedName>_TxConnectionProvider: connection and transaction methods,
			// read-only Connection and CurrentTransaction, and a read/write TransactionCount.
			// Generated delete-by-foreign-key methods use only Connection and CurrentTransaction
			// from it. The header stamps the generator version and the current local time, so the
			// file content changes on every run.
			string daoInterfaceFolder		= mySql1DataSource.DAOPreferences.InterfaceFolder;
			string daoInterfaceDBFilename	= daoInterfaceFolder + @"I" + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider.cs";

			using(StreamEscapedWriter csIntCodeStreamWriter = new StreamEscapedWriter(daoInterfaceDBFilename, false))
			{
				csIntCodeStreamWriter.WriteLine("/*************************************************************");
				csIntCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csIntCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csIntCodeStreamWriter.WriteLine("**************************************************************/");
				csIntCodeStreamWriter.WriteLine(@"");

				csIntCodeStreamWriter.WriteLine(@"using System;");
				csIntCodeStreamWriter.WriteLine(@"using MySql.Data.MySqlClient;");
				csIntCodeStreamWriter.WriteLine(@"");

				// write out namespaces
				//
				csIntCodeStreamWriter.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces");
				csIntCodeStreamWriter.WriteLine(@"{");
				csIntCodeStreamWriter.WriteLine(@"	public partial interface I" + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		void OpenConnection();");
				csIntCodeStreamWriter.WriteLine(@"		void CloseConnection(bool commit);");
				csIntCodeStreamWriter.WriteLine(@"		void BeginTransaction(string trans);");
				csIntCodeStreamWriter.WriteLine(@"		void CommitTransaction();");
				csIntCodeStreamWriter.WriteLine(@"		void RollbackTransaction(string trans);");
				csIntCodeStreamWriter.WriteLine("\t\tMySqlTransaction CurrentTransaction\t{\tget;\t}");
				csIntCodeStreamWriter.WriteLine("\t\tMySqlConnection Connection\t{\tget;\t}");
				csIntCodeStreamWriter.WriteLine(@"		Int32 TransactionCount { get; set; }");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"}");

				csIntCodeStreamWriter.Close();
			}
			// The path is added to the include list after the using block has closed the file.
			arrNewProjectIncludeCompileFiles.Add(daoInterfaceDBFilename);
		}

		///<Summary>
		/// Write the base shared connection data object file (Connection base class)
		///</Summary>
		protected void WriteBaseSharedConnectionClass(MYSQL1_DataSourceController mySql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes <TrimmedName>_TxConnectionProvider, the object that instance operations and
			// delete-by-foreign-key calls share a connection and transaction through.
			// OpenConnection throws if the connection is already open. BeginTransaction needs an
			// open connection and no current transaction, so nesting throws. Commit and rollback
			// need a current transaction and clear it afterwards. CloseConnection commits or rolls
			// back any open transaction according to its argument, then closes; it does nothing
			// when the connection is not open.
			string daoImplementationFolder	= mySql1DataSource.DAOPreferences.ImplementationFolder;
			string daoInterfaceFolder		= mySql1DataSource.DAOPreferences.InterfaceFolder;
			string daoImplDBFilename		= daoImplementationFolder + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider.cs";

			bool generateInterfaces = mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			string withInterfaces = generateInterfaces ? @"I" : @"";

			using(StreamEscapedWriter csCodeStreamWriter = new StreamEscapedWriter(daoImplDBFilename, false))
			{
				csCodeStreamWriter.WriteLine("/*************************************************************");
				csCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csCodeStreamWriter.WriteLine("**************************************************************/");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"using System;");
				csCodeStreamWriter.WriteLine(@"using System.Data;");
				csCodeStreamWriter.WriteLine(@"using System.Configuration;");
				csCodeStreamWriter.WriteLine(@"using MySql.Data.MySqlClient;");
				if(mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions)
				{
					csCodeStreamWriter.WriteLine(@"using " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces;");
				}
				csCodeStreamWriter.WriteLine(@"");

				// write out namespaces
				//
				csCodeStreamWriter.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace);
				csCodeStreamWriter.WriteLine(@"{");
				// For "Shop" with interfaces on this gives "public partial class
				// Shop_TxConnectionProvider : IDisposable, IShop_TxConnectionProvider".
				csCodeStreamWriter.WriteLine(@"	public partial class " + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider :" + @" IDisposable" +
					(mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? (@", " + withInterfaces + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider") : ""));
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine("\t\tprotected bool _isDisposed;");
				csCodeStreamWriter.WriteLine("\t\tprotected MySqlConnection _txConnection;");
				csCodeStreamWriter.WriteLine("\t\tprotected MySqlTransaction _currTransaction;");
				csCodeStreamWriter.WriteLine("\t\tprotected Int32 _transactionCount = 0;");
				// _connectionString is static, so one value is shared by every provider instance
				// in the process.
				csCodeStreamWriter.WriteLine("\t\tstatic string _connectionString;");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public " + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			Init();");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		private void Init()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			_txConnection = new MySqlConnection();");
				// The connection string is read once at construction. A value assigned to the
				// static ConnectionString afterwards affects only providers created later.
				csCodeStreamWriter.WriteLine(@"			_txConnection.ConnectionString = ConnectionString;");
				csCodeStreamWriter.WriteLine(@"			_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"			_isDisposed = false;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// disposable pattern
				//
				csCodeStreamWriter.WriteLine(@"		public void Dispose()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			Dispose(true);");
				csCodeStreamWriter.WriteLine(@"			GC.SuppressFinalize(this);");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// The generated Dispose releases a pending transaction but does not close or
				// dispose the connection itself; CloseConnection is what closes it.
				csCodeStreamWriter.WriteLine(@"		protected virtual void Dispose(bool isDisposing)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if(!_isDisposed)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if(isDisposing)");
				csCodeStreamWriter.WriteLine(@"				{");
				csCodeStreamWriter.WriteLine(@"					if(_currTransaction != null)");
				csCodeStreamWriter.WriteLine(@"					{");
				csCodeStreamWriter.WriteLine(@"						((IDisposable)_currTransaction).Dispose();");
				csCodeStreamWriter.WriteLine(@"						_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"					}");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			_isDisposed = true;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// connection management
				//
				csCodeStreamWriter.WriteLine(@"		public virtual void OpenConnection()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			try");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if(_txConnection.State == ConnectionState.Open)");
				csCodeStreamWriter.WriteLine(@"					throw new Exception(" + @"""Connection is already open""" + @");");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine(@"				_txConnection.Open();");
				csCodeStreamWriter.WriteLine(@"				_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"				_isDisposed = false;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			catch");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				throw;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual void CloseConnection(bool commit)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				csCodeStreamWriter.WriteLine(@"				return;");
				csCodeStreamWriter.WriteLine(@"			try");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if((_currTransaction != null) && commit)");
				csCodeStreamWriter.WriteLine(@"					_currTransaction.Commit();");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine(@"				else if(_currTransaction != null)");
				csCodeStreamWriter.WriteLine(@"					_currTransaction.Rollback();");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine(@"				if(_currTransaction != null)");
				csCodeStreamWriter.WriteLine(@"					_currTransaction.Dispose();");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine("\t\t\t\t_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"				_txConnection.Close();");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			catch");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				throw;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual void BeginTransaction(string trans)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if(_currTransaction != null)");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""Transaction nesting not allowed""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			if((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""Connection not open""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			try");
				csCodeStreamWriter.WriteLine(@"			{");
				// Every transaction is started with ReadCommitted isolation.
				csCodeStreamWriter.WriteLine("\t\t\t\t_currTransaction = _txConnection.BeginTransaction(IsolationLevel.ReadCommitted);");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			catch");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				throw;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual void CommitTransaction()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if(_currTransaction == null)");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""No Transaction to commit""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			if((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""Connection not open""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			try");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				_currTransaction.Commit();");
				csCodeStreamWriter.WriteLine(@"				_currTransaction.Dispose();");
				csCodeStreamWriter.WriteLine("\t\t\t\t_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			catch");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				throw;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual void RollbackTransaction(string trans)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if(_currTransaction == null)");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""No Transaction to rollback""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			if((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""Connection not open""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			try");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				_currTransaction.Rollback();");
				csCodeStreamWriter.WriteLine(@"				_currTransaction.Dispose();");
				csCodeStreamWriter.WriteLine("\t\t\t\t_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"			}");
				// A rollback that throws InvalidOperationException, for example on a transaction
				// already completed, is written to the console and swallowed; any other exception
				// is rethrown. The finally disposes and clears the transaction in every case, so
				// CurrentTransaction is null afterwards.
				csCodeStreamWriter.WriteLine(@"			catch(InvalidOperationException ex2)");
				csCodeStreamWriter.WriteLine("\t\t\t{\t//if transaction completed exception, swallow it");
				csCodeStreamWriter.WriteLine("\t\t\t\tConsole.WriteLine(\"Rollback Exception Type: {0}\", ex2.GetType());");
				csCodeStreamWriter.WriteLine("\t\t\t\tConsole.WriteLine(\"Message: {0}\", ex2.Message);");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			catch");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				throw;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			finally");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if (_currTransaction != null)");
				csCodeStreamWriter.WriteLine(@"				{");
				csCodeStreamWriter.WriteLine(@"					_currTransaction.Dispose();");
				csCodeStreamWriter.WriteLine(@"					_currTransaction = null;");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual MySqlTransaction CurrentTransaction");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				return _currTransaction;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// TransactionCount is a plain stored number that nothing in the generated provider
				// changes.
				csCodeStreamWriter.WriteLine(@"		public virtual Int32 TransactionCount");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get { return _transactionCount; }");
				csCodeStreamWriter.WriteLine(@"			set { _transactionCount = value; }");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		public virtual MySqlConnection Connection");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				return _txConnection;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// connection strings
				//
				csCodeStreamWriter.WriteLine(@"		public static string ConnectionString");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			set { _connectionString = value; }");
				csCodeStreamWriter.WriteLine(@"			get");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if (!string.IsNullOrEmpty(_connectionString))");
				csCodeStreamWriter.WriteLine(@"					return _connectionString;");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine("				return " + mySql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + mySql1DataSource.DataSourceID + "\");");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");

				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"}");


				// add to the list of files to include in the compile
				//
				csCodeStreamWriter.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(daoImplDBFilename);
		}

		///<Summary>
		/// Write the base data object interaface definition file
		///</Summary>
		protected void WriteBaseDataClassInterface(MYSQL1_DataSourceController mySql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes I<TrimmedName>_BaseData. Its only member is a setter-only ConnectionProvider,
			// so code holding the interface can give a provider to any data object.
			string daoInterfaceFolder		= mySql1DataSource.DAOPreferences.InterfaceFolder;
			string daoInterfaceDBFilename	= daoInterfaceFolder + @"I" + mySql1DataSource.TrimmedDataSourceName + @"_BaseData.cs";

			using(StreamEscapedWriter csIntCodeStreamWriter = new StreamEscapedWriter(daoInterfaceDBFilename, false))
			{
				csIntCodeStreamWriter.WriteLine("/*************************************************************");
				csIntCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csIntCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csIntCodeStreamWriter.WriteLine("**************************************************************/");
				csIntCodeStreamWriter.WriteLine(@"");

				csIntCodeStreamWriter.WriteLine(@"using System;");
				csIntCodeStreamWriter.WriteLine(@"");
				
				// write out namespaces
				//
				csIntCodeStreamWriter.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces");
				csIntCodeStreamWriter.WriteLine(@"{");
				csIntCodeStreamWriter.WriteLine(@"	public partial interface I" + mySql1DataSource.TrimmedDataSourceName + @"_BaseData");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine("\t\tI" + mySql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider ConnectionProvider\t{\tset;\t}");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"}");

				csIntCodeStreamWriter.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(daoInterfaceDBFilename);
		}

		///<Summary>
		/// Write the base data object file (db specific)
		///</Summary>
		protected void WriteBaseDataClass(MYSQL1_DataSourceController mySql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes <TrimmedName>_BaseData, the base of every generated data class. It holds the
			// instance's connection provider, a static connection factory for static operations,
			// MapException, and the helpers that turn criteria objects into SQL fragments. Logging
			// and exception-handling hooks are added only under the same settings that WriteOp
			// checks before emitting calls to Doing, Done, Failed and Handle.
			string daoImplementationFolder	= mySql1DataSource.DAOPreferences.ImplementationFolder;
			string daoImplDBFilename		= daoImplementationFolder + mySql1DataSource.TrimmedDataSourceName + @"_BaseData.cs";

			// if creating interface defs, use interface name
			//
			bool generateInterfaces = mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			string withInterfaces = generateInterfaces ? @"I" : "";

			using(StreamEscapedWriter csCodeStreamWriter = new StreamEscapedWriter(daoImplDBFilename, false))
			{
				csCodeStreamWriter.WriteLine("/*************************************************************");
				csCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csCodeStreamWriter.WriteLine("**************************************************************/");
				csCodeStreamWriter.WriteLine(@"");
				
				csCodeStreamWriter.WriteLine(@"using System;");
				csCodeStreamWriter.WriteLine(@"using System.Configuration;");
				csCodeStreamWriter.WriteLine(@"using MySql.Data.MySqlClient;");
				csCodeStreamWriter.WriteLine(@"using System.Collections.Generic;");
				csCodeStreamWriter.WriteLine(@"using System.Runtime.CompilerServices;");
				csCodeStreamWriter.WriteLine(@"using " + mySql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces;");
				csCodeStreamWriter.WriteLine(@"");

				// write out namespaces
				//
				csCodeStreamWriter.WriteLine(@"namespace " + mySql1DataSource.DAOPreferences.ClassNamespace);
				csCodeStreamWriter.WriteLine(@"{");
				csCodeStreamWriter.WriteLine(@"	public partial class " + mySql1DataSource.TrimmedDataSourceName + @"_BaseData" + @" " +
					(mySql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? (@": " + withInterfaces + mySql1DataSource.TrimmedDataSourceName + @"_BaseData" ) : ""));
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		#region members");
				// The field is typed with the interface prefix, so with interfaces on any
				// implementation of the provider interface can be assigned.
				csCodeStreamWriter.WriteLine(@"		protected " + withInterfaces + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider _connectionProvider;");
				csCodeStreamWriter.WriteLine("\t\tstatic string _staticConnectionString;");
				csCodeStreamWriter.WriteLine("\t\tbool _isDisposed = false;");
				csCodeStreamWriter.WriteLine(@"		#endregion");
				csCodeStreamWriter.WriteLine(@"");

				// constructor/init
				//
				csCodeStreamWriter.WriteLine(@"		#region initialisation");
				csCodeStreamWriter.WriteLine(@"		public " + mySql1DataSource.TrimmedDataSourceName + @"_BaseData()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			Init();");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		private void Init()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		#endregion");
				csCodeStreamWriter.WriteLine(@"");

				// disposable pattern
				//
				csCodeStreamWriter.WriteLine(@"		#region disposable interface support");
				csCodeStreamWriter.WriteLine(@"		public void Dispose()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			Dispose(true);");
				csCodeStreamWriter.WriteLine(@"			GC.SuppressFinalize(this);");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		protected virtual void Dispose(bool isDisposing)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if(!_isDisposed)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if(isDisposing)");
				csCodeStreamWriter.WriteLine(@"				{");
				// Disposing a data object also disposes its provider. One provider set on several
				// objects is therefore released when the first of them is disposed.
				csCodeStreamWriter.WriteLine(@"					if(_connectionProvider != null)");
				csCodeStreamWriter.WriteLine(@"					{");
				csCodeStreamWriter.WriteLine(@"						((IDisposable)_connectionProvider).Dispose();");
				csCodeStreamWriter.WriteLine(@"						_connectionProvider = null;");
				csCodeStreamWriter.WriteLine(@"					}");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			_isDisposed = true;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		#endregion");
				csCodeStreamWriter.WriteLine(@"");

				// error mapping support
				//
				csCodeStreamWriter.WriteLine(@"		#region exception mapping");
				// Looks for the markers RAISERROR_UPDATEVERSION and RAISERROR_RECORDNOTFOUND in
				// the message and wraps the original as the inner exception. Any other message
				// returns null, and the generated operation then rethrows the original.
				csCodeStreamWriter.WriteLine(@"		protected static Exception MapException(Exception ex)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			if (ex.Message.Contains(" + "\"RAISERROR_UPDATEVERSION\")" + @")");
				csCodeStreamWriter.WriteLine(@"				return new Exception(" + @"""There has been a data concurrency issue updating this record, possibly stale data""" + @", ex);");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			else if (ex.Message.Contains(" + "\"RAISERROR_RECORDNOTFOUND\")" + @")");
				csCodeStreamWriter.WriteLine(@"				return new Exception(" + @"""There has been a data concurrency issue updating this record, record not available (not found)""" + @", ex);");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			else");
				csCodeStreamWriter.WriteLine(@"				return null;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		#endregion");
				csCodeStreamWriter.WriteLine(@"");

				csCodeStreamWriter.WriteLine(@"		#region connection support");

				// write connection methods
				//
				csCodeStreamWriter.WriteLine(@"		public virtual " + withInterfaces + mySql1DataSource.TrimmedDataSourceName + @"_TxConnectionProvider ConnectionProvider");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			set");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if(value == null)");
				csCodeStreamWriter.WriteLine(@"					throw new Exception(" + @"""Connection provider cannot be null""" + @");");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine(@"				_connectionProvider = value;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// Returns a new, unopened MySqlConnection on every read, built from
				// StaticConnectionString. The caller owns it and must open and close it, as the
				// generated static methods do.
				csCodeStreamWriter.WriteLine(@"		public static MySqlConnection StaticSqlConnection");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine("\t\t\t\tMySqlConnection staticConnection = new MySqlConnection();");
				csCodeStreamWriter.WriteLine("\t\t\t\tstaticConnection.ConnectionString = StaticConnectionString;");
				csCodeStreamWriter.WriteLine(@"				return staticConnection;");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		");
				// This static setting is separate from the provider's ConnectionString, so setting
				// one leaves the other unchanged; both fall back to the same config lookup.
				csCodeStreamWriter.WriteLine(@"		public static string StaticConnectionString");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			set { _staticConnectionString = value; }");
				csCodeStreamWriter.WriteLine(@"			get");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				if (!string.IsNullOrEmpty(_staticConnectionString))");
				csCodeStreamWriter.WriteLine(@"					return _staticConnectionString;");
				csCodeStreamWriter.WriteLine(@"				");
				csCodeStreamWriter.WriteLine("				return " + mySql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + mySql1DataSource.DataSourceID + "\");");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		#endregion");

				csCodeStreamWriter.WriteLine(@"		#region criteria api support");
				// Joins each projection's ToSql with ", ", so members Id and Name give "`Id`,
				// `Name`"; a null list gives "".
				csCodeStreamWriter.WriteLine(@"		protected static string GetProjections(IList<IDataProjection> dataProjection)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string ret = " + "\"\";");
				csCodeStreamWriter.WriteLine(@"			if (dataProjection != null)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				foreach (var projection in dataProjection)");
				csCodeStreamWriter.WriteLine(@"				{");
				csCodeStreamWriter.WriteLine(@"					if (ret != " + "\"\"" + ") ret += \", \";");
				csCodeStreamWriter.WriteLine(@"						ret += projection.ToSql();");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			return ret;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// Joins criteria with " AND " and adds no parentheses, so OR groups must come from
				// DataCriterionOr, which brackets itself. Eq on Name "x" and Gt on Age 30 give
				// "`Name` = 'x' AND `Age` > '30'". A null list gives "".
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionCriteria(IList<IDataCriterion> dataCriteria)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string ret = " +  "\"\"" + @";");
				csCodeStreamWriter.WriteLine(@"			if(dataCriteria != null)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				foreach (var criterion in dataCriteria)");
				csCodeStreamWriter.WriteLine(@"				{");
				csCodeStreamWriter.WriteLine(@"					if (ret != " + @"""""" + @") ret += "" AND "";");
				csCodeStreamWriter.WriteLine(@"					ret += criterion.ToSql();");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			return ret;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// Joins order items with ", ", for example "`Name` ASC, `Id` DESC"; a null list
				// gives "".
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionOrder(IList<IDataOrderBy> dataOrder)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string retorder = " + @"""""" + @";");
				csCodeStreamWriter.WriteLine(@"			if(dataOrder != null)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				foreach (var order in dataOrder)");
				csCodeStreamWriter.WriteLine(@"				{");
				csCodeStreamWriter.WriteLine(@"					if (retorder != " + @"""""" + @") retorder += "", "";");
				csCodeStreamWriter.WriteLine(@"					retorder += order.ToSql();");
				csCodeStreamWriter.WriteLine(@"				}");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			return retorder;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// The leading space lets the text follow the ORDER BY part directly: DataSkip(20)
				// gives " OFFSET 20", and null gives "".
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionSkip(IDataSkip dataSkip)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string retskip = " + @"""""" + @";");
				csCodeStreamWriter.WriteLine(@"			if (dataSkip != null)");
				csCodeStreamWriter.WriteLine(@"				retskip = " + @""" """ + @" + dataSkip.ToSql();");
				csCodeStreamWriter.WriteLine(@"			return retskip;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// DataTake(10) gives " LIMIT 10", and null gives "".
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionTake(IDataTake dataTake)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string rettake = " + @"""""" + @";");
				csCodeStreamWriter.WriteLine(@"			if (dataTake != null)");
				csCodeStreamWriter.WriteLine(@"				rettake = " + @""" """ + @" + dataTake.ToSql();");
				csCodeStreamWriter.WriteLine(@"			return rettake;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// Replaces the marked field list in a query template. If either marker is missing,
				// the query is returned unchanged. With no projections only the markers are
				// removed, keeping the default list between them; otherwise the span from the
				// start marker through the end marker is replaced. The 13 is the length of
				// "##ENDFIELDS##". "SELECT ##STARTFIELDS##*##ENDFIELDS## FROM t" with "`Id`" gives
				// "SELECT `Id` FROM t".
				csCodeStreamWriter.WriteLine(@"		protected static string UpdateFieldProjections(string query, string projections)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string fieldsStartMarker = " + @"""##STARTFIELDS##""" + @";");
				csCodeStreamWriter.WriteLine(@"			string fieldsEndMarker = " + @"""##ENDFIELDS##""" + @";");
				csCodeStreamWriter.WriteLine(@"			int fPosStart = query.IndexOf(fieldsStartMarker);");
				csCodeStreamWriter.WriteLine(@"			int fPosEnd = query.IndexOf(fieldsEndMarker);");
				csCodeStreamWriter.WriteLine(@"			if ((fPosStart < 0) || (fPosEnd < 0))");
				csCodeStreamWriter.WriteLine(@"				return query;");
				csCodeStreamWriter.WriteLine(@"			else if(string.IsNullOrEmpty(projections))");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				query = query.Replace(fieldsStartMarker, " + @"""""" + @");");
				csCodeStreamWriter.WriteLine(@"				query = query.Replace(fieldsEndMarker, " + @"""""" + @");");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			else");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine(@"				string fieldsSubString = query.Substring(fPosStart, (fPosEnd - fPosStart + 13));");
				csCodeStreamWriter.WriteLine(@"				query = query.Replace(fieldsSubString, projections);");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"		return query;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"");

				// Convenience overload without skip or take.
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			return GetSelectionCriteria(query, dataProjection, dataCriteria, dataOrder, null, null);");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"			");
				// Fills a query template: projections first, then "##CRITERIA##" is replaced by "
				// WHERE ..." followed by " ORDER BY ..." and then take and skip. Using skip or
				// take without ordering throws. Eq Name 'x', order Id ASC, take 10 and skip 20
				// give " WHERE `Name` = 'x' ORDER BY `Id` ASC LIMIT 10 OFFSET 20", with LIMIT
				// before OFFSET as MySQL requires.
				csCodeStreamWriter.WriteLine(@"		public static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder, IDataSkip dataSkip, IDataTake dataTake)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\tstring projections = \"\";");
				csCodeStreamWriter.WriteLine(@"			projections = GetProjections(dataProjection);");
				csCodeStreamWriter.WriteLine(@"			query = UpdateFieldProjections(query, projections);");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"			string ret = GetSelectionCriteria(dataCriteria);");
				csCodeStreamWriter.WriteLine("\t\t\tret = (ret != \"\") ? \" WHERE \" + ret : \"\";");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			string retorder = GetSelectionOrder(dataOrder);");
				csCodeStreamWriter.WriteLine("\t\t\tretorder = (retorder != \"\") ? \" ORDER BY \" + retorder : \"\";");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			string retskip = GetSelectionSkip(dataSkip);");
				csCodeStreamWriter.WriteLine(@"			string rettake = GetSelectionTake(dataTake);");
				csCodeStreamWriter.WriteLine("\t\t\tif ((retorder == \"\") && ((rettake != \"\") || (retskip != \"\")))");
				csCodeStreamWriter.WriteLine(@"				throw new Exception(" + @"""Invalid query: Using 'Take' or 'Skip' requires an OrderBy clause""" + @");");
				csCodeStreamWriter.WriteLine(@"			");
				csCodeStreamWriter.WriteLine(@"			retorder += (rettake + retskip);");
				csCodeStreamWriter.WriteLine(@"			ret = ret + retorder;");
				csCodeStreamWriter.WriteLine(@"			query = query.Replace(" + @"""##CRITERIA##""" + @", ret);");
				csCodeStreamWriter.WriteLine(@"			return query;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		#endregion");

				// add logging support methods and parts
				//
				if(mySql1DataSource.GeneralSettings.GenerateLoggingSupport)
				{
					// The logging hooks are static partial methods. While no other part implements
					// LogDoing, LogDone or LogFailed, the compiler drops the calls to them.
					// CallerMemberName supplies the name of the calling generated operation.
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		#region logging support");
					csCodeStreamWriter.WriteLine(@"		static partial void LogDoing(object o, string memberName);");
					csCodeStreamWriter.WriteLine(@"		static partial void LogDone(object o, string memberName);");
					csCodeStreamWriter.WriteLine(@"		static partial void LogFailed(object o, Exception ex, string memberName);");
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		static protected void Doing(object o, [CallerMemberName] string memberName = " + @"""""" + @")");
					csCodeStreamWriter.WriteLine(@"		{");
					csCodeStreamWriter.WriteLine(@"			LogDoing(o, memberName);");
					csCodeStreamWriter.WriteLine(@"		}");
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		static protected void Done(object o, [CallerMemberName] string memberName = " + @"""""" + @")");
					csCodeStreamWriter.WriteLine(@"		{");
					csCodeStreamWriter.WriteLine(@"			LogDone(o, memberName);");
					csCodeStreamWriter.WriteLine(@"		}");
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		static protected void Failed(object o, Exception ex, [CallerMemberName] string memberName = " + @"""""" + @")");
					csCodeStreamWriter.WriteLine(@"		{");
					csCodeStreamWriter.WriteLine(@"			LogFailed(o, ex, memberName);");
					csCodeStreamWriter.WriteLine(@"		}");
					csCodeStreamWriter.WriteLine(@"		#endregion");
				}

				// add exception handling partial methods
				//
				if (mySql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					// HandleException follows the same partial pattern. Generated catch blocks
					// then return -1, null or nothing instead of rethrowing, so until
					// HandleException is implemented the failure shows only as that return value.
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		#region exception handling support");
					csCodeStreamWriter.WriteLine(@"		static partial void HandleException(object o, Exception ex, string memberName);");
					csCodeStreamWriter.WriteLine(@"		");
					csCodeStreamWriter.WriteLine(@"		static protected void Handle(object o, Exception ex, [CallerMemberName] string memberName = " + @"""""" + @")");
					csCodeStreamWriter.WriteLine(@"		{");
					csCodeStreamWriter.WriteLine(@"			HandleException(o, ex, memberName);");
					csCodeStreamWriter.WriteLine(@"		}");
					csCodeStreamWriter.WriteLine(@"		#endregion");
				}
					
				// write closing brace
				//
				csCodeStreamWriter.WriteLine("\t}");
				csCodeStreamWriter.WriteLine(@"}");

				// add to the list of files to include in the compile
				//
				csCodeStreamWriter.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(daoImplDBFilename);
		}

		///<Summary>
		/// Write the base data object interaface definition file
		///</Summary>
		protected virtual void WriteBaseDataCriteriaClassInterface(MYSQL1_DataSourceController mysql1DataSource, 
			ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes IDataCriterion.cs with the five small interfaces of the criteria API. Each
			// interface turns itself into a SQL fragment with ToSql, and IDataProjection also
			// exposes Member, which the projection fill uses as its dictionary key.
			string daoInterfaceFolder		= mysql1DataSource.DAOPreferences.InterfaceFolder;
			string daoInterfaceDBFilename	= daoInterfaceFolder + @"IDataCriterion.cs";

			using(StreamEscapedWriter csIntCodeStreamWriter = new StreamEscapedWriter(daoInterfaceDBFilename, false))
			{
				csIntCodeStreamWriter.WriteLine("/*************************************************************");
				csIntCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csIntCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csIntCodeStreamWriter.WriteLine("**************************************************************/");
				csIntCodeStreamWriter.WriteLine(@"");

				csIntCodeStreamWriter.WriteLine(@"using System;");
				csIntCodeStreamWriter.WriteLine(@"");
				
				// write out namespaces
				//
				csIntCodeStreamWriter.WriteLine(@"namespace " + mysql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces");
				csIntCodeStreamWriter.WriteLine(@"{");
				csIntCodeStreamWriter.WriteLine(@"	public interface IDataCriterion");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		string ToSql();");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"");
				csIntCodeStreamWriter.WriteLine(@"	public interface IDataOrderBy");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		string ToSql();");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"");
				csIntCodeStreamWriter.WriteLine(@"	public interface IDataSkip");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		string ToSql();");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"");
				csIntCodeStreamWriter.WriteLine(@"	public interface IDataTake");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		string ToSql();");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"");
				csIntCodeStreamWriter.WriteLine(@"	public interface IDataProjection");
				csIntCodeStreamWriter.WriteLine(@"	{");
				csIntCodeStreamWriter.WriteLine(@"		string Member { get; set; }");
				csIntCodeStreamWriter.WriteLine(@"		string ToSql();");
				csIntCodeStreamWriter.WriteLine(@"	}");
				csIntCodeStreamWriter.WriteLine(@"");
				csIntCodeStreamWriter.WriteLine(@"}");

				// add to the list of files to include in the compile
				//
				csIntCodeStreamWriter.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(daoInterfaceDBFilename);
		}

		///<Summary>
		/// Write the base data object file
		///</Summary>
		protected virtual void WriteBaseDataCriteriaClass(MYSQL1_DataSourceController mysql1DataSource,
			ref List<string> arrNewProjectIncludeCompileFiles)
		{
			// Writes DataCriterion.cs with the concrete criteria, ordering, paging and projection
			// classes behind the five interfaces. Comparison classes format the value with
			// Formatter when one is set and otherwise with ToString, so a null PropertyValue
			// without a Formatter throws. The value is then escaped and quoted, and column names
			// are wrapped in backticks as given.
			string daoImplementationFolder	= mysql1DataSource.DAOPreferences.ImplementationFolder;
			string daoImplDBFilename		= daoImplementationFolder + @"DataCriterion.cs";

			// generated line that escapes a criterion value inside a quoted sql literal
			//
			string escapeValueLine		= "\t\t\tpropValue = (propValue ?? \"\").Replace(\"\\\\\", \"\\\\\\\\\").Replace(\"'\", \"''\");";

			// Each escaping criterion writes the same escape line: a null formatted value becomes
			// an empty string, and each backslash and each single quote is doubled. "a'b\c"
			// therefore becomes "a''b\\c" inside the quoted literal.
			using(StreamEscapedWriter csCodeStreamWriter = new StreamEscapedWriter(daoImplDBFilename, false))
			{
				csCodeStreamWriter.WriteLine("/*************************************************************");
				csCodeStreamWriter.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				csCodeStreamWriter.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				csCodeStreamWriter.WriteLine("**************************************************************/");
				csCodeStreamWriter.WriteLine(@"");
				
				csCodeStreamWriter.WriteLine(@"using System;");
				csCodeStreamWriter.WriteLine(@"using System.Data;");
				csCodeStreamWriter.WriteLine(@"using System.Data.SqlTypes;");
				csCodeStreamWriter.WriteLine(@"using System.Data.SqlClient;");
				csCodeStreamWriter.WriteLine(@"using System.Configuration;");
				csCodeStreamWriter.WriteLine(@"using System.Collections.Generic;");
				csCodeStreamWriter.WriteLine(@"using " + mysql1DataSource.DAOPreferences.ClassNamespace + @".Interfaces;");
				csCodeStreamWriter.WriteLine(@"");

				// write out namespaces
				//
				csCodeStreamWriter.WriteLine(@"namespace " + mysql1DataSource.DAOPreferences.ClassNamespace);
				csCodeStreamWriter.WriteLine(@"{");
				// Shared state for single-value criteria; the class is partial so more members can
				// be added elsewhere.
				csCodeStreamWriter.WriteLine(@"	public partial class DataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public virtual string PropertyName { get; set; }");
				csCodeStreamWriter.WriteLine(@"		public virtual object PropertyValue { get; set; }");
				csCodeStreamWriter.WriteLine(@"		public virtual Func<object, string> Formatter { get; set; }");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// Two-value base class used by DataCriterionBetween.
				csCodeStreamWriter.WriteLine(@"	public partial class DataDuplexCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public virtual string PropertyName { get; set; }");
				csCodeStreamWriter.WriteLine(@"		public virtual object PropertyValue1 { get; set; }");
				csCodeStreamWriter.WriteLine(@"		public virtual object PropertyValue2 { get; set; }");
				csCodeStreamWriter.WriteLine(@"		public virtual Func<object, string> Formatter { get; set; }");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// List base class used by DataCriterionOr.
				csCodeStreamWriter.WriteLine(@"	public partial class DataMultiCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public virtual List<IDataCriterion> List { get; set; }");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// PropertyName "Name" with value "x" gives "`Name` = 'x'". The value is always
				// quoted, so numbers are compared as quoted literals, as in "`Age` = '30'".
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionEq : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` = '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// The not-equal, less-than, less-or-equal, greater-than and greater-or-equal
				// classes differ from DataCriterionEq only in their operator.
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionNotEq : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` != '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionLt : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` < '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionLte : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` <= '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionGt : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` > '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionGte : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` >= '\" + propValue + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// The formatted value is placed between the parentheses as given and is expected
				// to be a complete sub-select: "SELECT `Id` FROM t" gives "`X` IN (SELECT `Id`
				// FROM t)". ToSql is virtual so a subclass can replace it.
				csCodeStreamWriter.WriteLine(@"	public partial class DataCriterionInSqlSubQuery : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public virtual string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\tstring quote = \"\";");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` IN (\" + quote + propValue + quote + \")\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionIn : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\tstring quote = \"\";");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				// After escaping, double quotes become single quotes, so a Formatter output of
				// "a","b" gives "`X` IN ('a','b')". Single quotes inside the items were doubled
				// beforehand and so remain part of the values.
				csCodeStreamWriter.WriteLine("\t\t\tpropValue = propValue.Replace(\"\\\"\", \"'\");");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` IN (\" + quote + propValue + quote + \")\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// The null tests ignore both PropertyValue and Formatter.
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionNull : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` IS NULL\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionNotNull : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` IS NOT NULL\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionLike : DataCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\tstring quote = \"\";");
				csCodeStreamWriter.WriteLine(@"			string propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				// Wildcards are added on both sides only when the value contains no "%". Then one
				// leading and one trailing single quote are stripped before escaping. "abc" gives
				// "LIKE '%abc%'", "ab%" gives "LIKE 'ab%'", and "'abc'" gives "LIKE '%abc%'".
				csCodeStreamWriter.WriteLine("\t\t\tif ((propValue != null) && !propValue.Contains(\"%\")) quote = \"%\";");
				csCodeStreamWriter.WriteLine("\t\t\tif (propValue.StartsWith(\"'\")) propValue = propValue.Substring(1, propValue.Length - 1);");
				csCodeStreamWriter.WriteLine("\t\t\tif (propValue.EndsWith(\"'\")) propValue = propValue.Substring(0, propValue.Length - 1);");
				csCodeStreamWriter.WriteLine(escapeValueLine);
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` LIKE '\" + quote + propValue + quote + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// Joins the child criteria with " OR " and wraps the result in parentheses so it
				// keeps its grouping inside the AND join. Two Eq children give "(`A` = '1' OR `B`
				// = '2')", and an empty list gives "".
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionOr : DataMultiCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\tstring ret = \"\";");
				csCodeStreamWriter.WriteLine(@"			foreach(var condition in List)");
				csCodeStreamWriter.WriteLine(@"			{");
				csCodeStreamWriter.WriteLine("\t\t\t\tret += (ret == \"\") ? \"\" : \" OR \";");
				csCodeStreamWriter.WriteLine(@"				ret += condition.ToSql();");
				csCodeStreamWriter.WriteLine(@"			}");
				csCodeStreamWriter.WriteLine(@"			if(!string.IsNullOrEmpty(ret)) ret = " + @"""("""   + @" + ret + " + @""")""" + @";");
				csCodeStreamWriter.WriteLine(@"			return ret;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// Inclusive range with both bounds escaped and quoted: 1 and 5 on Age give "`Age`
				// >= '1' AND `Age` <= '5'".
				csCodeStreamWriter.WriteLine(@"	public class DataCriterionBetween : DataDuplexCriterion, IDataCriterion");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			string propValue1 = Formatter != null ? Formatter(PropertyValue1) : PropertyValue1.ToString();");
				csCodeStreamWriter.WriteLine(@"			string propValue2 = Formatter != null ? Formatter(PropertyValue2) : PropertyValue2.ToString();");
				csCodeStreamWriter.WriteLine("\t\t\tpropValue1 = (propValue1 ?? \"\").Replace(\"\\\\\", \"\\\\\\\\\").Replace(\"'\", \"''\");");
				csCodeStreamWriter.WriteLine("\t\t\tpropValue2 = (propValue2 ?? \"\").Replace(\"\\\\\", \"\\\\\\\\\").Replace(\"'\", \"''\");");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` >= '\" + propValue1 + \"' AND `\" + PropertyName + \"` <= '\" + propValue2 + \"'\";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// Direction is appended as given after a space, so ("Id", "DESC") gives "`Id`
				// DESC".
				csCodeStreamWriter.WriteLine(@"	public class DataOrderBy : IDataOrderBy");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		protected string _propertyName;");
				csCodeStreamWriter.WriteLine(@"		protected string _direction;");
				csCodeStreamWriter.WriteLine(@"		public DataOrderBy() { }");
				csCodeStreamWriter.WriteLine(@"		public DataOrderBy(string propertyName, string direction)");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			_propertyName = propertyName;");
				csCodeStreamWriter.WriteLine(@"			_direction = direction;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		public virtual string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine("\t\t\treturn \"`\" + PropertyName + \"` \" + Direction;");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		public virtual string PropertyName");
				csCodeStreamWriter.WriteLine("\t\t{");
				csCodeStreamWriter.WriteLine(@"			get { return _propertyName; }");
				csCodeStreamWriter.WriteLine("\t\t\tset { _propertyName = value; }");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		public virtual string Direction");
				csCodeStreamWriter.WriteLine("\t\t{");
				csCodeStreamWriter.WriteLine(@"			get { return _direction; }");
				csCodeStreamWriter.WriteLine("\t\t\tset { _direction = value; }");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// ToSql gives "OFFSET n", and the parameterless constructor leaves n at 0.
				csCodeStreamWriter.WriteLine(@"	public class DataSkip : IDataSkip");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		protected int _val;");
				csCodeStreamWriter.WriteLine(@"		public DataSkip() { }");
				csCodeStreamWriter.WriteLine("\t\tpublic DataSkip(int val) {\t_val = val;\t}");
				csCodeStreamWriter.WriteLine(@"		public virtual string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			return " + @"""OFFSET "" + _val.ToString()" + ";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		public virtual int Value");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get { return _val; }");
				csCodeStreamWriter.WriteLine(@"			set { _val = value; }");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// ToSql gives "LIMIT n", and the parameterless constructor leaves n at 0.
				csCodeStreamWriter.WriteLine(@"	public class DataTake : IDataTake");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		protected int _val;");
				csCodeStreamWriter.WriteLine(@"		public DataTake() { }");
				csCodeStreamWriter.WriteLine("\t\tpublic DataTake(int val) {\t_val = val;\t}");
				csCodeStreamWriter.WriteLine(@"		public virtual string ToSql()");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			return " + @"""LIMIT "" + _val.ToString()" + ";");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"		public virtual int Value");
				csCodeStreamWriter.WriteLine(@"		{");
				csCodeStreamWriter.WriteLine(@"			get { return _val; }");
				csCodeStreamWriter.WriteLine(@"			set { _val = value; }");
				csCodeStreamWriter.WriteLine(@"		}");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				// Member is emitted in backticks as the selected field and also serves as the key
				// in the projection result dictionary.
				csCodeStreamWriter.WriteLine(@"	public partial class DataProjection : IDataProjection");
				csCodeStreamWriter.WriteLine(@"	{");
				csCodeStreamWriter.WriteLine(@"		public virtual string Member { get; set; }");
				csCodeStreamWriter.WriteLine("\t\tpublic virtual string ToSql() {  return \"`\" + Member + \"`\"; }");
				csCodeStreamWriter.WriteLine(@"	}");
				csCodeStreamWriter.WriteLine(@"");
				csCodeStreamWriter.WriteLine(@"}");

				// add to the list of files to include in the compile
				//
				csCodeStreamWriter.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(daoImplDBFilename);
		}

		///<Summary>
		/// True if the data object is a table with at least one primary key field
		///</Summary>
		protected static bool HasPrimaryKey(IDataObject dataObject)
		{
			// A view never counts as having a primary key, whatever its field flags. For other
			// entities the result is true as soon as one key field is found.
			if(dataObject.Entity.EntityType == @"VIEW")
				return false;

			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				if(field.IsPrimaryKey)
					return true;
			}
			return false;
		}

		///<Summary>
		/// True if the data object has at least one field that is not a primary key
		///</Summary>
		protected static bool HasNonPrimaryKey(IDataObject dataObject)
		{
			// True as soon as a non-key field is found. An entity whose every column is part of
			// the key returns false and so gets no concurrency support.
			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				if(!field.IsPrimaryKey)
					return true;
			}
			return false;
		}
	}
}
