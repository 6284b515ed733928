using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMultiWizard.Business")]
[assembly: AssemblyProduct("CodeTriggerMultiWizard.Business")]
[assembly: AssemblyVersion("1.0.0.0")]
