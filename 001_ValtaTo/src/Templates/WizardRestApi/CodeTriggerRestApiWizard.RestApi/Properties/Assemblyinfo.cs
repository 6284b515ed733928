using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerRestApiWizard.RestApi")]
[assembly: AssemblyProduct("CodeTriggerRestApiWizard.RestApi")]
[assembly: AssemblyVersion("1.0.0.0")]
