/*
 * Empty placeholder class in the data-layer project template.
 */
namespace CodeTriggerMultiWizard.Data
{
    public class Class1
    {
    }
}
