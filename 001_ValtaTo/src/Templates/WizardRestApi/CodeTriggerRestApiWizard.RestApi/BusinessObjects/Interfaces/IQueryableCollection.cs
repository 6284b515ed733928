/*
 * Declares the interface IQueryableCollection, which has no members, in the business-objects
 * namespace.
 */
namespace CodeTriggerRestApiWizard.BusinessObjects.Interfaces
{
    public interface IQueryableCollection
    {
    }
}
