using System;
using System.Linq;
using ValtaTo.Common;

namespace ApiExample
{
    /// <summary>
    /// Generates code for one project of a settings file through the public Api.
    /// Usage: ApiExample settingsFile projectName [--no-collections] [schema.entity ...]
    /// An entity given without a schema matches that entity in any schema; none selects all.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ApiExample settingsFile projectName [--no-collections] [schema.entity ...]");
                return 1;
            }
            bool collections = !args.Contains("--no-collections");
            Tuple<string, string>[] entities = args.Skip(2).Where(a => a != "--no-collections")
                .Select(a => a.Contains('.') ? Tuple.Create(a.Substring(0, a.IndexOf('.')), a.Substring(a.IndexOf('.') + 1)) : Tuple.Create("", a))
                .ToArray();

            Api api = new Api();
            api.LoadProject(args[0]);
            Console.WriteLine("Loaded {0}: {1} project(s)", api.Settings.SolutionName, api.Settings.Projects.Count);
            api.Generate(args[1], collections, entities);
            return 0;
        }
    }
}
