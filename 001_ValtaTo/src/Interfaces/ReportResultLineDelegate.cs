/*
 * Callback that receives one result line of text per call.
 */
namespace ValtaTo.Interfaces
{
	public delegate void ReportResultLineDelegate(string resultLine);
}
