using System.Reflection;

[assembly: AssemblyTitle("ObraLiaClassLibWizard")]
[assembly: AssemblyProduct("ObraLiaClassLibWizard")]
[assembly: AssemblyVersion("1.0.0.0")]
