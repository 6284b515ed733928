using System.Reflection;

[assembly: AssemblyTitle("ObraLiaWinfWizard")]
[assembly: AssemblyProduct("ObraLiaWinfWizard")]
[assembly: AssemblyVersion("1.0.0.0")]
