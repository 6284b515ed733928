/*
 * Memberless interface marking the objects that IUnitOfWork accepts for create, update and delete.
 */
namespace ObraLiaAspCore2Wizard.BusinessObjects.Interfaces
{
    public interface IUnitOfWorkEntity
    {
    }
}
