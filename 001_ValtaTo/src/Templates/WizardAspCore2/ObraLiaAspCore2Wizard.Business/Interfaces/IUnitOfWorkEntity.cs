/*
 * Memberless interface marking the objects that IUnitOfWork accepts for create, update and delete.
 */
namespace ObraLiaAspCore2Wizard.Business.Interfaces
{
    public interface IUnitOfWorkEntity
    {
    }
}
