using System.Reflection;

[assembly: AssemblyTitle("CodeTriggerMultiWizard.Wcf")]
[assembly: AssemblyProduct("CodeTriggerMultiWizard.Wcf")]
[assembly: AssemblyVersion("1.0.0.0")]
