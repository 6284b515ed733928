/*
 * Converts file paths between absolute form, form relative to another file, and a project-root
 * form written with a leading "~\". GetRootRelativePath and GetFromRootRelativePath are inverses:
 * the first turns an absolute path into the "~\" form, and the second resolves that form against a
 * root folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ValtaTo.Common
{
    public sealed class FilePathUtilities
    {
        public FilePathUtilities()
        {
        }

        public static string GetRelativePath(string path1, string path2)
        {
            // FileInfo resolves a relative argument against the current directory, so the Uri
            // below always gets an absolute path.
            string filePath1 = new FileInfo(path1).DirectoryName + @"\" + new FileInfo(path1).Name;
            string filePath2 = new FileInfo(path2).DirectoryName + @"\" + new FileInfo(path2).Name;

            Uri uri1 = new Uri(filePath1);
            Uri uri2 = new Uri(filePath2);

            // This gives path1 relative to path2's folder. For example, C:\a\b\x.cs against
            // C:\a\c\y.cs gives "../b/x.cs" and then "..\b\x.cs"; any URI escaping such as %20 is
            // kept.
            Uri relativeUri = uri2.MakeRelativeUri(uri1);

            return relativeUri.ToString().Replace("/", @"\");
        }

        public static string GetRootRelativePath(string filespec, string folder)
        {
            // A null or empty filespec is returned unchanged and never reaches the Uri
            // constructor.
            if (String.IsNullOrEmpty(filespec))
            {
                return filespec;
            }

            Uri pathUri = new Uri(filespec);
            // Without the trailing separator, Uri treats the last folder name as a file, and the
            // result would be relative to its parent.
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            string rawrelativePath = Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
            // Example: filespec C:\proj\src\a.cs with folder C:\proj gives "src\a.cs" and then
            // "~\src\a.cs". When the two paths are the same, the relative part is empty and the
            // result is just "~\".
            string relativePath = (!string.IsNullOrEmpty(rawrelativePath) ?
                (rawrelativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? "~" : "~" + Path.DirectorySeparatorChar) :
                "~" + Path.DirectorySeparatorChar) + Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));

            return relativePath;
        }

        public static IList<string> GetFromRootRelativePath(IList<string> filespecs, string rootfolder)
        {
            List<string> files = new List<string>();
            if (filespecs == null)
            {
                return files;
            }
            foreach (string filespec in filespecs)
            {
                // Leading "~" and backslashes are stripped before the root is joined, so
                // "~\src\a.cs" with root C:\proj gives C:\proj\src\a.cs. LocalPath also resolves
                // ".." segments.
                files.Add(new Uri(Path.Combine(new string[] { rootfolder + @"\" + filespec.TrimStart('~', '\\') })).LocalPath);
            }
            return files;
        }

    }
}
