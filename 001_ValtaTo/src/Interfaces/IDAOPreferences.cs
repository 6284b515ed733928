/*
 * Data access output preferences: class naming and output paths, stored procedure scripting flags,
 * and table prefixes to ignore. Several paths come in a settable form and a get-only Local form.
 * ProjectRootFolder and IsScriptableEnvironment are write-only, so callers push these values in
 * without reading them back. Changes surface through PropertyChanged.
 */
using System.ComponentModel;

namespace ValtaTo.Interfaces
{
	public interface IDAOPreferences
	{
		bool	Enabled						{ get; set; }
		bool	InterfaceScope				{ get; set; }
		bool	ImplementationScope			{ get; set; }
		string	ClassPrefix					{ get; set; }
		string	ClassNamespace				{ get; set; }
		string	ClassOutputFilePath			{ get; set; }
		string	ClassOutputFilePathLocal	{ get; }
		string  ProjectRootFolder           { set; }
		string	ProjectFileName				{ get; set; }
		string	ProjectFileNameLocal		{ get; }
		string	ClassOutputFolder			{ get; set; }
		string	InterfaceOutputFolder		{ get; set; }
		string	ImplementationFolder		{ get; }
		string	InterfaceFolder				{ get; }
		bool	SPReturnErrorCode			{ get; set; }
		bool	SPPrefixParameters			{ get; set; }
		bool	SPIncludeDropIfExists		{ get; set; }
		bool	SPIncludeNoCount			{ get; set; }
		bool	SPAutoScriptDatabase		{ get; set; }
		bool	SPInlineSql					{ get; set; }
		string	TblPrefixesToIgnore			{ get; set; }
		string	SPOutputFilePath			{ get; set; }
		/// <summary>
		/// Unlike the other Local paths in this interface, this one also has a setter.
		/// </summary>
		string	SPOutputFilePathLocal		{ get; set; }
		string	SPPrefix					{ get; set; }

		// methods
		bool ValidateOutputFilePaths(ref string errMsg);

		// properties
		bool IsScriptableEnvironment { set; }
		bool IsScriptingOptionValid { get; }

		// events
		event PropertyChangedEventHandler PropertyChanged;
	}
}
