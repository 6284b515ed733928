/*
 * Declares the interface IQueryableCollection, which has no members, in the business namespace.
 */
namespace CodeTriggerRestApiWizard.Business.Interfaces
{
    public interface IQueryableCollection
    {
    }
}
