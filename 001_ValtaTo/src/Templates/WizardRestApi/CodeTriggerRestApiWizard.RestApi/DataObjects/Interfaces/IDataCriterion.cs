/*
 * Declares the interface IDataCriterion, which has no members, in the data-objects namespace.
 */
namespace CodeTriggerRestApiWizard.DataObjects.Interfaces
{
    public interface IDataCriterion
    {
    }
}
