/*
 * Adds string helpers for checking identifiers, file names and paths, and for changing the case or
 * spacing of names.
 */
using ValtaTo.Common;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace ValtaTo
{
    public static class StringExtension
    {
        public static string UppercaseFirst(this string s)
        {
            // Only the first character is upper-cased, using the current culture. Null and empty
            // strings come back unchanged, so "order" gives "Order".
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        }

        public static bool IsValidClassName(this string s)
        {
            // Null is checked as an empty string, which is never a valid identifier.
            return CodeGenerator.IsValidLanguageIndependentIdentifier(s ?? "");
        }

        /// <summary>
        /// Words written all in upper case are left as they are, and capitals inside a word are kept
        /// ("EmployeeID" stays "EmployeeID", as CsWriterBase.CsVariableName's comment expects).
        /// </summary>
        public static string ToTitleCase(this string s)
        {
            // TextInfo.ToTitleCase lower-cases the rest of each word unless the word is all
            // capitals, and the loop then puts back every original capital. For example,
            // "employeeID" first gives "Employeeid" and is then restored to "EmployeeID".
            char[] t = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s).ToCharArray();
            for (int i = 0; i < t.Length; i++) if (char.IsUpper(s[i])) t[i] = s[i];
            return new string(t);
        }

        public static bool StartsWithNumber(this string s)
        {
            // "2ndTable" gives true, and null or empty gives false.
            return !string.IsNullOrEmpty(s) && char.IsDigit(s[0]);
        }

        /// <summary>
        /// "OrderLineID" gives "Order Line ID".
        /// </summary>
        public static string SplitCamelCase(this string s)
        {
            // The first alternative splits a lower-case letter or digit from a following capital.
            // The second splits a run of capitals before a capital that is followed by a
            // lower-case letter, so "XMLFile" gives "XML File".
            return Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        public static bool IsValidFilename(this string s)
        {
            // Null, empty and whitespace-only names fail.
            return !string.IsNullOrWhiteSpace(s) && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static bool IsValidFilePathname(this string s)
        {
            try
            {
                // Any exception from GetFullPath, for example on null or a malformed path, is
                // caught below and gives false.
                Path.GetFullPath(s);
                return s.Trim().Length > 0 && s.IndexOfAny(Path.GetInvalidPathChars()) < 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetRootRelativePath(this string filespec, string folder)
        {
            return FilePathUtilities.GetRootRelativePath(filespec, folder);
        }
    }
}
