using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMicroServiceWizard.Business")]
[assembly: AssemblyProduct("CodeTriggerMicroServiceWizard.Business")]
[assembly: AssemblyVersion("1.0.0.0")]
