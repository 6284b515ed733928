namespace CodeTriggerRestApiWizard.BusinessObjects.Interfaces
{
    public interface IUnitOfWork
    {
    }
}
