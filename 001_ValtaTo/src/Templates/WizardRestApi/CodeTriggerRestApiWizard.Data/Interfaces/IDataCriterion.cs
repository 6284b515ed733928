/*
 * Declares the interface IDataCriterion, which has no members, in the data namespace.
 */
namespace CodeTriggerRestApiWizard.Data.Interfaces
{
    public interface IDataCriterion
    {
    }
}
