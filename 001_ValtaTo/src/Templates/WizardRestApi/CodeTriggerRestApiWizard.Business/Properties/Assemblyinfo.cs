using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerRestApiWizard.Business")]
[assembly: AssemblyProduct("CodeTriggerRestApiWizard.Business")]
[assembly: AssemblyVersion("1.0.0.0")]
