/*
 * Handler signature, a sender plus DomainBuildingCompleteEventArgs, for
 * IDataSource.OnBusinessObjectsRegenerationComplete.
 */
namespace ValtaTo.Common
{
    public delegate void DomainBuildingEventHandler(object sender, DomainBuildingCompleteEventArgs e);
}
