using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMultiWizard.Web")]
[assembly: AssemblyProduct("CodeTriggerMultiWizard.Web")]
[assembly: AssemblyVersion("1.0.0.0")]
