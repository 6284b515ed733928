/*
 * Memberless interface marking the objects that IUnitOfWork accepts for create, update and delete.
 */
namespace CodeTriggerRestApiWizard.Business.Interfaces
{
    public interface IUnitOfWorkEntity
    {
    }
}
