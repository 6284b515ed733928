namespace CodeTriggerRestApiWizard.Business.Interfaces
{
    public interface IUnitOfWork
    {
    }
}
