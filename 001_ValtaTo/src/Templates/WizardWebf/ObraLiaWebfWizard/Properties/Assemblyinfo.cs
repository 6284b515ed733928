using System.Reflection;

[assembly: AssemblyTitle("ObraLiaWebfWizard")]
[assembly: AssemblyProduct("ObraLiaWebfWizard")]
[assembly: AssemblyVersion("1.0.0.0")]
