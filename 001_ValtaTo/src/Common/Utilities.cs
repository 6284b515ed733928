/*
 * Resolves a path to a directory. An existing directory gives its own full path, and any other
 * path gives its parent folder.
 */
using System;
using System.IO;

namespace ValtaTo.Common
{
    public static class Utilities
    {
        /// <summary>
        /// Gets the directory path, given a directory or file path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>The directory path</returns>
        public static string GetDirectory(string filePath)
        {
            // Null or empty input gives "" instead of an exception.
            if (String.IsNullOrEmpty(filePath))
            {
                return "";
            }
            try
            {
                DirectoryInfo info = new DirectoryInfo(filePath);
                if (info.Exists)
                {
                    return info.FullName;
                }
                else
                {
                    // This branch also runs for files that don't exist, because only the parent
                    // path is computed.
                    FileInfo finfo = new FileInfo(filePath);
                    return finfo.Directory.FullName;
                }
            }
            catch
            {
                // Any exception, such as one from invalid path characters, is turned into "".
                return "";
            }
        }
    }
}
