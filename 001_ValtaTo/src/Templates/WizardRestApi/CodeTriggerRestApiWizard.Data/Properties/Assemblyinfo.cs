using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerRestApiWizard.Data")]
[assembly: AssemblyProduct("CodeTriggerRestApiWizard.Data")]
[assembly: AssemblyVersion("1.0.0.0")]
