/*
 * String extensions that find and replace text ignoring case under invariant-culture rules, used
 * for the PATH edits.
 */
using System;
using System.Collections.Generic;

namespace CodeTriggerPreq
{
    public static class Utilities
    {
        public static bool ContainsCaseInsensitive(this string str, string contain)
        {
            return str.IndexOf(contain, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        public static string ReplaceCaseInsensitive(this string str, string oldValue, string newValue)
        {
            int previousIndex = 0;
            string result = str;
            int index = result.IndexOf(oldValue, StringComparison.InvariantCultureIgnoreCase);
            while (index > -1)
            {
                result = result.Remove(index, oldValue.Length);
                result = result.Insert(index, newValue);
                // Searching resumes after the inserted text, so a newValue that contains oldValue
                // is not matched again. Example: "aXbx" with x replaced by yy gives "ayybx", then
                // resumes at 3 and gives "ayybyy".
                previousIndex = index + newValue.Length;
                index = result.IndexOf(oldValue, previousIndex, StringComparison.InvariantCultureIgnoreCase);
            }
            return result;
        }
    }
}
