/*
 * Generates the C# source of a repository-based business layer. For each selected business object
 * it writes an interface and an implementation class whose persistence calls go through a
 * per-entity repository, and then writes the repository interfaces, the repository classes and a
 * shared repository factory. WriteBusinessObjects drives the run: it creates the output folders,
 * makes one pass over the business-object collection for each kind of file, and records every
 * written path in the caller's compile list. The overridden _write* steps replace inherited
 * generation steps. The members they emit share naming conventions (_i{Entity}Repository fields,
 * Load/Add/DeleteAll{child} methods, {DataSource}_BaseBusiness helpers), and these must agree
 * across methods. WriteRepoFactory is the only step that edits an existing file instead of
 * replacing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
	/// <summary>
	/// Specialised business-object writer. It keeps the inherited generation steps and overrides
	/// the ones that touch data access, so the generated business objects call I{Entity}Repository
	/// members instead of data objects directly. Each write method it emits is wrapped in the
	/// counted transactions of the generated base business class.
	/// </summary>
	public sealed class CsWriterBusinessObjects_Repo : CsWriterBusinessObjects
	{
		public CsWriterBusinessObjects_Repo()
		{
		}
		public override void WriteBusinessObjects(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
		{
			// gInterfaces controls only the I{ClassName} business interfaces and the interface
			// entry in class headers. The repository interfaces written later depend on wInterface
			// alone, so they can exist while gInterfaces is false.
			bool gInterfaces = iDataSource.GeneralSettings.GenerateInterfaceDefinitions;

			// The two scope flags choose which halves of the output are produced. wInterface gates
			// the interface files and wImplementation gates the class files, and each flag also
			// decides whether its folders are created below.
			bool wImplementation = iDataSource.BOPreferences.ImplementationScope;
			bool wInterface = iDataSource.BOPreferences.InterfaceScope;

			reportResultLineDelegate("Writing business layer classes....\r\n");
			int objTot = 0;

			// These two folders come straight from the preferences. Later they are joined to file
			// names by plain string concatenation, so each must already end with a path separator;
			// a folder Gen without a trailing backslash plus Customer.cs would give
			// GenCustomer.cs.
			string implementationFolder = iDataSource.BOPreferences.ImplementationFolder;
			string interfaceFolder = iDataSource.BOPreferences.InterfaceFolder;
			// The repository folders are built rather than read: base path, a fixed Repository
			// segment, the configured output folder and a trailing backslash. With
			// ClassOutputFilePathLocal Gen and InterfaceOutputFolder Interfaces the result is
			// Gen\Repository\Interfaces\, so names such as IGenericRepository.cs can be appended
			// directly.
			string repoInterfaceFolder = iDataSource.BOPreferences.ClassOutputFilePathLocal + @"\Repository\" + iDataSource.BOPreferences.InterfaceOutputFolder + @"\";
			string repoFolder = iDataSource.BOPreferences.ClassOutputFilePathLocal + @"\Repository\" + iDataSource.BOPreferences.ClassOutputFolder + @"\";

			// A folder is created only when its scope will write into it. DirectoryInfo.Create
			// also builds any missing parent directories, so the nested Repository paths need no
			// separate creation step.
			DirectoryInfo diImplementation = new DirectoryInfo(implementationFolder);
			if (wImplementation == true && !diImplementation.Exists) { diImplementation.Create(); }

			DirectoryInfo diInterface = new DirectoryInfo(interfaceFolder);
			if (wInterface == true && !diInterface.Exists) { diInterface.Create(); }

			// The repository interface folder depends on wInterface alone, unlike the
			// business-interface pass below, which also needs gInterfaces. This matches the later
			// stage, which writes IGenericRepository and IRepositoryConnection whenever interfaces
			// are in scope.
			DirectoryInfo diRepoInterface = new DirectoryInfo(repoInterfaceFolder);
			if (wInterface == true && !diRepoInterface.Exists) { diRepoInterface.Create(); }

			DirectoryInfo diRepo = new DirectoryInfo(repoFolder);
			if (wImplementation == true && !diRepo.Exists) { diRepo.Create(); }

			#region Write interfaces
			//cs
			if (wInterface == true && gInterfaces)
			{
				// First pass: one I{ClassName}.cs per qualifying business object, written into
				// interfaceFolder. Every file counted here makes objTot positive, which decides
				// whether the shared interface-side base files are written right after the loop.
				foreach (BusinessObject bo in iDataSource.BusinessObjectCollection)
				{
					// An object that is referenced but not selected is written only when
					// forceWriteReferenceObjects is true. Each entry of BusinessObjectCollection
					// is tested once per pass, so an object that is both selected and referenced
					// still yields a single file.
					if (bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					{
						reportResultLineDelegate(String.Format("Writing I{0}.cs....\r\n", bo.ClassName));

						// The file name is the interface folder, the letter I, the class name and
						// .cs; for class Customer this gives ICustomer.cs inside interfaceFolder.
						string interfaceFileName = interfaceFolder + "I" + bo.ClassName + ".cs";

						// The using block closes the writer before the path is recorded. If the
						// interface writer throws, the writer is still disposed, the path is never
						// added and the exception leaves WriteBusinessObjects.
						using (StreamEscapedWriter catW = new StreamEscapedWriter(interfaceFileName, false))
						{
							WriteBusinessObjectInterface(iDataSource, bo, catW);
						}

						arrNewProjectIncludeCompileFiles.Add(interfaceFileName);
						objTot++;
					}
				}
			}

			// Shared interface-side files are written only if this pass produced at least one
			// interface, which also means wInterface and gInterfaces were both true. The criteria
			// and expression classes are written here only when implementations are in scope too,
			// and the implementation block later writes them only in the opposite case, so each
			// one is written at most once per run.
			if (objTot > 0)
			{
				reportResultLineDelegate(String.Format("Writing business base classes...\r\n"));
				// Reaching this branch already implies interface scope, so the interface folder
				// that this base interface is written into has been created above.
				WriteBaseBusinessClassInterface(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
				if (wImplementation == true) { WriteBaseCriteriaClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }
				if (wImplementation == true) { WriteBaseExpressionClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }
				if (wInterface == true) { WriteBaseBusinessQueryCollectionInterface(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }
				// The unit-of-work entity interface needs both interface scope and the
				// GenerateUnitOfWorkPattern setting. WriteBusinessObjectImplementation checks the
				// same setting before adding IUnitOfWorkEntity to a class header.
				if (wInterface == true && iDataSource.GeneralSettings.GenerateUnitOfWorkPattern == true) { WriteBaseBusinessUnitOfWorkEntityInterface(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }

			}

			#endregion

			#region Write implementation
			//cs
			if (wImplementation == true)
			{
				// Second pass: one {ClassName}.cs per qualifying object in implementationFolder,
				// using the same selection test as the interface pass. objTot keeps counting, so
				// two selected objects with both scopes and interfaces on leave it at 4 after this
				// loop.
				foreach (BusinessObject bo in iDataSource.BusinessObjectCollection)
				{
					if (bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					{
						reportResultLineDelegate(String.Format("Writing {0}.cs....\r\n", bo.ClassName));

						// The implementation file takes the class name without a prefix, for
						// example Customer.cs. It sits in implementationFolder, next to nothing
						// written by the interface pass unless the two folders are configured the
						// same.
						string implementationFileName = implementationFolder + bo.ClassName + ".cs";

						using (StreamEscapedWriter catW = new StreamEscapedWriter(implementationFileName, false))
						{
							WriteBusinessObjectImplementation(iDataSource, bo, catW);
						}

						arrNewProjectIncludeCompileFiles.Add(implementationFileName);
						objTot++;
					}
				}

				// The generated {DataSource}_BaseBusiness supplies RegisterDataObject and the
				// transaction helpers that every generated implementation calls. It is therefore
				// written whenever this run produced any business-object file.
				if (objTot > 0)
				{
					reportResultLineDelegate(String.Format("Writing connection_businessbase class...\r\n"));
					WriteBaseBusinessClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles);
					// With no interfaces written, the base classes above left out the criteria and expression classes.
					if (!wInterface || !gInterfaces) { WriteBaseCriteriaClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }
					if (!wInterface || !gInterfaces) { WriteBaseExpressionClass(iDataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles); }
				}

			}
			#endregion

			#region Write repo

			// When no business-object file was written, the method returns here. No repository
			// files are produced, no finish line is reported and no reminders are added. An empty
			// selection with forceWriteReferenceObjects false takes this path.
			if (objTot < 1) { return; }

			// IGenericRepository.cs and IRepositoryConnection.cs are written once per run,
			// independent of the object count. Every per-entity repository interface written below
			// inherits from both.
			if (wInterface == true)
			{
				reportResultLineDelegate(String.Format("Writing repository interfaces...\r\n"));
				////Write the generic repository
				reportResultLineDelegate(String.Format("Writing IGenericRepository.cs....\r\n"));

				string repoFile = repoInterfaceFolder + "IGenericRepository.cs";

				using (StreamEscapedWriter wRepo = new StreamEscapedWriter(repoFile, false))
				{
					WriteGenericRepositoryInterface(iDataSource, wRepo);
				}

				arrNewProjectIncludeCompileFiles.Add(repoFile);

				////Write the IRepositoryConnection
				reportResultLineDelegate(String.Format("Writing IRepositoryConnection.cs....\r\n"));
				{
					// The bare braces only scope this file name. IRepositoryConnection declares
					// the ConnectionProvider property that the generated base business class reads
					// when it registers data objects and when it opens, commits or rolls back
					// transactions.
					string repoConnectionFile = repoInterfaceFolder + "IRepositoryConnection.cs";

					using (StreamEscapedWriter wRepoConnection = new StreamEscapedWriter(repoConnectionFile, false))
					{
						WriteRepositoryConnectionInterface(iDataSource, wRepoConnection);
					}

					arrNewProjectIncludeCompileFiles.Add(repoConnectionFile);
				}
			}

			////Write the injection point attribute
			if (wInterface == true && iDataSource.GeneralSettings.GenerateInjectionAttributes == true)
			{
				// InjectionPointAttribute.cs is needed only when properties are tagged
				// [InjectionPoint], which _writeMemberProperties does under the same
				// GenerateInjectionAttributes setting. The attribute lands in the
				// repository-interfaces namespace, which every implementation file imports.
				reportResultLineDelegate(String.Format("Writing InjectionPointAttribute.cs....\r\n"));

				string ipaFile = repoInterfaceFolder + "InjectionPointAttribute.cs";

				using (StreamEscapedWriter wIpa = new StreamEscapedWriter(ipaFile, false))
				{
					WriteInjectionPointAttribute(iDataSource, wIpa);
				}

				arrNewProjectIncludeCompileFiles.Add(ipaFile);

			}

			////Write the interface
			if (wInterface == true)
			{
				// The per-entity repository interfaces take their name from
				// bo.DataObject.StrippedEntityName rather than bo.ClassName. These are the
				// I{Entity}Repository types used by the business-object fields, setters and
				// generated methods.
				foreach (BusinessObject bo in iDataSource.BusinessObjectCollection)
				{
					if (bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					{
						reportResultLineDelegate(String.Format("Writing I{0}Repository.cs....\r\n", bo.DataObject.StrippedEntityName));

						// For a data object whose stripped entity name is Customer, the path
						// becomes the repository interface folder plus ICustomerRepository.cs.
						string ifRepoFileName = repoInterfaceFolder + "I" + bo.DataObject.StrippedEntityName + "Repository.cs";

						using (StreamEscapedWriter wSingleDr = new StreamEscapedWriter(ifRepoFileName, false))
						{
							WriteDataRepositoryInterface(iDataSource, bo.DataObject, wSingleDr);
						}

						arrNewProjectIncludeCompileFiles.Add(ifRepoFileName);

					}
				}
			}

			////Write the repository
			reportResultLineDelegate(String.Format("Writing repositories...\r\n"));
			// Repository classes and the factory exist only in implementation scope. The progress
			// line just above is reported even when this block is skipped.
			if (wImplementation == true)
			{
				foreach (BusinessObject bo in iDataSource.BusinessObjectCollection)
				{
					if (bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
					{
						reportResultLineDelegate(String.Format("Writing {0}Repository.cs....\r\n", bo.DataObject.StrippedEntityName));

						// {Entity}Repository.cs goes to repoFolder. The class it contains
						// implements the I{Entity}Repository written to repoInterfaceFolder in the
						// block above.
						string fileName = repoFolder + bo.DataObject.StrippedEntityName + "Repository.cs";

						using (StreamEscapedWriter wSingleDr = new StreamEscapedWriter(fileName, false))
						{
							WriteDataRepository(iDataSource, bo.DataObject, wSingleDr);
						}

						arrNewProjectIncludeCompileFiles.Add(fileName);

					}
				}

				reportResultLineDelegate(String.Format("Writing repository factory...\r\n"));
				// The factory file is shared by all entities and is extended rather than replaced.
				// It is handled after the loop, and the same selection flag is passed on to decide
				// which entity properties to add.
				WriteRepoFactory(repoFolder + "RepositoryFactory.cs", iDataSource, forceWriteReferenceObjects, ref arrNewProjectIncludeCompileFiles);
			}

			#endregion

			reportResultLineDelegate("Finished business layer classes....\r\n");

			// Two reminders are added for each run that gets this far. The three booleans are
			// passed unchanged to ThingsToDoMessage, and both texts name the data source.
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, $"Refresh the '{iDataSource.DataSourceName}' business layer project file list and include the newly generated business layer files in the project"));
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, $"If the '{iDataSource.DataSourceName}' data layer classes are defined in a separate project from the '{iDataSource.DataSourceName}' business layer classes, add the output (assembly/dll) of the data layer project as a reference in the business layer project"));

		}

		/// <summary>
		/// Builds or extends RepositoryFactory.cs, whose content is one partial class RF spread
		/// over several partial declarations, one per entity property. It works in four steps:
		/// create the outline if the file is absent, strip the closing namespace brace, append a
		/// block for each qualifying entity not already present, then write the namespace brace
		/// back. Between the second and last steps the file's braces are unbalanced.
		/// </summary>
		protected void WriteRepoFactory(string repoFactoryFileName, IDataSource iDataSource, bool forceWriteReferenceObjects, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			////Write outline to new file
			if (File.Exists(repoFactoryFileName) == false)
			{
				// The outline is written only when the file does not exist yet. An existing
				// factory keeps all earlier content and only gains new blocks.
				using (StreamEscapedWriter wSingleRepoFactory = new StreamEscapedWriter(repoFactoryFileName, false))
				{
					WriteDataRepositoryFactoryOutline(iDataSource, wSingleRepoFactory);
				}

				// Only a newly created factory file is added to the compile list; an existing one
				// is extended in place and is not listed again.
				arrNewProjectIncludeCompileFiles.Add(repoFactoryFileName);
			}

			////append to existing file
			string fileData;

			// The text is read as UTF-8, then trimmed in two stages. A fresh outline ends with a
			// tab and }, a line break, then } and a line break. TrimEnd() removes the final line
			// break, and TrimEnd('}') then removes only the namespace brace, because the character
			// before it is a line feed. The class brace and its line break remain.
			using (StreamReader sr = new StreamReader(repoFactoryFileName, System.Text.Encoding.UTF8))
			{
				fileData = sr.ReadToEnd();
				// After earlier runs the file also ends with a lone } line, so the same two trims
				// remove exactly that brace each time.
				fileData = fileData.TrimEnd();
				fileData = fileData.TrimEnd(new char[1] { '}' });
			}

			// The trimmed text is written back before anything is appended. The blocks added below
			// therefore land inside the still-open namespace.
			using (StreamEscapedWriter swInit = new StreamEscapedWriter(repoFactoryFileName, false))
			{
				swInit.Write(fileData);
			}

			// The outer loop repeats the selection test used by WriteBusinessObjects, so the
			// factory gains properties for exactly the entities whose repositories were just
			// written.
			foreach (BusinessObject bo in iDataSource.BusinessObjectCollection)
			{
				if (bo.Selected || (forceWriteReferenceObjects && iDataSource.ReferencedBusinessObjectCollection.Contains(bo)))
				{
					////filter duplicate entries particularly when forced to dump referenced object
					////this is a poor method, but files can get quite large and IO intensive
					using (StreamReader sr = new StreamReader(repoFactoryFileName, System.Text.Encoding.UTF8))
					{ fileData = sr.ReadToEnd(); }

					// The file is reread for every entity so that blocks appended earlier in this
					// same loop also count. The probe is the exact text of the lookup line written
					// below, four leading tabs included. If either string changes alone, the check
					// stops matching and a second property with the same name gets appended.
					if (fileData.Contains($"\t\t\t\tI{bo.DataObject.StrippedEntityName}Repository repo = (I{bo.DataObject.StrippedEntityName}Repository)_repositories.SingleOrDefault") == true)
					{ continue; }

					// Each block declares its own partial class RF holding one read-only property.
					// C# merges all partial declarations of RF into one class, so blocks from
					// separate runs can simply be stacked.
					using (StreamEscapedWriter swAppendBoRepo = new StreamEscapedWriter(repoFactoryFileName, true))
					{
						swAppendBoRepo.WriteLine("");
						// The indentation here must keep the lookup line at four tabs, because the
						// duplicate probe above searches for that exact prefix.
						swAppendBoRepo.WriteLine($"\tpublic partial class RF");
						swAppendBoRepo.WriteLine($"\t{{");
						swAppendBoRepo.WriteLine($"\t\tpublic I{bo.DataObject.StrippedEntityName}Repository {bo.DataObject.StrippedEntityName}Repository");
						swAppendBoRepo.WriteLine($"\t\t{{");
						swAppendBoRepo.WriteLine($"\t\t\tget");
						swAppendBoRepo.WriteLine($"\t\t\t{{");
						// The generated getter looks up an existing repository by interface type
						// in _repositories. If none is found, it creates one, gives it the
						// factory's _connectionProvider and caches it. Only this getter adds to
						// the list, and only when the lookup returned null, so SingleOrDefault
						// never sees two matches for one type.
						swAppendBoRepo.WriteLine($"\t\t\t\tI{bo.DataObject.StrippedEntityName}Repository repo = (I{bo.DataObject.StrippedEntityName}Repository)_repositories.SingleOrDefault((x) => x is I{bo.DataObject.StrippedEntityName}Repository);");
						swAppendBoRepo.WriteLine($"\t\t\t\tif(repo == null)");
						swAppendBoRepo.WriteLine($"\t\t\t\t{{");
						swAppendBoRepo.WriteLine($"\t\t\t\t\trepo = new {bo.DataObject.StrippedEntityName}Repository();");
						// All repositories created by one RF instance share a single connection
						// provider. The transaction count that the base business class keeps on
						// that provider therefore spans every repository from the same factory.
						swAppendBoRepo.WriteLine($"\t\t\t\t\trepo.ConnectionProvider = _connectionProvider;");
						swAppendBoRepo.WriteLine($"\t\t\t\t\t_repositories.Add(repo);");
						swAppendBoRepo.WriteLine($"\t\t\t\t}}");
						swAppendBoRepo.WriteLine($"\t\t\t\treturn repo;");
						swAppendBoRepo.WriteLine($"\t\t\t}}");
						swAppendBoRepo.WriteLine($"\t\t}}");
						swAppendBoRepo.WriteLine($"\t}}");
						swAppendBoRepo.WriteLine($"\t\t");
					}

				}
			}

			////complete the file
			using (StreamEscapedWriter swInit = new StreamEscapedWriter(repoFactoryFileName, true))
			{
				// Restores the namespace brace removed at the start, so the file is balanced
				// again.
				swInit.WriteLine($"}}");
			}

		}

		/// <summary>
		/// Writes I{ClassName} into the business namespace plus .Interfaces. The file imports the
		/// repository-interfaces namespace because _writeMemberPropertyInterfaces adds
		/// I{Entity}Repository setters ahead of the inherited property declarations.
		/// </summary>
		protected override void WriteBusinessObjectInterface(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter icsStreamW)
		{
			CsWriterBase._writeCsCompanyComment(icsStreamW);
			icsStreamW.WriteLine("using System;");
			icsStreamW.WriteLine("using System.Collections.Generic;");
			icsStreamW.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			icsStreamW.WriteLine("using {0}.Repository.Interfaces;", iDataSource.BOPreferences.ClassNamespace);
			icsStreamW.WriteLine("");
			icsStreamW.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Interfaces");

			icsStreamW.WriteLine("{"); //start namespace

			CsWriterBusinessObjects._writeClassInterfaceComment(bo, icsStreamW);
			// The interface is partial, so hand-written members can be added in a separate
			// declaration without editing this generated one.
			icsStreamW.WriteLine("\tpublic partial interface I{0} ", bo.ClassName);
			icsStreamW.WriteLine("\t{");

			icsStreamW.WriteLine("\t\t#region class methods");
			icsStreamW.WriteLine("\t\t");
			_writeMethodInterfaces(iDataSource, bo, icsStreamW);
			icsStreamW.WriteLine("\t\t#endregion");
			icsStreamW.WriteLine("");

			icsStreamW.WriteLine("\t\t#region member properties");
			_writeMemberPropertyInterfaces(iDataSource, bo, icsStreamW);
			icsStreamW.WriteLine("\t\t");
			icsStreamW.WriteLine("\t\t#endregion");

			icsStreamW.WriteLine("\t}");

			icsStreamW.WriteLine("}"); //end namespace
		}

		/// <summary>
		/// Writes {ClassName}.cs. The class members follow the order of the calls below: fields
		/// (including the repository fields), initializers, the data-object constructor, methods,
		/// then properties. The Init and persistence methods emitted by the overrides in this class
		/// use the _i{Entity}Repository fields that are written first.
		/// </summary>
		protected override void WriteBusinessObjectImplementation(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			bool gInterfaces = iDataSource.GeneralSettings.GenerateInterfaceDefinitions;

			CsWriterBase._writeCsCompanyComment(csStreamW);
			csStreamW.WriteLine("using System;");
			csStreamW.WriteLine("using System.Collections.Generic;");

			// System.Xml.Serialization is imported under exactly the condition in which
			// _writeMemberProperties tags the repository setters with [XmlIgnore].
			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport || iDataSource.GeneralSettings.GenerateLoggingSupport)
			{ csStreamW.WriteLine("using System.Xml.Serialization;"); }

			csStreamW.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace);
			csStreamW.WriteLine("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace);

			// When the DAO and business namespaces are equal, the line just above has already
			// emitted this same using directive, so it is skipped here to avoid a duplicate.
			if (iDataSource.DAOPreferences.ClassNamespace != iDataSource.BOPreferences.ClassNamespace)
			{ csStreamW.WriteLine("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace); }

			// Repository.Interfaces provides I{Entity}Repository, IRepositoryConnection and, when
			// generated, InjectionPointAttribute.
			csStreamW.WriteLine("using {0}.Repository.Interfaces;"
				, iDataSource.BOPreferences.ClassNamespace);

			csStreamW.WriteLine("");

			csStreamW.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace);
			csStreamW.WriteLine("{"); //start namespace

			CsWriterBusinessObjects._writeClassComment(bo, csStreamW);
			// Class header: the base business class, then optionally I{ClassName}, then
			// IQueryableCollection, and IUnitOfWorkEntity only for entities with both key and
			// non-key fields while the unit-of-work setting is on. For class Customer in data
			// source Sales with every option true it reads: public partial class Customer :
			// Sales_BaseBusiness, ICustomer, IQueryableCollection, IUnitOfWorkEntity.
			csStreamW.WriteLine("\tpublic partial class {0} : {1}{2}{3}{4}"
				, bo.ClassName
				, iDataSource.TrimmedDataSourceName + "_BaseBusiness"
				, gInterfaces ? ", I" + bo.ClassName : ""
				, ", IQueryableCollection"
				, !CsWriterBusinessObjects.HasPrimaryKey(bo) || !CsWriterBusinessObjects.HasNonPrimaryKey(bo) || !iDataSource.GeneralSettings.GenerateUnitOfWorkPattern ? "" : ", IUnitOfWorkEntity"
				);

			csStreamW.WriteLine("\t{");

			csStreamW.WriteLine("\t\t#region member variables");
			_writeMemberVariables(iDataSource, bo, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");

			csStreamW.WriteLine("\t\t#region class methods");
			// The default and data-object constructors come from inherited static helpers. The two
			// Init writers called between them are overridden in this class so that they load
			// through the repository.
			CsWriterBusinessObjects._writeDefaultConstructor(bo, csStreamW);
			_writePrimaryConstructor(iDataSource, bo, csStreamW);
			_writeConstructorFromUniqueField(iDataSource, bo, csStreamW);
			CsWriterBusinessObjects._writeConstructorFromDataObject(iDataSource, bo, csStreamW);

			csStreamW.WriteLine("");
			// _writeMethods is inherited; the Update, SaveNew, Delete, collection and child-object
			// writers below are overrides this class provides for that step.
			_writeMethods(iDataSource, bo, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");

			csStreamW.WriteLine("\t\t#region member properties");
			_writeMemberProperties(iDataSource, bo, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");

			csStreamW.WriteLine("\t}");

			csStreamW.WriteLine("}"); //end namespace
		}

		/// <summary>
		/// Adds protected repository fields after the inherited member variables: one for the
		/// object's own entity and one for each selected child collection whose class differs. A
		/// self-referencing collection reuses the object's own field, because its name would be the
		/// same _i{Entity}Repository.
		/// </summary>
		protected override void _writeMemberVariables(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			base._writeMemberVariables(iDataSource, bo, csStreamW);

			csStreamW.WriteLine("\t\t/*repositories*********************************/");
			// Field names follow the pattern _i plus the stripped entity name plus Repository, for
			// example _iCustomerRepository. Every generated method and the property setters refer
			// to the fields by this exact name.
			csStreamW.WriteLine("\t\tprotected I{0}Repository _i{0}Repository;", bo.DataObject.StrippedEntityName);

			foreach (CollectionObject collObj in bo.EntityCollections)
			{
				// Only selected collections get a field, the same filter that
				// _writeMemberProperties and _writeMethods_Collections apply, so each generated
				// accessor finds the field it uses.
				if (collObj.Selected && collObj.BusinessObject.ClassName != bo.ClassName)
				{ csStreamW.WriteLine("\t\tprotected I{0}Repository _i{0}Repository;", collObj.BusinessObject.DataObject.StrippedEntityName); }
			}

			csStreamW.WriteLine("\t\t/*********************************************/");
		}

		/// <summary>
		/// Emits Init(...) taking every primary-key field as a parameter. Two strings are built in
		/// field order: typed parameters for the signature and bare names for the SelectOne call.
		/// The comma separator is added only once a string is non-empty, so two key fields give two
		/// comma-separated entries in each string and one key field gives none.
		/// </summary>
		protected override void _writePrimaryConstructor(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			string boPkFields = "";
			string daoPkFields = "";

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.IsPrimaryKey == false) { continue; }
				boPkFields += (boPkFields == "" ? "" : ", ");
				boPkFields += field.CsVariableDataType + " " + CsWriterBase.CsParameterName(field.FieldName);
				daoPkFields += (daoPkFields == "" ? "" : ", ");
				daoPkFields += CsWriterBase.CsParameterName(field.FieldName);
			}

			if (boPkFields == "") { return; } ////can't write this constructor if there are no primary key fields

			// The doc comment lists the same typed parameter string that the signature uses.
			CsWriterBusinessObjects._writeMethodComment(csStreamW, "Initializer", "Initializer using primary key(s)", "void", boPkFields);
			csStreamW.WriteLine("\t\tpublic void Init({0})", boPkFields);

			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The generated body loads the data object by key through the object's own repository
			// field, then copies every field of it, not only the keys, into the member variables.
			csStreamW.WriteLine("\t\t\t\tI{0} {1} = _i{3}Repository.SelectOne({2});"
				, bo.DataObject.ClassName
				, bo.DataObject.ParameterName
				, daoPkFields
				, bo.DataObject.StrippedEntityName);

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(field.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(field.FieldName)); }

			// The concurrency field, built from GeneralSettings.ConcurrencyField, is copied
			// separately. The test requires concurrency management on, an entity type other than
			// VIEW, and both key and non-key fields present, the same test the Update and SaveNew
			// writers use.
			if (iDataSource.GeneralSettings.GenerateConcurrencyManagement == true
				&& bo.DataObject.Entity.EntityType != "VIEW"
				&& CsWriterBusinessObjects.HasPrimaryKey(bo) == true
				&& CsWriterBusinessObjects.HasNonPrimaryKey(bo) == true)
			{
				IEntityField cField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
				csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(cField.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(cField.FieldName));
			}

			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t\tcatch");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");

			csStreamW.WriteLine("");
		}

		/// <summary>
		/// Emits a second Init overload keyed on the fields with a unique constraint. All such
		/// fields become parameters. The repository call is SelectOneBy{Property} when there is
		/// exactly one unique field and SelectOneByUniqueFields when there are several.
		/// </summary>
		protected override void _writeConstructorFromUniqueField(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			int uniqueFields = 0;
			string boPkFields = "";
			string daoPkFields = "";
			string daoUniqueFieldsType = "";

			IEntityField daoUniqueField = null;
			string daoEntityPkType = "";

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.HasUniqueConstraint == true)
				{
					boPkFields += (boPkFields == "" ? "" : ", ");
					boPkFields += field.CsVariableDataType + " " + CsWriterBase.CsParameterName(field.FieldName);
					daoPkFields += (daoPkFields == "" ? "" : ", ");
					daoPkFields += CsWriterBase.CsParameterName(field.FieldName);
					// The unique-field types are concatenated without a separator, so string
					// followed by int gives stringint. The string is used only for the signature
					// comparison below.
					daoUniqueFieldsType += field.CsVariableDataType;
					daoUniqueField = field;
					uniqueFields++;
				}

				// Each primary-key field overwrites this value, so it ends up holding the type of
				// the last key field in field order.
				if (field.IsPrimaryKey == true) { daoEntityPkType = field.CsVariableDataType; }
			}

			if (daoUniqueField == null) { return; } ////can't write this constructor if there are no unique constraint fields

			////don't need to write another constructor using unique fields if this constructor uses the
			////same variable type as the primary key, otherwise this is an ambiguous call between 2 constructors
			if (daoEntityPkType == daoUniqueFieldsType) { return; }

			// Example: an int key and one unique string field compare int with string, so this
			// Init(string) is written. A single unique int field would compare int with int, and
			// the method is skipped. The doc comment names only the last unique field found.
			CsWriterBusinessObjects._writeMethodComment(csStreamW, "Initializer", "Initializer using unique field(s)", "void", daoUniqueField.FieldName);
			csStreamW.WriteLine("\t\tpublic void Init({0})", boPkFields);

			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The call passes the unique-field values in field order, the same order used to build
			// the signature.
			csStreamW.WriteLine("\t\t\t\tI{0} {1} = _i{4}Repository.SelectOneBy{2}({3});"
				, bo.DataObject.ClassName
				, bo.DataObject.ParameterName
				, (uniqueFields > 1 ? "UniqueFields" : CsWriterBase.CsPropertyName(daoUniqueField.FieldName))
				, daoPkFields
				, bo.DataObject.StrippedEntityName);

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(field.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(field.FieldName)); }

			if (iDataSource.GeneralSettings.GenerateConcurrencyManagement == true
				&& bo.DataObject.Entity.EntityType != "VIEW"
				&& CsWriterBusinessObjects.HasPrimaryKey(bo) == true
				&& CsWriterBusinessObjects.HasNonPrimaryKey(bo) == true)
			{
				IEntityField cField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);
				csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(cField.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(cField.FieldName));
			}

			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t\tcatch");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tthrow;");
			csStreamW.WriteLine("\t\t\t}");
			csStreamW.WriteLine("\t\t}");

			csStreamW.WriteLine("");
		}

		/// <summary>
		/// Emits Update(), but only for entities with at least one key field and at least one
		/// non-key field, as established by the loop below. The generated method builds a fresh
		/// data object, links it to the repository's connection, opens a counted transaction,
		/// copies state across, updates and commits. It then reloads the object's fields from the
		/// data object and clears _isDirty.
		/// </summary>
		protected override void _writeMethods_Update(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			// The transaction label starts as update plus the class name and is then passed
			// through the inherited GetTransactionName.
			string transactionName = string.Format("update{0}", bo.ClassName);
			transactionName = GetTransactionName(transactionName);

			// The concurrency field is created up front, but it is written out only where the
			// concurrency conditions below hold.
			IEntityField cField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);

			bool hasPrimaryKey = false;
			bool hasNonPrimaryKey = false;

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.IsPrimaryKey == true) { hasPrimaryKey = true; }
				else { hasNonPrimaryKey = true; }
			}

			if (hasPrimaryKey == false) { return; } ////can't write this method if there are no primary key fields
			if (hasNonPrimaryKey == false) { return; } ////can't write this method if there are no non-primary key fields

			CsWriterBusinessObjects._writeMethodComment(csStreamW, "Update", string.Format("This method updates one {0} record in the store", bo.DataObject.StrippedEntityName), "void", bo.ClassName);
			csStreamW.WriteLine("\t\tpublic virtual void Update()");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\tI{0} {1} = _i{2}Repository.New();"
				, bo.DataObject.ClassName
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);

			// RegisterDataObject gives the new data object the repository's ConnectionProvider.
			// The Update therefore runs on the same provider that the next line's BeginTransaction
			// opens or joins.
			csStreamW.WriteLine("\t\t\tRegisterDataObject(_i{1}Repository, _i{1}Repository.BaseData({0}));"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName
				);

			// Both setup calls are emitted before the try. An exception thrown by them does not
			// reach the generated catch, so no rollback is attempted for it.
			csStreamW.WriteLine("\t\t\tBeginTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, bo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");

			// Computed fields are not copied, because the store produces them; their values are
			// read back after the commit together with the other fields.
			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.IsComputed == true) { continue; }
				csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo, field, "\t\t\t\t"));
			}

			if (iDataSource.GeneralSettings.GenerateConcurrencyManagement == true
				&& bo.DataObject.Entity.EntityType != "VIEW"
				&& CsWriterBusinessObjects.HasPrimaryKey(bo) == true
				&& CsWriterBusinessObjects.HasNonPrimaryKey(bo) == true)
			{ csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo, cField, "\t\t\t\t")); }

			csStreamW.WriteLine("\t\t\t\t_i{1}Repository.Update({0});"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);
			// Commit comes before the field reload, so the reload reads whatever the data object
			// holds after the update.
			csStreamW.WriteLine("\t\t\t\tCommitTransaction(_i{0}Repository);", bo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			csStreamW.WriteLine("\t\t\t\t");
			// After the commit every field, computed ones included, is copied from the data object
			// back into the member variables.
			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(field.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(field.FieldName)); }

			if (iDataSource.GeneralSettings.GenerateConcurrencyManagement == true
				&& bo.DataObject.Entity.EntityType != "VIEW"
				&& CsWriterBusinessObjects.HasPrimaryKey(bo) == true
				&& CsWriterBusinessObjects.HasNonPrimaryKey(bo) == true)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(cField.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(cField.FieldName)); }

			// The object is marked clean only on the success path; a failure leaves _isDirty as it
			// was.
			csStreamW.WriteLine("\t\t\t\t_isDirty = false;");

			csStreamW.WriteLine("\t\t\t}");
			// With logging or exception handling on, the generated catch binds ex because Failed
			// and Handle take it. Otherwise a bare catch avoids declaring an unused variable.
			// Every generated catch in this class uses the same switch.
			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			// The rollback is emitted after Failed and before Handle or throw, so the transaction
			// count is decremented before the exception is handed on.
			csStreamW.WriteLine("\t\t\t\tRollbackTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, bo.DataObject.StrippedEntityName);

			// Handle takes the place of the rethrow. With exception handling on, the exception
			// goes only to HandleException, and the generated method returns normally unless that
			// method throws.
			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport) { csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else { csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
		}

		/// <summary>
		/// Emits SaveNew(), which, unlike Update, has no key precondition. Computed, identity and
		/// concurrency fields are not copied into the data object because the insert produces them.
		/// After the commit all fields are read back, which is how a store-assigned identity key
		/// reaches the business object.
		/// </summary>
		protected override void _writeMethods_SaveNew(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			string transactionName = string.Format("savenew{0}", bo.ClassName);
			transactionName = GetTransactionName(transactionName);

			IEntityField cField = iDataSource.FieldTypeConverter.CreateConcurrencyField(iDataSource.GeneralSettings.ConcurrencyField);

			CsWriterBusinessObjects._writeMethodComment(csStreamW, "SaveNew", string.Format("This method persists a new {0} record to the store", bo.DataObject.StrippedEntityName), "void", "");
			csStreamW.WriteLine("\t\tpublic virtual void SaveNew()");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\tI{0} {1} = _i{2}Repository.New();"
				, bo.DataObject.ClassName
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);

			csStreamW.WriteLine("\t\t\tRegisterDataObject( _i{1}Repository, _i{1}Repository.BaseData({0}));"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\tBeginTransaction( _i{1}Repository, \"{0}\");"
				, transactionName
				, bo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				// The three skipped field kinds are the values the insert is expected to generate;
				// copying them would send the object's unset values to the store.
				if (field.IsComputed == true || field.IsIdentity == true || field.IsConcurrency == true) { continue; }
				csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo, field, "\t\t\t\t"));
			}

			csStreamW.WriteLine("\t\t\t\t_i{1}Repository.Insert({0});"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t\t\tCommitTransaction( _i{0}Repository);", bo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			csStreamW.WriteLine("\t\t\t\t");
			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(field.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(field.FieldName)); }

			if (iDataSource.GeneralSettings.GenerateConcurrencyManagement == true
				&& bo.DataObject.Entity.EntityType != "VIEW"
				&& CsWriterBusinessObjects.HasPrimaryKey(bo) == true
				&& CsWriterBusinessObjects.HasNonPrimaryKey(bo) == true)
			{ csStreamW.WriteLine("\t\t\t\t{0} = {1}.{2};", CsWriterBase.CsVariableName(cField.FieldName, true), bo.DataObject.ParameterName, CsWriterBase.CsPropertyName(cField.FieldName)); }

			csStreamW.WriteLine("\t\t\t\t_isDirty = false;");

			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			csStreamW.WriteLine("\t\t\t\tRollbackTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, bo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport) { csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else { csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
		}

		/// <summary>
		/// Emits Delete(), only for entities with a key. Only the key fields are copied into the
		/// data object. Nothing is read back afterwards, and _isDirty is left unchanged.
		/// </summary>
		protected override void _writeMethods_Delete(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			string transactionName = string.Format("delete{0}", bo.ClassName);
			transactionName = GetTransactionName(transactionName);

			bool hasPrimaryKey = false;
			// The loop stops at the first key field found, because only the existence of a key
			// matters here.
			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.IsPrimaryKey == true) { hasPrimaryKey = true; break; }
			}

			if (hasPrimaryKey == false) { return; } ////can't write this method if there are no primary key fields

			CsWriterBusinessObjects._writeMethodComment(csStreamW, "Delete", string.Format("This method deletes one {0} record from the store", bo.DataObject.StrippedEntityName), "void", "");
			csStreamW.WriteLine("\t\tpublic virtual void Delete()");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\tI{0} {1} = _i{2}Repository.New();"
				, bo.DataObject.ClassName
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);

			csStreamW.WriteLine("\t\t\tRegisterDataObject(_i{1}Repository, _i{1}Repository.BaseData({0}));"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\tBeginTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, bo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");

			foreach (IEntityField field in bo.DataObject.Entity.Fields)
			{
				if (field.IsPrimaryKey == false) { continue; }
				csStreamW.WriteLine(_writeLineHelperBoValueToDao(bo, field, "\t\t\t\t"));
			}

			csStreamW.WriteLine("\t\t\t\t_i{1}Repository.Delete({0});"
				, bo.DataObject.ParameterName
				, bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t\t\tCommitTransaction(_i{0}Repository);", bo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			csStreamW.WriteLine("\t\t\t}");
			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			csStreamW.WriteLine("\t\t\t\tRollbackTransaction(_i{1}Repository, \"{0}\");", transactionName, bo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport) { csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else { csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
		}

		/// <summary>
		/// Emits the query members of the implementation class: static {Entity}Collection and
		/// {Entity}CollectionCount, optional search-field variants, the criteria-based Projections,
		/// Collection&lt;T&gt; and CollectionCount, and one accessor per selected child collection.
		/// When exception handling is generated, each catch writes a return of null for lists or -1
		/// for counts after Handle, because Handle does not rethrow.
		/// </summary>
		protected override void _writeMethods_Collections(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{

			////
			//// collection
			////
			csStreamW.WriteLine("\t\t");

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("{0}Collection", bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection of {0} objects", bo.ClassName),
				string.Format("IList[{0}]", iDataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" + bo.ClassName : bo.ClassName),
				"");

			string interfaceMemberVariableStr = (iDataSource.GeneralSettings.GenerateInterfaceDefinitions == true ? "I" : "");
			// These methods are static and cannot reach the instance repository fields, so the
			// repository is a parameter, and the logging calls pass null instead of this.
			csStreamW.WriteLine("\t\tpublic static IList<" + interfaceMemberVariableStr + bo.ClassName + "> " + bo.DataObject.StrippedEntityName + "Collection(I" + bo.DataObject.StrippedEntityName + "Repository i" + bo.DataObject.StrippedEntityName + "Repository)");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(null);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tIList<" + interfaceMemberVariableStr + bo.ClassName + "> " + bo.ParameterName + "Collection = new List<" + interfaceMemberVariableStr + bo.ClassName + ">();");
			csStreamW.WriteLine("\t\t\t\tIList<" + interfaceMemberVariableStr + bo.DataObject.ClassName + "> " + bo.DataObject.ParameterName + "Collection = i" + bo.DataObject.StrippedEntityName + "Repository.SelectAll();");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(null);"); }

			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\tforeach(" + interfaceMemberVariableStr + bo.DataObject.ClassName + " " + bo.DataObject.ParameterName + " in " + bo.DataObject.ParameterName + "Collection)");
			// Each row is wrapped by the business-class constructor that takes a data object,
			// giving one business object per row returned by SelectAll.
			csStreamW.WriteLine("\t\t\t\t\t" + bo.ParameterName + "Collection.Add(new " + bo.ClassName + "(" + bo.DataObject.ParameterName + "));");
			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\treturn " + bo.ParameterName + "Collection;");
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(null, ex);"); }

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			////
			//// collection count
			////
			csStreamW.WriteLine("\t\t");

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("{0}CollectionCount", bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection count of {0} objects", bo.ClassName),
				string.Format("Int32", new object[0]), "");

			csStreamW.WriteLine("\t\tpublic static Int32 " + bo.DataObject.StrippedEntityName + "CollectionCount(I" + bo.DataObject.StrippedEntityName + "Repository i" + bo.DataObject.StrippedEntityName + "Repository)");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(null);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tInt32 objCount = i" + bo.DataObject.StrippedEntityName + "Repository.SelectAllCount();");
			csStreamW.WriteLine("\t\t\t\treturn objCount;");
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(null, ex);"); }

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
				csStreamW.WriteLine("\t\t\t\treturn -1;");
			}
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			////
			//// wcf collection
			////
			if (iDataSource.GeneralSettings.GenerateLinkedProject(ValtaTo.Interfaces.LinkedProjectType.Wcf) == true)
			{
				// The search-field variants take a business object as a template: its field values
				// are copied into a fresh data object and passed to SelectAllBySearchFields. They
				// exist only when the Wcf linked project is generated, the same test
				// WriteDataRepository and WriteGenericRepositoryInterface use for the matching
				// repository members.
				csStreamW.WriteLine("\t\t");

				csStreamW.WriteLine("\t\tpublic static IList<" + interfaceMemberVariableStr + bo.ClassName + "> " + bo.DataObject.StrippedEntityName + "CollectionFromSearchFields(I" + bo.DataObject.StrippedEntityName + "Repository i" + bo.DataObject.StrippedEntityName + "Repository, " + interfaceMemberVariableStr + bo.ClassName + " " + bo.ParameterName + ")");
				csStreamW.WriteLine("\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing({0});", bo.ParameterName); }

				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");
				csStreamW.WriteLine("\t\t\t\tIList<" + interfaceMemberVariableStr + bo.ClassName + "> " + bo.ParameterName + "Collection = new List<" + interfaceMemberVariableStr + bo.ClassName + ">();");

				csStreamW.WriteLine($"\t\t\t\tI{bo.DataObject.ClassName} {bo.DataObject.ParameterName} = i{bo.DataObject.StrippedEntityName}Repository.New();");

				// Every field is copied here, without the computed, identity or key exclusions
				// used by the save methods.
				foreach (IEntityField field in bo.DataObject.Entity.Fields)
				{ csStreamW.WriteLine(_writeLineHelperStaticBoValueToDao(bo, field, "\t\t\t\t")); }

				csStreamW.WriteLine("\t\t\t\tIList<" + interfaceMemberVariableStr + bo.DataObject.ClassName + "> " + bo.DataObject.ParameterName + "Collection = i" + bo.DataObject.StrippedEntityName + "Repository.SelectAllBySearchFields(" + bo.DataObject.ParameterName + ");");
				csStreamW.WriteLine("\t\t\t\t");
				csStreamW.WriteLine("\t\t\t\tforeach(" + interfaceMemberVariableStr + bo.DataObject.ClassName + " res" + bo.DataObject.ParameterName + " in " + bo.DataObject.ParameterName + "Collection)");
				csStreamW.WriteLine($"\t\t\t\t\t{bo.ParameterName}Collection.Add(new {bo.ClassName}(res{bo.DataObject.ParameterName}));");
				csStreamW.WriteLine("\t\t\t\t");
				csStreamW.WriteLine("\t\t\t\treturn " + bo.ParameterName + "Collection;");
				csStreamW.WriteLine("\t\t\t}");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
					&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
				{ csStreamW.WriteLine("\t\t\tcatch"); }
				else
				{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
				csStreamW.WriteLine("\t\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(null, ex);"); }

				if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
					csStreamW.WriteLine("\t\t\t\treturn null;");
				}
				else
				{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

				csStreamW.WriteLine("\t\t\t}");

				csStreamW.WriteLine("\t\t}");
				csStreamW.WriteLine("\t\t");

				////
				//// wcf collection count
				////
				csStreamW.WriteLine("\t\t");
				// The count variant builds the same template data object but returns only
				// SelectAllBySearchFieldsCount, or -1 after Handle when exception handling is on.
				csStreamW.WriteLine("\t\tpublic static Int32 " + bo.DataObject.StrippedEntityName + "CollectionFromSearchFieldsCount(I" + bo.DataObject.StrippedEntityName + "Repository i" + bo.DataObject.StrippedEntityName + "Repository, " + interfaceMemberVariableStr + bo.ClassName + " " + bo.ParameterName + ")");
				csStreamW.WriteLine("\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing({0});", bo.ParameterName); }

				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");

				csStreamW.WriteLine($"\t\t\t\tI{bo.DataObject.ClassName} {bo.DataObject.ParameterName} = i{bo.DataObject.StrippedEntityName}Repository.New();");

				foreach (IEntityField field in bo.DataObject.Entity.Fields)
				{ csStreamW.WriteLine(_writeLineHelperStaticBoValueToDao(bo, field, "\t\t\t\t")); }

				csStreamW.WriteLine("\t\t\t\tInt32 objCount = i" + bo.DataObject.StrippedEntityName + "Repository.SelectAllBySearchFieldsCount(" + bo.DataObject.ParameterName + ");");
				csStreamW.WriteLine("\t\t\t\t");
				csStreamW.WriteLine("\t\t\t\treturn objCount;");
				csStreamW.WriteLine("\t\t\t}");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
					&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
				{ csStreamW.WriteLine("\t\t\tcatch"); }
				else
				{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
				csStreamW.WriteLine("\t\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(null, ex);"); }

				if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					csStreamW.WriteLine("\t\t\t\tHandle(null, ex);");
					csStreamW.WriteLine("\t\t\t\treturn -1;");
				}
				else
				{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

				csStreamW.WriteLine("\t\t\t}");

				csStreamW.WriteLine("\t\t}");
				csStreamW.WriteLine("\t\t");

			}

			////
			//// collection with criteria
			////
			csStreamW.WriteLine("\t\t");

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("{0}CollectionFromCriteria", bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection of projections, ordered and filtered by optional criteria", bo.ClassName),
				string.Format("IList<{0}{1}>", iDataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "", bo.ClassName),
				"ICriteria icriteria");

			// Projections(object o) takes the projection, filter, order, skip and take parts from
			// the criteria and returns the repository's dictionary. A null o sends five null
			// arguments. An o of any other type fails the ICriteria cast, and the generated catch
			// handles the exception.
			csStreamW.WriteLine("\t\tpublic virtual IDictionary<string, IList<object>> Projections(object o)", bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			csStreamW.WriteLine("\t\t\t\tIList<IDataProjection> lstDataProjection = (icriteria == null) ? null : icriteria.ListDataProjection();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataOrderBy> lstDataOrder = (icriteria == null) ? null : icriteria.ListDataOrder();");
			csStreamW.WriteLine("\t\t\t\tIDataSkip dataSkip = (icriteria == null) ? null : icriteria.DataSkip();");
			csStreamW.WriteLine("\t\t\t\tIDataTake dataTake = (icriteria == null) ? null : icriteria.DataTake();");
			csStreamW.WriteLine("\t\t\t\treturn _i{0}Repository.SelectAllByCriteriaProjection(lstDataProjection, lstDataCriteria, lstDataOrder, dataSkip, dataTake);", bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");

			////
			//// collection with criteria
			////
			csStreamW.WriteLine("\t\t");

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("Collection<T>"),
				string.Format("This method returns the collection of T objects, ordered and filtered by optional criteria"),
				string.Format("IList<T>"),
				"object o (ICriteria)");

			// Collection<T> wraps each row in the business class and converts it to T through
			// object, because C# does not allow a direct cast from a class to an unconstrained
			// type parameter. T must be the business class or a type it implements; otherwise the
			// cast throws InvalidCastException at run time.
			csStreamW.WriteLine("\t\tpublic virtual IList<T> Collection<T>(object o)");
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			csStreamW.WriteLine($"\t\t\t\tIList<T> {bo.ParameterName}Collection = new List<T>();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataOrderBy> lstDataOrder = (icriteria == null) ? null : icriteria.ListDataOrder();");
			csStreamW.WriteLine("\t\t\t\tIDataSkip dataSkip = (icriteria == null) ? null : icriteria.DataSkip();");
			csStreamW.WriteLine("\t\t\t\tIDataTake dataTake = (icriteria == null) ? null : icriteria.DataTake();");
			// Unlike Projections, this call passes no projection list, so the repository returns
			// whole data objects.
			csStreamW.WriteLine("\t\t\t\tIList<" + interfaceMemberVariableStr + bo.DataObject.ClassName + "> " + bo.DataObject.ParameterName + "Collection = _i" + bo.DataObject.StrippedEntityName + "Repository.SelectAllByCriteria(lstDataCriteria, lstDataOrder, dataSkip, dataTake);");
			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\tforeach(" + interfaceMemberVariableStr + bo.DataObject.ClassName + " res" + bo.DataObject.ParameterName + " in " + bo.DataObject.ParameterName + "Collection)");
			csStreamW.WriteLine($"\t\t\t\t\t{bo.ParameterName}Collection.Add((T)(object)new {bo.ClassName}(res{bo.DataObject.ParameterName}));");
			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\treturn " + bo.ParameterName + "Collection;");
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn null;");
			}
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			////
			//// collection count with criteria
			////
			csStreamW.WriteLine("\t\t");

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("CollectionCount", bo.DataObject.StrippedEntityName),
				string.Format("This method returns the collection count of {0} objects, filtered by optional criteria", bo.ClassName),
				string.Format("Int32", new object[0]), "ICriteria icriteria");

			// CollectionCount passes only the filter criteria, so any ordering or paging in the
			// criteria has no effect on the count.
			csStreamW.WriteLine("\t\tpublic virtual Int32 CollectionCount(object o)", bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\tICriteria icriteria = (ICriteria)o;");
			csStreamW.WriteLine("\t\t\t\tList<" + interfaceMemberVariableStr + bo.ClassName + "> " + bo.ParameterName + "Collection = new List<" + interfaceMemberVariableStr + bo.ClassName + ">();");
			csStreamW.WriteLine("\t\t\t\tIList<IDataCriterion> lstDataCriteria = (icriteria == null) ? null : icriteria.ListDataCriteria();");
			csStreamW.WriteLine("\t\t\t\tInt32 objCount = _i" + bo.DataObject.StrippedEntityName + "Repository.SelectAllByCriteriaCount(lstDataCriteria);");
			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\treturn objCount;");
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
				csStreamW.WriteLine("\t\t\t\treturn -1;");
			}
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");

			////
			//// related collections
			////
			foreach (CollectionObject collectionObject in bo.EntityCollections)
			{
				// Unselected child collections get no accessor, matching _writeMemberVariables and
				// the property writers, which skip them too.
				if (collectionObject.Selected == false) { continue; }

				IBusinessObject collBo = collectionObject.BusinessObject;

				// Child naming: when the child class equals this class (a self-reference), the
				// foreign-key property name is put in front, so two self-references through
				// different keys get distinct names; otherwise the stripped entity name is used.
				// The member variable follows the same split, with an underscore and the
				// lower-cased class prefix. This pair is recomputed in the Load, Add and DeleteAll
				// writers and must stay identical there so the generated names match.
				string cchild = (collBo.ClassName == bo.ClassName)
								 ? CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
								 : collBo.DataObject.StrippedEntityName;

				string cchildMemberVariable = (collBo.ClassName == bo.ClassName)
								  ? "_" + iDataSource.BOPreferences.ClassPrefix.ToLower() + CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
								  : collBo.MemberVariableName;

				CsWriterBusinessObjects._writeMethodComment(csStreamW,
					string.Format("{0}Collection", cchild),
					string.Format("This method returns its collection of {0} objects", collBo.ClassName),
					string.Format("IList[{0}]", (iDataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "") + collBo.ClassName),
					bo.ClassName);

				csStreamW.WriteLine(string.Format("\t\tpublic virtual IList<{0}> {1}Collection()",
					(iDataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "") + collBo.ClassName, cchild));

				csStreamW.WriteLine("\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

				csStreamW.WriteLine("\t\t\ttry");
				csStreamW.WriteLine("\t\t\t{");
				// The generated accessor loads lazily: the first call runs Load{child}Collection,
				// and later calls reuse the cached list until DeleteAll{child} sets it back to
				// null.
				csStreamW.WriteLine("\t\t\t\tif({0}Collection == null)", cchildMemberVariable);
				csStreamW.WriteLine("\t\t\t\t\tLoad{0}Collection();", cchild);
				// AsReadOnly, a List<T> method, returns a wrapper, so callers cannot add to or
				// remove from the cached list through it.
				csStreamW.WriteLine("\t\t\t\treturn {0}Collection.AsReadOnly();", cchildMemberVariable);
				csStreamW.WriteLine("\t\t\t}");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
					&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
				{ csStreamW.WriteLine("\t\t\tcatch"); }
				else
				{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
				csStreamW.WriteLine("\t\t\t{");

				if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

				if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					csStreamW.WriteLine("\t\t\t\tHandle(this, ex);");
					csStreamW.WriteLine("\t\t\t\treturn null;");
				}
				else
				{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

				csStreamW.WriteLine("\t\t\t}");

				csStreamW.WriteLine("\t\t}");
				csStreamW.WriteLine("\t\t");
			}
		}

		/// <summary>
		/// Emits Load{child}Collection(). It replaces the cached child list with a new list,
		/// queries the child repository's SelectAllBy{ForeignKey} with this object's key value, and
		/// wraps each row. For a self-reference the child repository is the object's own, which is
		/// why no second field is declared for it.
		/// </summary>
		protected override void _writeLoadChildCollection(IDataSource iDataSource, BusinessObject bo, CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			IBusinessObject collBo = collectionObject.BusinessObject;

			string cchild = (collBo.ClassName == bo.ClassName)
							 ? CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							 : collBo.DataObject.StrippedEntityName;

			string cchildMemberVariable = (collBo.ClassName == bo.ClassName)
							  ? "_" + iDataSource.BOPreferences.ClassPrefix.ToLower() + CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							  : collBo.MemberVariableName;

			////
			//// method to load collection from db
			////
			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("Load{0}Collection", cchild),
				string.Format("This method loads the internal collection of {0} objects from storage. \r\n\t\t///Call this if you need to ensure the collection is up-to-date (concurrency)", collBo.ClassName),
				"void",
				"");

			csStreamW.WriteLine(string.Format("\t\tpublic virtual void Load{0}Collection()", cchild));
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");
			// The cache is replaced before the query runs, so if the query throws, the field holds
			// an empty list rather than its previous contents.
			csStreamW.WriteLine(string.Format("\t\t\t\t{0}Collection = new List<I{1}>();", cchildMemberVariable, collBo.ClassName));
			// The argument is this object's primary-key member variable, as rendered by
			// CsVariableNameNullableBOType. It is matched against the child's foreign-key field.
			csStreamW.WriteLine("\t\t\t\tIList<I{0}> {1}Collection = _i{2}Repository.SelectAllBy{3}({4});", collectionObject.BusinessObject.DataObject.ClassName, collectionObject.BusinessObject.DataObject.ParameterName, collectionObject.BusinessObject.DataObject.StrippedEntityName, CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName), CsVariableNameNullableBOType(collectionObject.PrimaryKeyField, true));

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\tforeach(I{0} {1} in {2}Collection)", collectionObject.BusinessObject.DataObject.ClassName, collectionObject.BusinessObject.DataObject.ParameterName, collectionObject.BusinessObject.DataObject.ParameterName);
			csStreamW.WriteLine("\t\t\t\t\t{0}Collection.Add(new {1}({2}));", cchildMemberVariable, collBo.ClassName, collectionObject.BusinessObject.DataObject.ParameterName);
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			// Load returns void, so with exception handling on there is no return statement to
			// write after Handle.
			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{ csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else
			{ csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		/// <summary>
		/// Emits Add{child}(I{ChildClass}). It inserts the given child through the child repository
		/// inside a counted transaction, with the child's foreign key set to this object's key. The
		/// parameter is then rebuilt from the saved data object and added to the cache only if the
		/// cache is already loaded; an unloaded cache picks up the new row on its next load.
		/// </summary>
		protected override void _writeAddChildObject(IDataSource iDataSource, BusinessObject bo, CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			string transactionName = "";

			IBusinessObject collBo = collectionObject.BusinessObject;

			string cchild = (collBo.ClassName == bo.ClassName)
							 ? CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							 : collBo.DataObject.StrippedEntityName;

			string cchildMemberVariable = (collBo.ClassName == bo.ClassName)
							  ? "_" + iDataSource.BOPreferences.ClassPrefix.ToLower() + CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							  : collBo.MemberVariableName;

			////
			//// method to insert new child object into collection
			////
			transactionName = string.Format("add{0}", cchild);
			transactionName = GetTransactionName(transactionName);

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("Add{0}", cchild),
				string.Format("This method persists a {0} object to the database collection", collBo.ClassName),
				"void",
				collBo.ClassName);

			csStreamW.WriteLine("\t\tpublic virtual void Add{0}(I{1} {2})", cchild, collBo.ClassName, collBo.ParameterName);
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			csStreamW.WriteLine("\t\t\tI{0} {1} = _i{2}Repository.New();"
				, collBo.DataObject.ClassName
				, collBo.DataObject.ParameterName
				, collBo.DataObject.StrippedEntityName);

			csStreamW.WriteLine("\t\t\tRegisterDataObject(_i{1}Repository, _i{1}Repository.BaseData({0}));"
				, collBo.DataObject.ParameterName
				, collBo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\tBeginTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, collBo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");

			foreach (IEntityField field in collBo.DataObject.Entity.Fields)
			{
				// The foreign key is skipped in the copy and assigned from this object's key just
				// below; computed fields are skipped as in Update.
				if (field.FieldName == collectionObject.ForeignKeyField.FieldName) { continue; }
				if (field.IsComputed == true) { continue; }
				csStreamW.WriteLine(_writeLineHelperStaticCollectionBoValueToDao(collBo, field, "\t\t\t\t"));
			}

			csStreamW.WriteLine("\t\t\t\t{0}.{1} = {2};",
				  collBo.DataObject.ParameterName,
				  CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName),
				  CsVariableNameNullableBOType(collectionObject.PrimaryKeyField, true));

			csStreamW.WriteLine("\t\t\t\t_i{1}Repository.Insert({0});", collBo.DataObject.ParameterName, collBo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t\t\tCommitTransaction(_i{0}Repository);", collBo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			csStreamW.WriteLine("\t\t\t\t");
			csStreamW.WriteLine("\t\t\t\t/*pick up any primary keys, computed values etc*/");
			// Reassigning the parameter changes only the local variable inside the generated
			// method. The caller's reference still points to the object it passed in, while the
			// cache receives the rebuilt one.
			csStreamW.WriteLine("\t\t\t\t{0} = new {1}({2});", collBo.ParameterName, collBo.ClassName, collBo.DataObject.ParameterName);
			csStreamW.WriteLine("\t\t\t\tif({0}Collection != null)", cchildMemberVariable);
			csStreamW.WriteLine("\t\t\t\t\t{0}Collection.Add({1});", cchildMemberVariable, collBo.ParameterName);

			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			csStreamW.WriteLine("\t\t\t\tRollbackTransaction(_i{1}Repository, \"{0}\");", transactionName, collBo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport) { csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else { csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		/// <summary>
		/// Emits DeleteAll{child}(). It deletes every child row whose foreign key equals this
		/// object's key through DeleteAllBy{ForeignKey}, then clears and nulls the cache so that
		/// the next accessor call reloads.
		/// </summary>
		protected override void _writeDeleteAllChildObjects(IDataSource iDataSource, BusinessObject bo, CollectionObject collectionObject, StreamEscapedWriter csStreamW)
		{
			string transactionName = "";

			IBusinessObject collBo = collectionObject.BusinessObject;

			string cchild = (collBo.ClassName == bo.ClassName)
							 ? CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							 : collBo.DataObject.StrippedEntityName;

			string cchildMemberVariable = (collBo.ClassName == bo.ClassName)
							  ? "_" + iDataSource.BOPreferences.ClassPrefix.ToLower() + CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName) + collBo.DataObject.StrippedEntityName
							  : collBo.MemberVariableName;

			////
			//// method to delete all child objects in the database collection
			////
			transactionName = string.Format("deleteAll{0}", cchild);
			transactionName = GetTransactionName(transactionName);

			CsWriterBusinessObjects._writeMethodComment(csStreamW,
				string.Format("DeleteAll{0}", cchild),
				string.Format("This method deletes all {0} objects from its collection", collBo.ClassName),
				"void",
				"");

			csStreamW.WriteLine("\t\tpublic virtual void DeleteAll{0}()", cchild);
			csStreamW.WriteLine("\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\tDoing(this);"); }

			// There is no data object in this method. The generated RegisterDataObject does
			// nothing when given null, so only the transaction calls involve the repository's
			// provider.
			csStreamW.WriteLine("\t\t\tRegisterDataObject(_i{0}Repository, null);"
				, collBo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\tBeginTransaction(_i{1}Repository, \"{0}\");"
				, transactionName
				, collBo.DataObject.StrippedEntityName
				);

			csStreamW.WriteLine("\t\t\ttry");
			csStreamW.WriteLine("\t\t\t{");

			// The repository's DeleteAllBy method passes its own ConnectionProvider to the data
			// layer, which keeps the delete inside the transaction opened just above.
			csStreamW.WriteLine("\t\t\t\t_i{0}Repository.DeleteAllBy{1}({2});",
				collBo.DataObject.StrippedEntityName,
				CsWriterBase.CsPropertyName(collectionObject.ForeignKeyField.FieldName),
				CsVariableNameNullableBOType(collectionObject.PrimaryKeyField, true));
			csStreamW.WriteLine("\t\t\t\tCommitTransaction(_i{0}Repository);", collBo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tDone(this);"); }

			// The cache is cleared only after the commit; if anything before it throws, the catch
			// runs and the cached list keeps its old contents.
			csStreamW.WriteLine("\t\t\t\tif({0}Collection != null)", cchildMemberVariable);
			csStreamW.WriteLine("\t\t\t\t{");
			csStreamW.WriteLine("\t\t\t\t\t{0}Collection.Clear();", cchildMemberVariable);
			csStreamW.WriteLine("\t\t\t\t\t{0}Collection = null;", cchildMemberVariable);
			csStreamW.WriteLine("\t\t\t\t}");
			csStreamW.WriteLine("\t\t\t}");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport == false
				&& iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == false)
			{ csStreamW.WriteLine("\t\t\tcatch"); }
			else
			{ csStreamW.WriteLine("\t\t\tcatch(Exception ex)"); }
			csStreamW.WriteLine("\t\t\t{");

			if (iDataSource.GeneralSettings.GenerateLoggingSupport) { csStreamW.WriteLine("\t\t\t\tFailed(this, ex);"); }

			csStreamW.WriteLine("\t\t\t\tRollbackTransaction(_i{1}Repository, \"{0}\");", transactionName, collBo.DataObject.StrippedEntityName);

			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport) { csStreamW.WriteLine("\t\t\t\tHandle(this, ex);"); }
			else { csStreamW.WriteLine("\t\t\t\tthrow;"); }

			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}");
			csStreamW.WriteLine("\t\t");
		}

		/// <summary>
		/// Adds write-only I{Entity}Repository properties to the business interface, ahead of the
		/// inherited properties, using the same selection and self-reference rules as
		/// _writeMemberVariables. The doubled braces in the format string produce literal braces,
		/// giving for example ICustomerRepository CustomerRepository { set; } with a tab before
		/// set.
		/// </summary>
		protected override void _writeMemberPropertyInterfaces(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			csStreamW.WriteLine("\t\t");
			csStreamW.WriteLine("\t\tI{0}Repository {0}Repository\t{{\tset;}}",
						bo.DataObject.StrippedEntityName);

			foreach (CollectionObject collObj in bo.EntityCollections)
			{
				if (collObj.Selected == false) { continue; }

				if (collObj.BusinessObject.ClassName != bo.ClassName)
				{
					csStreamW.WriteLine("\t\t");
					csStreamW.WriteLine("\t\tI{0}Repository {0}Repository\t{{\tset;}}", collObj.BusinessObject.DataObject.StrippedEntityName);
				}
			}

			base._writeMemberPropertyInterfaces(iDataSource, bo, csStreamW);
		}

		/// <summary>
		/// Writes the matching public setters into the class. Each one assigns the protected field
		/// emitted by _writeMemberVariables and has no getter. [InjectionPoint] relies on the class
		/// from WriteInjectionPointAttribute; [XmlIgnore] relies on the System.Xml.Serialization
		/// import emitted under the same condition.
		/// </summary>
		protected override void _writeMemberProperties(IDataSource iDataSource, BusinessObject bo, StreamEscapedWriter csStreamW)
		{
			csStreamW.WriteLine("\t\t");

			if (iDataSource.GeneralSettings.GenerateInjectionAttributes == true)
			{ csStreamW.WriteLine("\t\t[InjectionPoint]"); }
			if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == true
				|| iDataSource.GeneralSettings.GenerateLoggingSupport == true)
			{ csStreamW.WriteLine("\t\t[XmlIgnore]"); }

			csStreamW.WriteLine("\t\tpublic virtual I{0}Repository {0}Repository",
						bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t{"); ////start get;set;

			csStreamW.WriteLine("\t\t\tset");
			csStreamW.WriteLine("\t\t\t{");
			csStreamW.WriteLine("\t\t\t\t_i{0}Repository = value;", bo.DataObject.StrippedEntityName);
			csStreamW.WriteLine("\t\t\t}");

			csStreamW.WriteLine("\t\t}"); ////end get;set;

			// The loop applies the same Selected and class-name tests as _writeMemberVariables, so
			// each setter writes to a field that exists.
			foreach (CollectionObject collObj in bo.EntityCollections)
			{
				if (collObj.Selected == false) { continue; }

				if (collObj.BusinessObject.ClassName != bo.ClassName)
				{
					csStreamW.WriteLine("\t\t");

					if (iDataSource.GeneralSettings.GenerateInjectionAttributes == true)
					{ csStreamW.WriteLine("\t\t[InjectionPoint]"); }
					if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport == true
						|| iDataSource.GeneralSettings.GenerateLoggingSupport == true)
					{ csStreamW.WriteLine("\t\t[XmlIgnore]"); }

					csStreamW.WriteLine("\t\tpublic virtual I{0}Repository {0}Repository",
						collObj.BusinessObject.DataObject.StrippedEntityName);
					csStreamW.WriteLine("\t\t{"); ////start get;set;

					csStreamW.WriteLine("\t\t\tset");
					csStreamW.WriteLine("\t\t\t{");
					csStreamW.WriteLine("\t\t\t\t_i{0}Repository = value;", collObj.BusinessObject.DataObject.StrippedEntityName);
					csStreamW.WriteLine("\t\t\t}");

					csStreamW.WriteLine("\t\t}"); ////end get;set;
				}
			}

			base._writeMemberProperties(iDataSource, bo, csStreamW);
		}

		#region write repository factory code

		/// <summary>
		/// Writes the outline of RepositoryFactory.cs: a partial class RF whose private constructor
		/// creates the data source's transaction connection provider and an empty repository list,
		/// so instances come only from RF.New(). System.Linq is imported for the SingleOrDefault
		/// used by the properties WriteRepoFactory appends.
		/// </summary>
		public void WriteDataRepositoryFactoryOutline(IDataSource iDataSource, StreamEscapedWriter drStream)
		{
			bool gInterfaces = iDataSource.GeneralSettings.GenerateInterfaceDefinitions;

			CsWriterBase._writeCsCompanyComment(drStream);
			drStream.WriteLine("using System;");
			drStream.WriteLine("using System.Linq;");
			drStream.WriteLine("using System.Collections.Generic;");
			drStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace);
			drStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			drStream.WriteLine("using {0};", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			drStream.WriteLine("");
			drStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository");
			drStream.WriteLine("{"); ////start namespace

			drStream.WriteLine("\tpublic partial class RF");
			drStream.WriteLine("\t{");
			drStream.WriteLine($"\t\tprivate I{iDataSource.TrimmedDataSourceName}_TxConnectionProvider _connectionProvider;");
			drStream.WriteLine($"\t\tprivate IList<object> _repositories;");
			drStream.WriteLine($"\t\t");
			drStream.WriteLine($"\t\tpublic static RF New()");
			drStream.WriteLine($"\t\t{{");
			drStream.WriteLine($"\t\t\treturn new RF();");
			drStream.WriteLine($"\t\t}}");
			drStream.WriteLine($"\t\t");
			drStream.WriteLine($"\t\tprivate RF()");
			drStream.WriteLine($"\t\t{{");
			drStream.WriteLine($"\t\t\t_connectionProvider = new {iDataSource.TrimmedDataSourceName}_TxConnectionProvider();");
			drStream.WriteLine($"\t\t\t_repositories = new List<object>();");
			drStream.WriteLine($"\t\t}}");
			// The outline ends with the class brace and the namespace brace on separate lines, the
			// exact ending that WriteRepoFactory trims to reopen the namespace.
			drStream.WriteLine("\t}");

			drStream.WriteLine("}"); ////end namespace
		}

		/// <summary>
		/// Writes {Entity}Repository, a thin class. Each member forwards either to a static member
		/// of the data-object class or to the data object passed in. The class holds an
		/// I{DataSource}_TxConnectionProvider, which the factory sets through ConnectionProvider.
		/// </summary>
		public void WriteDataRepository(IDataSource iDataSource, IDataObject iDataObject, StreamEscapedWriter drStream)
		{
			bool gInterfaces = iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool wcf = iDataSource.GeneralSettings.GenerateLinkedProject(ValtaTo.Interfaces.LinkedProjectType.Wcf);

			CsWriterBase._writeCsCompanyComment(drStream);
			drStream.WriteLine("using System;");
			drStream.WriteLine("using System.Collections.Generic;");
			drStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace);
			drStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			drStream.WriteLine("using {0};", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			drStream.WriteLine("");
			drStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository");
			drStream.WriteLine("{"); ////start namespace

			_writeRepositoryClassComment(iDataObject, drStream);
			drStream.WriteLine("\tpublic partial class {0}Repository : I{0}Repository, IDisposable", iDataObject.StrippedEntityName);
			drStream.WriteLine("\t{");

			drStream.WriteLine("\t\t#region member variables");
			drStream.WriteLine($"\t\tI{iDataSource.TrimmedDataSourceName}_TxConnectionProvider _connectionProvider;");
			drStream.WriteLine($"\t\tbool _isDisposed = false;");
			drStream.WriteLine("\t\t#endregion");
			drStream.WriteLine("");

			drStream.WriteLine("\t\t#region disposable interface support");
			drStream.WriteLine("\t\tpublic void Dispose()");
			drStream.WriteLine("\t\t{");
			drStream.WriteLine("\t\t\tDispose(true);");
			drStream.WriteLine("\t\t\tGC.SuppressFinalize(this);");
			drStream.WriteLine("\t\t}");
			drStream.WriteLine("");

			// Generated dispose pattern: the provider is disposed only when Dispose(bool) is
			// called with true, as Dispose() does, and _isDisposed is set afterwards so a second
			// call does nothing.
			drStream.WriteLine("\t\tprotected virtual void Dispose(bool isDisposing)");
			drStream.WriteLine("\t\t{");
			drStream.WriteLine("\t\t\tif(!_isDisposed)");
			drStream.WriteLine("\t\t\t{");
			drStream.WriteLine("\t\t\t\tif(isDisposing)");
			drStream.WriteLine("\t\t\t\t{");
			drStream.WriteLine("\t\t\t\t\tif(_connectionProvider != null)");
			drStream.WriteLine("\t\t\t\t\t{");
			// The provider is reached through a cast to IDisposable, so the generated connection
			// provider type must implement that interface for Dispose to succeed.
			drStream.WriteLine("\t\t\t\t\t\t((IDisposable)_connectionProvider).Dispose();");
			drStream.WriteLine("\t\t\t\t\t\t_connectionProvider = null;");
			drStream.WriteLine("\t\t\t\t\t}");
			drStream.WriteLine("\t\t\t\t}");
			drStream.WriteLine("\t\t\t}");
			drStream.WriteLine("\t\t\t_isDisposed = true;");
			drStream.WriteLine("\t\t}");
			drStream.WriteLine("\t\t#endregion");
			drStream.WriteLine("");

			drStream.WriteLine("\t\t#region methods");
			// BaseData converts the interface-typed data object to its concrete class and then to
			// I{DataSource}_BaseData, the type RegisterDataObject in the base business class
			// accepts.
			drStream.WriteLine("\t\tpublic virtual I{0}_BaseData BaseData(I{1} {2})", iDataSource.TrimmedDataSourceName, iDataObject.ClassName, iDataObject.ParameterName);
			drStream.WriteLine("\t\t{{\treturn (I{0}_BaseData)({1}){2};\t}}", iDataSource.TrimmedDataSourceName, iDataObject.ClassName, iDataObject.ParameterName);
			drStream.WriteLine("");

			drStream.WriteLine("\t\tpublic virtual I{0} New()", iDataObject.ClassName);
			drStream.WriteLine("\t\t{{\treturn new {0}();\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			// Insert, Update and Delete are emitted only when the data object has the matching
			// operation. WriteDataRepositoryInterface applies the same three tests, so the class
			// and its interface declare the same members.
			if (iDataObject.HasOperation(Enums.OperationTypeCode.InsertOne))
			{
				drStream.WriteLine("\t\tpublic virtual void Insert(I{0} {1})", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("\t\t{{\t{0}.Insert();\t}}", iDataObject.ParameterName);
				drStream.WriteLine("");
			}

			if (iDataObject.HasOperation(Enums.OperationTypeCode.UpdateOneByPrimaryKey))
			{
				drStream.WriteLine("\t\tpublic virtual void Update(I{0} {1})", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("\t\t{{\t{0}.Update();\t}}", iDataObject.ParameterName);
				drStream.WriteLine("");
			}

			if (iDataObject.HasOperation(Enums.OperationTypeCode.DeleteOneByPrimaryKey))
			{
				drStream.WriteLine("\t\tpublic virtual void Delete(I{0} {1})", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("\t\t{{\t{0}.Delete();\t}}", iDataObject.ParameterName);
				drStream.WriteLine("");
			}

			// The select-all and criteria methods forward to static members of the data-object
			// class, so they take no data-object argument.
			drStream.WriteLine("\t\tpublic virtual IList<I{0}> SelectAll()", iDataObject.ClassName);
			drStream.WriteLine("\t\t{{\treturn {0}.SelectAll();\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			drStream.WriteLine("\t\tpublic virtual Int32 SelectAllCount()", iDataObject.ClassName);
			drStream.WriteLine("\t\t{{\treturn {0}.SelectAllCount();\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			if (wcf == true)
			{
				drStream.WriteLine("\t\tpublic virtual IList<I{0}> SelectAllBySearchFields(I{0} {1})", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("\t\t{{\treturn {0}.SelectAllBySearchFields({1});\t}}", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("");

				drStream.WriteLine("\t\tpublic virtual Int32 SelectAllBySearchFieldsCount(I{0} {1})", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("\t\t{{\treturn {0}.SelectAllBySearchFieldsCount({1});\t}}", iDataObject.ClassName, iDataObject.ParameterName);
				drStream.WriteLine("");
			}

			drStream.WriteLine("\t\tpublic virtual IDictionary<string, IList<object>> SelectAllByCriteriaProjection(IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake)");
			drStream.WriteLine("\t\t{{\treturn {0}.SelectAllByCriteriaProjection(listProjection, listCriterion, listOrder, dataSkip, dataTake);\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			drStream.WriteLine("\t\tpublic virtual IList<I{0}> SelectAllByCriteria(IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake)", iDataObject.ClassName);
			drStream.WriteLine("\t\t{{\treturn {0}.SelectAllByCriteria(listCriterion, listOrder, dataSkip, dataTake);\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			drStream.WriteLine("\t\tpublic virtual Int32 SelectAllByCriteriaCount(IList<IDataCriterion> listCriterion)");
			drStream.WriteLine("\t\t{{\treturn {0}.SelectAllByCriteriaCount(listCriterion);\t}}", iDataObject.ClassName);
			drStream.WriteLine("");

			// Of the data object's operations, only four types pass this filter: single select by
			// primary key, single select by unique constraint, select-all by foreign key and
			// delete-all by foreign key. Each becomes a forwarding method named after the
			// operation, with parameters typed by CsDAOVariableDataType.
			foreach (IDataObjectOperation iDataOp in iDataObject.Operations)
			{
				////exclude all the generated standard CRUD operations (and a few other special cases)
				if (iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectOneByPrimaryKey
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectOneByUniqueConstraint
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectAllByForeignKey
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.DeleteAllByForeignKey)
				{ continue; }

				// A select-all by foreign key returns a list and forwards its arguments unchanged.
				if (iDataOp.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey)
				{
					string parameterString = "";
					string paramaterPass = "";
					foreach (IEntityField inputParam in iDataOp.InputFields)
					{
						parameterString += (parameterString == "" ? "" : ", ");
						parameterString += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
						paramaterPass += (paramaterPass == "" ? "" : ", ");
						paramaterPass += CsWriterBase.CsParameterName(inputParam.FieldName);
					}

					drStream.WriteLine($"\t\tpublic virtual IList<I{iDataObject.ClassName}> {iDataOp.OperationName}({parameterString})");
					drStream.WriteLine($"\t\t{{\treturn {iDataObject.ClassName}.{iDataOp.OperationName}({paramaterPass});\t}}");
					drStream.WriteLine($"");

					continue;
				}

				// A delete-all by foreign key returns nothing and passes the repository's
				// ConnectionProvider before the arguments, so the data layer works on the provider
				// whose transaction the business object opened.
				if (iDataOp.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey)
				{
					string parameterString = "";
					string paramaterPass = "";
					foreach (IEntityField inputParam in iDataOp.InputFields)
					{
						parameterString += (parameterString == "" ? "" : ", ");
						parameterString += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
						paramaterPass += (paramaterPass == "" ? "" : ", ");
						paramaterPass += CsWriterBase.CsParameterName(inputParam.FieldName);
					}

					drStream.WriteLine($"\t\tpublic virtual void {iDataOp.OperationName}({parameterString})");
					drStream.WriteLine($"\t\t{{\t{iDataObject.ClassName}.{iDataOp.OperationName}(ConnectionProvider, {paramaterPass});\t}}");
					drStream.WriteLine($"");

					continue;
				}

				// The remaining types are the two single-row selects, each returning one
				// I{ClassName}.
				string parameterStr = "";
				string parameterPass2 = "";
				foreach (IEntityField inputParam in iDataOp.InputFields)
				{
					parameterStr += (parameterStr == "" ? "" : ", ");
					parameterStr += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
					parameterPass2 += (parameterPass2 == "" ? "" : ", ");
					parameterPass2 += CsWriterBase.CsParameterName(inputParam.FieldName);
				}

				drStream.WriteLine($"\t\tpublic virtual I{iDataObject.ClassName} {iDataOp.OperationName}({parameterStr})");
				drStream.WriteLine($"\t\t{{\treturn {iDataObject.ClassName}.{iDataOp.OperationName}({parameterPass2});\t}}");
				drStream.WriteLine($"");
			}

			drStream.WriteLine("\t\t#endregion");
			drStream.WriteLine("");
			drStream.WriteLine("\t\t#region properties");
			// ConnectionProvider implements IRepositoryConnection. The factory sets it, and
			// RegisterDataObject and the transaction helpers read it.
			drStream.WriteLine("\t\tpublic virtual I{0}_TxConnectionProvider ConnectionProvider"
				, iDataSource.TrimmedDataSourceName
				, iDataObject.ClassName
				, iDataObject.ParameterName);
			drStream.WriteLine("\t\t{");
			drStream.WriteLine("\t\t\tget { return _connectionProvider; }");
			drStream.WriteLine("\t\t\tset { _connectionProvider = value; }");
			drStream.WriteLine("\t\t}");
			drStream.WriteLine("");
			drStream.WriteLine("\t\t#endregion");
			drStream.WriteLine("");
			drStream.WriteLine("\t}");

			drStream.WriteLine("}"); ////end namespace
		}

		/// <summary>
		/// Writes I{Entity}Repository. New, the select-all and criteria members and BaseData come
		/// from IGenericRepository&lt;I{ClassName}&gt;, and the connection property comes from
		/// IRepositoryConnection. Only the per-entity members are declared here: Insert, Update,
		/// Delete and the four filtered operation types. The filters and signatures mirror
		/// WriteDataRepository, so the generated class satisfies this interface.
		/// </summary>
		public void WriteDataRepositoryInterface(IDataSource iDataSource, IDataObject iDataObject, StreamEscapedWriter idrStream)
		{
			CsWriterBase._writeCsCompanyComment(idrStream);
			idrStream.WriteLine("using System;");
			idrStream.WriteLine("using System.Collections.Generic;");
			idrStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			idrStream.WriteLine("");
			idrStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			idrStream.WriteLine("{");////start namespace

			_writeRepositoryInterfaceComment(iDataObject, idrStream);
			idrStream.WriteLine("\tpublic partial interface I{0}Repository : IGenericRepository<I{1}>, IRepositoryConnection", iDataObject.StrippedEntityName, iDataObject.ClassName);
			idrStream.WriteLine("\t{");////start interface

			if (iDataObject.HasOperation(Enums.OperationTypeCode.InsertOne))
			{ idrStream.WriteLine("\t\tvoid Insert(I{0} {1});", iDataObject.ClassName, iDataObject.ParameterName); }

			if (iDataObject.HasOperation(Enums.OperationTypeCode.UpdateOneByPrimaryKey))
			{ idrStream.WriteLine("\t\tvoid Update(I{0} {1});", iDataObject.ClassName, iDataObject.ParameterName); }

			if (iDataObject.HasOperation(Enums.OperationTypeCode.DeleteOneByPrimaryKey))
			{ idrStream.WriteLine("\t\tvoid Delete(I{0} {1});", iDataObject.ClassName, iDataObject.ParameterName); }

			foreach (IDataObjectOperation iDataOp in iDataObject.Operations)
			{
				////exclude all the generated standard CRUD operations (and a few other special cases)
				if (iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectOneByPrimaryKey
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectOneByUniqueConstraint
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.SelectAllByForeignKey
					&& iDataOp.OperationTypeCode != Enums.OperationTypeCode.DeleteAllByForeignKey)
				{ continue; }

				if (iDataOp.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey)
				{
					string selectAllByForeignKeyParameterStr = "";
					foreach (IEntityField inputParam in iDataOp.InputFields)
					{
						selectAllByForeignKeyParameterStr += (selectAllByForeignKeyParameterStr == "" ? "" : ", ");
						selectAllByForeignKeyParameterStr += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
					}

					// The format arguments fill in the return type, operation name and parameter
					// list; for foreign-key selects the return type is IList<I{ClassName}>.
					idrStream.WriteLine("\t\t{0} {1}({2});"
						, string.Format("IList<I{0}>", iDataObject.ClassName)
						, iDataOp.OperationName
						, selectAllByForeignKeyParameterStr);

					continue;
				}

				if (iDataOp.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey)
				{
					string deleteAllByForeignKeyParameterStr = "";
					foreach (IEntityField inputParam in iDataOp.InputFields)
					{
						deleteAllByForeignKeyParameterStr += (deleteAllByForeignKeyParameterStr == "" ? "" : ", ");
						deleteAllByForeignKeyParameterStr += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
					}

					// The void return matches the forwarding method in WriteDataRepository. The
					// interface signature omits the connection provider, which the class adds
					// itself.
					idrStream.WriteLine("\t\t{0} {1}({2});", @"void", iDataOp.OperationName, deleteAllByForeignKeyParameterStr);

					continue;
				}

				string parameterStr = "";
				foreach (IEntityField inputParam in iDataOp.InputFields)
				{
					parameterStr += (parameterStr == "" ? "" : ", ");
					parameterStr += inputParam.CsDAOVariableDataType + " " + CsWriterBase.CsParameterName(inputParam.FieldName);
				}

				idrStream.WriteLine("\t\t{0} {1}({2});"
					, string.Format("I{0}", iDataObject.ClassName)
					, iDataOp.OperationName
					, parameterStr);
			}

			idrStream.WriteLine("\t}");////end interface

			idrStream.WriteLine("}");////end namespace
		}

		/// <summary>
		/// Writes IGenericRepository&lt;T&gt;, the members shared by every entity repository, with
		/// T limited to reference types. The search-field members use the same Wcf test as
		/// WriteDataRepository and _writeMethods_Collections, so the declared and the implemented
		/// members line up.
		/// </summary>
		public void WriteGenericRepositoryInterface(IDataSource iDataSource, StreamEscapedWriter igrStream)
		{
			bool gInterfaces = iDataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool wcf = iDataSource.GeneralSettings.GenerateLinkedProject(ValtaTo.Interfaces.LinkedProjectType.Wcf);

			CsWriterBase._writeCsCompanyComment(igrStream);
			igrStream.WriteLine("using System;");
			igrStream.WriteLine("using System.Collections.Generic;");
			igrStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			igrStream.WriteLine("");
			igrStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			igrStream.WriteLine("{");////start namespace

			igrStream.WriteLine("\t///<Summary>");
			igrStream.WriteLine("\t///Interface definition");
			igrStream.WriteLine("\t///This is the interface definition for the generic repository");
			igrStream.WriteLine("\t///</Summary>");
			igrStream.WriteLine(string.Format("\tpublic partial interface IGenericRepository<T> where T : class "));
			igrStream.WriteLine("\t{");////start interface

			igrStream.WriteLine("\t\tT New();");
			igrStream.WriteLine("\t\tIList<T> SelectAll();");
			igrStream.WriteLine("\t\tInt32 SelectAllCount();");

			if (wcf == true)
			{
				igrStream.WriteLine("\t\tIList<T> SelectAllBySearchFields(T t);");
				igrStream.WriteLine("\t\tInt32 SelectAllBySearchFieldsCount(T t);");
			}

			igrStream.WriteLine("\t\tIDictionary<string, IList<object>> SelectAllByCriteriaProjection(IList<IDataProjection> dataProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake);");
			igrStream.WriteLine("\t\tIList<T> SelectAllByCriteria(IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake);");
			igrStream.WriteLine("\t\tInt32 SelectAllByCriteriaCount(IList<IDataCriterion> listCriterion);");

			// BaseData lets business code get the base-data view of any T; the generated Update,
			// SaveNew, Delete and Add methods pass that view to RegisterDataObject.
			igrStream.WriteLine("\t\tI{0}_BaseData BaseData(T tbase);", iDataSource.TrimmedDataSourceName);
			igrStream.WriteLine("\t}");////end interface

			igrStream.WriteLine("}");////end namespace
		}

		/// <summary>
		/// Writes IRepositoryConnection with its single ConnectionProvider property. Both the
		/// repositories and the base business class's transaction helpers rely on that property.
		/// </summary>
		public void WriteRepositoryConnectionInterface(IDataSource iDataSource, StreamEscapedWriter igrStream)
		{
			CsWriterBase._writeCsCompanyComment(igrStream);
			igrStream.WriteLine("using System;");
			igrStream.WriteLine("using {0};", iDataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			igrStream.WriteLine("");
			igrStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			igrStream.WriteLine("{");////start namespace

			igrStream.WriteLine("\t///<Summary>");
			igrStream.WriteLine("\t///Interface definition");
			igrStream.WriteLine("\t///This is the interface definition for the repository connection");
			igrStream.WriteLine("\t///</Summary>");
			igrStream.WriteLine("\tpublic partial interface IRepositoryConnection");
			igrStream.WriteLine("\t{");////start interface

			igrStream.WriteLine("\t\tI{0}_TxConnectionProvider ConnectionProvider{{ get; set; }}", iDataSource.TrimmedDataSourceName);
			igrStream.WriteLine("\t}");////end interface

			igrStream.WriteLine("}");////end namespace
		}

		/// <summary>
		/// Writes an empty attribute class that serves only as a marker on the repository setters.
		/// It is placed in the repository-interfaces namespace that implementation files import.
		/// </summary>
		public void WriteInjectionPointAttribute(IDataSource iDataSource, StreamEscapedWriter ijpStream)
		{
			CsWriterBase._writeCsCompanyComment(ijpStream);
			ijpStream.WriteLine("using System;");

			ijpStream.WriteLine("");
			ijpStream.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace + ".Repository.Interfaces");
			ijpStream.WriteLine("{");////start namespace

			ijpStream.WriteLine("\t///<Summary>");
			ijpStream.WriteLine("\t///InjectionPoint attribute definition");
			ijpStream.WriteLine("\t///This is the attribute definition for the InjectionPoint attribute");
			ijpStream.WriteLine("\t///</Summary>");
			ijpStream.WriteLine(string.Format("\tpublic partial class InjectionPointAttribute : Attribute"));
			ijpStream.WriteLine("\t{");////start attribute
			ijpStream.WriteLine("\t}");////end attribute

			ijpStream.WriteLine("}");////end namespace
		}

		#endregion //write repository

		#region write all implementations

		/// <summary>
		/// Writes I{DataSource}_BaseBusiness, which declares the six transaction methods, into the
		/// interface folder and records the path. WriteBusinessObjects calls it only from its
		/// interface branch, after that folder has been created.
		/// </summary>
		protected override void WriteBaseBusinessClassInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			string interfaceFolder = iDataSource.BOPreferences.InterfaceFolder;
			string implementationFile = "I" + iDataSource.TrimmedDataSourceName + "_BaseBusiness.cs";
			implementationFile = interfaceFolder + implementationFile;

			using (StreamEscapedWriter wISudoBase = new StreamEscapedWriter(implementationFile, false))
			{
				// The banner records the tool version field and the local time of generation, so
				// the file's content differs on every run.
				wISudoBase.WriteLine("/*************************************************************");
				wISudoBase.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				wISudoBase.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				wISudoBase.WriteLine("**************************************************************/");
				wISudoBase.WriteLine("");
				wISudoBase.WriteLine("using System;");
				wISudoBase.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				wISudoBase.WriteLine("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace);
				wISudoBase.WriteLine("using {0}.Repository.Interfaces;", iDataSource.BOPreferences.ClassNamespace);

				wISudoBase.WriteLine("");
				wISudoBase.WriteLine("namespace {0}.Interfaces", iDataSource.BOPreferences.ClassNamespace);
				wISudoBase.WriteLine("{"); //start namespace

				wISudoBase.WriteLine("\tpublic partial interface I" + iDataSource.TrimmedDataSourceName + "_BaseBusiness");
				wISudoBase.WriteLine("\t{");

				wISudoBase.WriteLine("\t\tvoid BeginTransactions(IRepositoryConnection[] repos, string trans);");
				wISudoBase.WriteLine("\t\tvoid BeginTransaction(IRepositoryConnection repo, string trans);");
				wISudoBase.WriteLine("\t\tvoid RollbackTransactions(IRepositoryConnection[] repos, string trans);");
				wISudoBase.WriteLine("\t\tvoid RollbackTransaction(IRepositoryConnection repo, string trans);");
				wISudoBase.WriteLine("\t\tvoid CommitTransactions(IRepositoryConnection[] repo);");
				wISudoBase.WriteLine("\t\tvoid CommitTransaction(IRepositoryConnection repo);");

				wISudoBase.WriteLine("\t}");//// end class

				wISudoBase.WriteLine("}");//// end namespace
				wISudoBase.Close();
			}

			arrProjectIncludeCompileFiles.Add(implementationFile);
		}

		/// <summary>
		/// Writes {DataSource}_BaseBusiness, the base class every generated business object derives
		/// from. It contains RegisterDataObject, nested transaction helpers counted on each
		/// repository's connection provider, and optional logging and exception hooks.
		/// </summary>
		protected override void WriteBaseBusinessClass(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			string implementationFolder = iDataSource.BOPreferences.ImplementationFolder;
			string implementationFile = iDataSource.TrimmedDataSourceName + "_BaseBusiness.cs";
			implementationFile = implementationFolder + implementationFile;

			using (StreamEscapedWriter wSudoBase = new StreamEscapedWriter(implementationFile, false))
			{
				wSudoBase.WriteLine("/*************************************************************");
				wSudoBase.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				wSudoBase.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				wSudoBase.WriteLine("**************************************************************/");
				wSudoBase.WriteLine("");
				wSudoBase.WriteLine("using System;");
				wSudoBase.WriteLine("using System.Data;");
				wSudoBase.WriteLine("using System.Data.SqlTypes;");
				wSudoBase.WriteLine("using System.Data.SqlClient;");
				wSudoBase.WriteLine("using System.Configuration;");
				wSudoBase.WriteLine("using System.Collections.Generic;");
				wSudoBase.WriteLine("using System.Runtime.CompilerServices;");
				wSudoBase.WriteLine("using " + iDataSource.DAOPreferences.ClassNamespace + ";");
				wSudoBase.WriteLine("using {0}.Interfaces;", iDataSource.DAOPreferences.ClassNamespace);
				wSudoBase.WriteLine("using {0}.Interfaces;", iDataSource.BOPreferences.ClassNamespace);
				wSudoBase.WriteLine("using {0}.Repository.Interfaces;", iDataSource.BOPreferences.ClassNamespace);

				wSudoBase.WriteLine("");
				wSudoBase.WriteLine("namespace {0}", iDataSource.BOPreferences.ClassNamespace);
				wSudoBase.WriteLine("{"); //start namespace

				wSudoBase.WriteLine("\tpublic partial class {0}_BaseBusiness : I{1}", iDataSource.TrimmedDataSourceName, iDataSource.TrimmedDataSourceName + "_BaseBusiness");
				wSudoBase.WriteLine("\t{");

				wSudoBase.WriteLine("\t\t#region initialization");
				wSudoBase.WriteLine("\t\tpublic {0}_BaseBusiness()", iDataSource.TrimmedDataSourceName);
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tInit();");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");
				wSudoBase.WriteLine("\t\tprivate void Init()");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				// RegisterDataObject copies the repository's provider onto the data object and
				// does nothing for a null data object, which DeleteAll{child} relies on.
				wSudoBase.WriteLine("\t\tprotected virtual void RegisterDataObject(IRepositoryConnection repo, I{0}_BaseData dataObject)", iDataSource.TrimmedDataSourceName);
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\t\tif(dataObject != null)");
				wSudoBase.WriteLine("\t\t\t\t\tdataObject.ConnectionProvider = repo.ConnectionProvider;");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("\t\t#endregion");
				wSudoBase.WriteLine("");

				wSudoBase.WriteLine("\t\t#region transaction support");
				wSudoBase.WriteLine("\t\tpublic virtual void BeginTransactions(IRepositoryConnection[] repos, string trans)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tforeach(IRepositoryConnection repo in repos)");
				wSudoBase.WriteLine("\t\t\t\tBeginTransaction(repo, trans);");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				// Transactions are counted. Only the outermost Begin opens the connection and the
				// transaction, and only the Commit or Rollback that brings the count back to 0
				// ends them. Example: an outer Begin (0 to 1, opens) wraps Update's Begin (1 to 2)
				// and Commit (2 to 1, nothing sent); the outer Commit (1 to 0) then commits and
				// closes.
				wSudoBase.WriteLine("\t\tpublic virtual void BeginTransaction(IRepositoryConnection repo, string trans)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tif(repo.ConnectionProvider.TransactionCount == 0)");
				wSudoBase.WriteLine("\t\t\t{");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.OpenConnection();");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.BeginTransaction(trans);");
				wSudoBase.WriteLine("\t\t\t}");
				wSudoBase.WriteLine("\t\t\trepo.ConnectionProvider.TransactionCount += 1;");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				wSudoBase.WriteLine("\t\tpublic virtual void RollbackTransactions(IRepositoryConnection[] repos, string trans)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tforeach(IRepositoryConnection repo in repos)");
				wSudoBase.WriteLine("\t\t\t\tRollbackTransaction(repo, trans);");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				// Rollback decrements only while the count is positive, then rolls back and closes
				// at 0. An inner rollback at count 2 only decrements; a call at count 0 still
				// issues the rollback and the close.
				wSudoBase.WriteLine("\t\tpublic virtual void RollbackTransaction(IRepositoryConnection repo, string trans)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tif(repo.ConnectionProvider.TransactionCount > 0)");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.TransactionCount -=1;");
				wSudoBase.WriteLine("\t\t\t");
				wSudoBase.WriteLine("\t\t\tif(repo.ConnectionProvider.TransactionCount == 0)");
				wSudoBase.WriteLine("\t\t\t{");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.RollbackTransaction(trans);");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.CloseConnection(false);");
				wSudoBase.WriteLine("\t\t\t}");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				wSudoBase.WriteLine("\t\tpublic virtual void CommitTransactions(IRepositoryConnection[] repos)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tforeach(IRepositoryConnection repo in repos)");
				wSudoBase.WriteLine("\t\t\t\tCommitTransaction(repo);");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("");

				// Commit mirrors Rollback: the decrement is guarded, and the provider's
				// CommitTransaction and close happen only once the count is back at 0.
				wSudoBase.WriteLine("\t\tpublic virtual void CommitTransaction(IRepositoryConnection repo)");
				wSudoBase.WriteLine("\t\t{");
				wSudoBase.WriteLine("\t\t\tif(repo.ConnectionProvider.TransactionCount > 0)");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.TransactionCount -=1;");
				wSudoBase.WriteLine("\t\t\t");
				wSudoBase.WriteLine("\t\t\tif(repo.ConnectionProvider.TransactionCount == 0)");
				wSudoBase.WriteLine("\t\t\t{");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.CommitTransaction();");
				wSudoBase.WriteLine("\t\t\t\trepo.ConnectionProvider.CloseConnection(false);");
				wSudoBase.WriteLine("\t\t\t}");
				wSudoBase.WriteLine("\t\t}");
				wSudoBase.WriteLine("\t\t#endregion");
				wSudoBase.WriteLine("");

				// The logging hooks are static partial methods. By C# rules, a call to a partial
				// method that has no implementation has no effect, so LogDoing, LogDone and
				// LogFailed do something only if another part of the partial class implements
				// them.
				if (iDataSource.GeneralSettings.GenerateLoggingSupport)
				{
					wSudoBase.WriteLine("\t\t#region logging support");
					wSudoBase.WriteLine("\t\tstatic partial void LogDoing(object o, string memberName);");
					wSudoBase.WriteLine("\t\tstatic partial void LogDone(object o, string memberName);");
					wSudoBase.WriteLine("\t\tstatic partial void LogFailed(object o, Exception ex, string memberName);");
					wSudoBase.WriteLine("\t\t");

					// CallerMemberName fills memberName with the name of the generated method that
					// calls Doing, so the generated call sites pass only the object.
					wSudoBase.WriteLine("\t\tstatic protected void Doing(object o, [CallerMemberName] string memberName = \"\")");
					wSudoBase.WriteLine("\t\t{");
					wSudoBase.WriteLine("\t\t\tLogDoing(o, memberName);");
					wSudoBase.WriteLine("\t\t}");
					wSudoBase.WriteLine("\t\t");

					wSudoBase.WriteLine("\t\tstatic protected void Done(object o, [CallerMemberName] string memberName = \"\")");
					wSudoBase.WriteLine("\t\t{");
					wSudoBase.WriteLine("\t\t\tLogDone(o, memberName);");
					wSudoBase.WriteLine("\t\t}");
					wSudoBase.WriteLine("\t\t");

					wSudoBase.WriteLine("\t\tstatic protected void Failed(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					wSudoBase.WriteLine("\t\t{");
					wSudoBase.WriteLine("\t\t\tLogFailed(o, ex, memberName);");
					wSudoBase.WriteLine("\t\t}");
					wSudoBase.WriteLine("\t\t#endregion");

				}

				// Handle forwards to the partial HandleException and does not rethrow itself,
				// which is why the generated methods write a return value after calling it.
				if (iDataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					wSudoBase.WriteLine("\t\t");

					wSudoBase.WriteLine("\t\t#region exception handling support");
					wSudoBase.WriteLine("\t\tstatic partial void HandleException(object o, Exception ex, string memberName);");
					wSudoBase.WriteLine("\t\t");

					wSudoBase.WriteLine("\t\tstatic protected void Handle(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					wSudoBase.WriteLine("\t\t{");
					wSudoBase.WriteLine("\t\t\tHandleException(o, ex, memberName);");
					wSudoBase.WriteLine("\t\t}");
					wSudoBase.WriteLine("\t\t#endregion");
				}

				wSudoBase.WriteLine("\t}");//// end class

				wSudoBase.WriteLine("}");//// end namespace
				wSudoBase.Close();
			}

			arrProjectIncludeCompileFiles.Add(implementationFile);
		}

		/// <summary>
		/// Writes IUnitOfWorkRepo.cs: Create, Update and Delete each take an IUnitOfWorkEntity, and
		/// Commit takes a set of repository connections and returns success plus a message through
		/// an out parameter.
		/// </summary>
		protected override void WriteBaseBusinessUnitOfWorkInterface(IDataSource iDataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrProjectIncludeCompileFiles)
		{
			string interfaceFolder = iDataSource.BOPreferences.InterfaceFolder;
			string interfaceFile = "IUnitOfWorkRepo.cs";
			interfaceFile = interfaceFolder + interfaceFile;

			using (StreamEscapedWriter wIUnitOfWork = new StreamEscapedWriter(interfaceFile, false))
			{
				wIUnitOfWork.WriteLine("/*************************************************************");
				wIUnitOfWork.WriteLine("** Class generated by CodeTrigger, Version " + _codetriggerVersion);
				wIUnitOfWork.WriteLine("** This class was generated on " + System.DateTime.Now.ToString());
				wIUnitOfWork.WriteLine("**************************************************************/");
				wIUnitOfWork.WriteLine("");
				wIUnitOfWork.WriteLine("using System;");
				wIUnitOfWork.WriteLine("");

				wIUnitOfWork.WriteLine("namespace {0}.Interfaces", iDataSource.BOPreferences.ClassNamespace);
				wIUnitOfWork.WriteLine("{"); //start namespace

				wIUnitOfWork.WriteLine("\tpublic partial interface IUnitOfWorkRepo", iDataSource.TrimmedDataSourceName);
				wIUnitOfWork.WriteLine("\t{");

				//// methods
				wIUnitOfWork.WriteLine("\t\tvoid Create(IUnitOfWorkEntity busObj);");
				wIUnitOfWork.WriteLine("\t\tvoid Update(IUnitOfWorkEntity busObj);");
				wIUnitOfWork.WriteLine("\t\tvoid Delete(IUnitOfWorkEntity busObj);");
				// Commit takes IRepositoryConnection values, the same type the base business
				// transaction helpers work with.
				wIUnitOfWork.WriteLine("\t\tbool Commit(IRepositoryConnection[] iRepositories, out string message);");

				wIUnitOfWork.WriteLine("\t}");//// end class
				wIUnitOfWork.WriteLine("");

				wIUnitOfWork.WriteLine("}"); //end namespace
				wIUnitOfWork.Close();
			}
		}

		#endregion

		#region write general code

		/// <summary>
		/// Emits an XML summary block at namespace indentation naming the entity's repository
		/// interface; WriteDataRepositoryInterface writes it just before the interface header.
		/// </summary>
		protected static void _writeRepositoryInterfaceComment(IDataObject iDataObject, StreamEscapedWriter csStreamW)
		{
			csStreamW.WriteLine("\t///<Summary>");
			csStreamW.WriteLine("\t///Interface definition");
			csStreamW.WriteLine(string.Format("\t///This is the interface definition for the {0} repository", iDataObject.StrippedEntityName));
			csStreamW.WriteLine("\t///</Summary>");
		}

		/// <summary>
		/// Same summary shape as above, naming {Entity}Repository; WriteDataRepository places it
		/// directly above the class header.
		/// </summary>
		protected static void _writeRepositoryClassComment(IDataObject iDataObject, StreamEscapedWriter csStreamW)
		{
			csStreamW.WriteLine("\t///<Summary>");
			csStreamW.WriteLine("\t///Class definition");
			csStreamW.WriteLine(string.Format("\t///This is the definition of the {0}Repository.", iDataObject.StrippedEntityName));
			csStreamW.WriteLine("\t///</Summary>");
		}

		#endregion
	}
}
