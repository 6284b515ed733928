/*
 * Callback that receives one things-to-do line as a string.
 */
namespace ValtaTo.Interfaces
{
	public delegate void ReportThingToDoLineDelegate(string thingToDo);
}
