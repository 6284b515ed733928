using System;
using System.Collections.Generic;
using System.IO;

namespace ValtaTo.Common
{
    /// <summary>
    /// A file writer that leaves escaped files alone: when the target is listed in EscapedFilenames,
    /// or lies under a listed folder (case ignored), everything written goes nowhere and the
    /// existing file stays as it was.
    /// </summary>
    public class StreamEscapedWriter : StreamWriter
    {
        /// <summary>
        /// Absolute paths of files or folders; set once per generation run.
        /// </summary>
        public static List<string> EscapedFilenames = new List<string>();

        public StreamEscapedWriter(string path, bool append)
            : base(IsEscaped(path) ? Stream.Null : new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
        {
        }

        public static bool IsEscaped(string path)
        {
            string target = NormalPath(path);
            foreach (string escaped in EscapedFilenames ?? new List<string>())
            {
                string entry = NormalPath(escaped);
                if (string.Equals(target, entry, StringComparison.OrdinalIgnoreCase)
                    || target.StartsWith(entry + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string NormalPath(string path)
        {
            return Path.GetFullPath(path.Replace('\\', '/')).TrimEnd('/', '\\');
        }
    }
}
