using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMultiWizard.Wpf")]
[assembly: AssemblyProduct("CodeTriggerMultiWizard.Wpf")]
[assembly: AssemblyVersion("1.0.0.0")]
