namespace CodeTriggerMultiWizard.Web
{
    public partial class Contact
    {
    }
}
