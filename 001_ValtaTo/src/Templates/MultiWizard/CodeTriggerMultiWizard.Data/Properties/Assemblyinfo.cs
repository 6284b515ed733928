using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMultiWizard.Data")]
[assembly: AssemblyProduct("CodeTriggerMultiWizard.Data")]
[assembly: AssemblyVersion("1.0.0.0")]
