/*
 * Unit-of-work contract over IUnitOfWorkEntity objects; Commit reports success as a bool and gives
 * a message through its out parameter.
 */
namespace CodeTriggerRestApiWizard.Business.Interfaces
{
    public partial interface IUnitOfWork
    {
        void Create(IUnitOfWorkEntity busObj);
        void Update(IUnitOfWorkEntity busObj);
        void Delete(IUnitOfWorkEntity busObj);
        bool Commit(out string message);
    }
}
