using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMicroServiceWizard.Svc")]
[assembly: AssemblyProduct("CodeTriggerMicroServiceWizard.Svc")]
[assembly: AssemblyVersion("1.0.0.0")]
