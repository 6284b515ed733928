/*
 * Edits a project file: adds compile, content, page designer and dependent files, assembly
 * references and project references, with a settable Version.
 */
namespace ValtaTo.Interfaces
{
	public interface IWriterProjectFile
	{
		string Version { get; set; }


		/// <summary>
		/// includeFiles and the optional subTypes are arrays for one project file.
		/// </summary>
		void IncludeCompileFiles(string projectFile, string[] includeFiles, string[] subTypes = null);
		void IncludeContentFiles(string projectFile, string[] includeFiles, bool copyToOutput = false);
		void IncludePageDesignerFiles(string projectFile, string[] includeFiles);
		void IncludeFiles(string projectFile, string includeFile, DependencyFileType includeFileType, string dependentOnContentFile, DependencyFileType dependencyFileType);
		/// <summary>
		/// A call such as (file, "a", "b") binds here and treats "b" as a second assembly; the flag
		/// overload below is chosen only when an array is passed.
		/// </summary>
		void IncludeReferenceAssemblies(string projectFile, params string[] referenceAssemblies);
		void IncludeReferenceAssemblies(string projectFile, string[] referenceAssemblies, string specificVersionFlag);
		void IncludeReferenceProjects(string projectFile, params string[] referenceProjectFileNames);
	}
}
