/*
 * File kinds passed twice to IWriterProjectFile.IncludeFiles; Compile is 0 and the default value.
 */
namespace ValtaTo.Interfaces
{
	public enum DependencyFileType
	{
		Compile,
		Content,
		PageDesigner,
		UserControl,
		AspxUserControl,
		AspxUserControlDesignerCodeBehind,
		AspxUserControlCodeBehind
	}
}
