using System.Reflection;

[assembly: AssemblyTitle("ObraLiaWpfWizard")]
[assembly: AssemblyProduct("ObraLiaWpfWizard")]
[assembly: AssemblyVersion("1.0.0.0")]
