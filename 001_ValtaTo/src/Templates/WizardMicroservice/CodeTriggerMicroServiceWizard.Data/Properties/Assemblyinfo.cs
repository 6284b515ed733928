using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMicroServiceWizard.Data")]
[assembly: AssemblyProduct("CodeTriggerMicroServiceWizard.Data")]
[assembly: AssemblyVersion("1.0.0.0")]
