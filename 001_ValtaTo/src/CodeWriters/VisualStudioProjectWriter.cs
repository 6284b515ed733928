/*
 * Adds compile, content, page, reference and project-reference items to an MSBuild project file.
 * Each public method goes through Edit, which loads the XML, applies the changes to the root
 * element and saves over the same file, so each call is a separate read-modify-write. Paths are
 * made relative to the project by Relative. Add then finds an item of the same type through Key,
 * or creates one in a fitting ItemGroup, and sets metadata from a list holding the item type
 * followed by name/value pairs. Version, through IsSdkStyle, decides whether files inside the
 * project folder become Update items, and whether references and project GUIDs are written.
 */
namespace ValtaTo.CodeWriters
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using ValtaTo.Interfaces;

    /// <summary>
    /// Edits a project file in place; everything else in it is kept. Items are written relative to
    /// the project file, once each. Version "AspCore2" or "NetCore2" marks an SDK-style project: the
    /// SDK already includes the files under its folder, so those get only their metadata (Update).
    /// </summary>
    public sealed class VisualStudioProjectWriter : IWriterProjectFile
    {
        /// <summary>
        /// Read on every call, so it must be set before the Include methods run; any value other
        /// than the two SDK names means a classic project.
        /// </summary>
        public string Version { get; set; }

        private bool IsSdkStyle
        {
            get { return Version == "AspCore2" || Version == "NetCore2"; }
        }

        public void IncludeCompileFiles(string projectFile, string[] includeFiles, string[] subTypes = null)
        {
            Edit(projectFile, p =>
            {
                for (int i = 0; i < includeFiles.Length; i++)
                    AddFile(p, projectFile, includeFiles[i], new[] { "Compile", "SubType", (subTypes != null && i < subTypes.Length) ? subTypes[i] : null });
            });
        }

        public void IncludeContentFiles(string projectFile, string[] includeFiles, bool copyToOutput = false)
        {
            Edit(projectFile, p =>
            {
                // The web SDK takes .config/.json/.cshtml files as Content, the plain SDK as None.
                string type = (IsSdkStyle && !((string)p.Attribute("Sdk") ?? "").EndsWith(".Web")) ? "None" : "Content";
                foreach (string file in includeFiles)
                    AddFile(p, projectFile, file, new[] { type, "CopyToOutputDirectory", copyToOutput ? "PreserveNewest" : null });
            });
        }

        public void IncludePageDesignerFiles(string projectFile, string[] includeFiles)
        {
            Edit(projectFile, p =>
            {
                foreach (string file in includeFiles)
                    AddFile(p, projectFile, file, Kind(DependencyFileType.PageDesigner));
            });
        }

        public void IncludeFiles(string projectFile, string includeFile, DependencyFileType includeFileType, string dependentOnContentFile, DependencyFileType dependencyFileType)
        {
            Edit(projectFile, p =>
            {
                string dependentUpon = null;
                // The parent file is added first with its own kind, and the child records only the
                // parent's file name: "C:\Sol\App\Views\A.aspx" gives "A.aspx". With no parent,
                // dependentUpon stays null and the pair is dropped.
                if (!string.IsNullOrEmpty(dependentOnContentFile))
                {
                    AddFile(p, projectFile, dependentOnContentFile, Kind(dependencyFileType));
                    dependentUpon = Parts(dependentOnContentFile).Last();
                }
                AddFile(p, projectFile, includeFile, Kind(includeFileType).Concat(new[] { "DependentUpon", dependentUpon }).ToList());
            });
        }

        public void IncludeReferenceAssemblies(string projectFile, params string[] referenceAssemblies)
        {
            IncludeReferenceAssemblies(projectFile, referenceAssemblies, null);
        }

        public void IncludeReferenceAssemblies(string projectFile, string[] referenceAssemblies, string specificVersionFlag)
        {
            // An SDK-style project gets the framework assemblies from its SDK.
            if (IsSdkStyle)
                return;
            Edit(projectFile, p =>
            {
                foreach (string assembly in referenceAssemblies)
                    Add(p, assembly, false, new[] { "Reference", "SpecificVersion", specificVersionFlag });
            });
        }

        public void IncludeReferenceProjects(string projectFile, params string[] referenceProjectFileNames)
        {
            Edit(projectFile, p =>
            {
                foreach (string reference in referenceProjectFileNames)
                {
                    string guid = null;
                    // The GUID comes from the referenced project's first ProjectGuid element, and
                    // only for classic projects whose reference file exists. Otherwise it stays
                    // null and no Project metadata is written.
                    if (!IsSdkStyle && File.Exists(reference))
                        guid = Load(reference).Root.Descendants().Where(e => e.Name.LocalName == "ProjectGuid").Select(e => e.Value).FirstOrDefault();
                    // update is false, so project references are always Include items, even in
                    // SDK-style projects.
                    Add(p, Relative(projectFile, reference), false, new[] { "ProjectReference", "Project", guid,
                        "Name", IsSdkStyle ? null : Path.GetFileNameWithoutExtension(Parts(reference).Last()) });
                }
            });
        }

        /// <summary>
        /// Item type first, then metadata name/value pairs; null values are left out.
        /// </summary>
        private static IList<string> Kind(DependencyFileType fileType)
        {
            // Any type not listed becomes a plain Compile item.
            switch (fileType)
            {
                case DependencyFileType.Content:
                case DependencyFileType.AspxUserControl:
                    return new[] { "Content" };
                case DependencyFileType.PageDesigner:
                    return new[] { "Page", "Generator", "MSBuild:Compile", "SubType", "Designer" };
                case DependencyFileType.UserControl:
                    return new[] { "Compile", "SubType", "UserControl" };
                case DependencyFileType.AspxUserControlCodeBehind:
                    return new[] { "Compile", "SubType", "ASPXCodeBehind" };
                default:
                    return new[] { "Compile" };
            }
        }

        private void AddFile(XElement project, string projectFile, string file, IList<string> kind)
        {
            string include = Relative(projectFile, file);
            // Update is used only in SDK-style projects for paths that do not leave the project
            // folder; a path starting with ".." is outside what the SDK includes, so it needs
            // Include.
            Add(project, include, IsSdkStyle && !include.StartsWith(".."), kind);
        }

        private static void Add(XElement project, string include, bool update, IList<string> kind)
        {
            XNamespace ns = project.Name.Namespace;
            string attribute = update ? "Update" : "Include";
            bool hasMetadata = false;
            // The item type is at index 0, metadata names at odd indexes and values at even
            // indexes from 2.
            for (int i = 2; i < kind.Count; i += 2)
                hasMetadata |= !string.IsNullOrEmpty(kind[i]);
            if (update && !hasMetadata)
                return;

            // Conditional ItemGroups are searched too. An item without the attribute has a null
            // key and never matches.
            XElement item = project.Elements(ns + "ItemGroup").Elements(ns + kind[0])
                .FirstOrDefault(e => string.Equals(Key(kind[0], (string)e.Attribute(attribute)), Key(kind[0], include), StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                // A new item goes into the last unconditional group that already holds that item
                // type. Otherwise a new ItemGroup is placed after the last group, or appended to
                // the project if it has none.
                XElement group = project.Elements(ns + "ItemGroup").LastOrDefault(g => g.Attribute("Condition") == null && g.Elements(ns + kind[0]).Any());
                if (group == null)
                {
                    group = new XElement(ns + "ItemGroup");
                    XElement lastGroup = project.Elements(ns + "ItemGroup").LastOrDefault();
                    if (lastGroup != null)
                        lastGroup.AddAfterSelf(group);
                    else
                        project.Add(group);
                }
                item = new XElement(ns + kind[0], new XAttribute(attribute, include));
                group.Add(item);
            }
            // SetElementValue replaces an existing metadata element, so repeating a call updates
            // values instead of duplicating them; null values leave existing metadata untouched.
            for (int i = 1; i + 1 < kind.Count; i += 2)
                if (!string.IsNullOrEmpty(kind[i + 1]))
                    item.SetElementValue(ns + kind[i], kind[i + 1]);
        }

        /// <summary>
        /// Compares references by assembly name ("System.Xml, Version=..." is "System.Xml") and
        /// files by path whichever slash they use.
        /// </summary>
        private static string Key(string itemType, string include)
        {
            if (include == null)
                return null;
            return itemType == "Reference" ? include.Split(',')[0].Trim() : include.Replace('/', '\\');
        }

        /// <summary>
        /// For example "C:\Sol\App\App.csproj" and "C:\Sol\Data\X.cs" give "..\Data\X.cs".
        /// </summary>
        private static string Relative(string projectFile, string file)
        {
            // The last part of projectFile is its file name, so the loop stops before it.
            // "C:\Sol\App\App.csproj" and "C:\Sol\App\Models\X.cs" share two parts and give
            // "Models\X.cs".
            string[] from = Parts(projectFile);
            string[] to = Parts(file);
            int common = 0;
            while (common < from.Length - 1 && common < to.Length - 1 && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
                common++;
            return string.Concat(Enumerable.Repeat(@"..\", from.Length - 1 - common)) + string.Join(@"\", to, common, to.Length - common);
        }

        private static string[] Parts(string path)
        {
            // RemoveEmptyEntries drops empty parts, so doubled or leading slashes split the same
            // as single ones.
            return path.Replace('/', '\\').Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static XDocument Load(string file)
        {
            // The read stream is closed before Edit recreates the same file.
            using (FileStream stream = File.OpenRead(file))
                return XDocument.Load(stream);
        }

        private static void Edit(string projectFile, Action<XElement> edit)
        {
            XDocument doc = Load(projectFile);
            edit(doc.Root);
            // File.Create truncates the old content; the XML declaration is left out only when the
            // loaded file had none.
            using (FileStream stream = File.Create(projectFile))
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = doc.Declaration == null }))
                doc.Save(writer);
        }
    }
}
