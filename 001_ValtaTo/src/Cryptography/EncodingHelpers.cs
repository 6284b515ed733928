/*
 * Static helpers for text and byte conversions: a five-bit-per-character serial encoding using the
 * custom Base32Alphabet, URL query building with form-style percent encoding, hex and GUID
 * formatting, multi-character string splitting, and small byte-array utilities. The Base32 pair
 * packs bits least-significant first, so Base32Decode reverses Base32Encode when hyphens are
 * stripped. BuildQueryString passes each value through UrlEncode, which reaches UrlEncodeBytes and
 * its IsUnreservedChar and ToHexDigit helpers. SplitByDelimiters calls FindDelimiters to record
 * match positions and lengths, then BuildSplitResult to cut the string at them. The only state is
 * a set of static strings read by the encoding, filtering and backtick-escaping methods.
 */
namespace Cryptography
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    internal sealed class EncodingHelpers
    {
        internal const char BacktickChar = '`';
        internal const char TildeChar = '~';
        internal const string BangText = "!";
        internal const string TildeBangText = "~!";
        /// <summary>
        /// Character set kept by FilterBase64Chars; anything not in it is dropped.
        /// </summary>
        private static readonly string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
        /// <summary>
        /// Thirty-two symbols whose index is the five-bit value in Base32Encode and Base32Decode;
        /// changing their order or content breaks decoding of any code produced earlier.
        /// </summary>
        internal static string Base32Alphabet = "U9VWT2FG3Q7RS0AC1DEYMNX6P8HJ4KL5";
        internal static string BacktickMarker = BacktickChar.ToString();
        /// <summary>
        /// A backtick escapes to a tilde followed by a backtick.
        /// </summary>
        internal static string EscapedBacktickMarker = TildeChar + BacktickMarker;

        /// <summary>
        /// Converts a shell-style wildcard into an anchored regex: '?' matches one character, '*'
        /// any run, and a backslash makes the next character literal. For example "a*.txt" becomes
        /// "^a.*\.txt$".
        /// </summary>
        internal static string WildcardToRegex(string pattern)
        {
            StringBuilder builder = new StringBuilder(pattern.Length + 8);
            builder.Append("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch;
                switch ((ch = pattern[i]))
                {
                    case '?':
                        builder.Append(".");
                        break;

                    case '*':
                        builder.Append(".*");
                        break;

                    default:
                        // 0x5c is the backslash escape; a backslash that is the last character has
                        // nothing to escape and is dropped.
                        if (ch != 0x5c)
                        {
                            builder.Append(Regex.Escape(pattern[i].ToString()));
                        }
                        else if (i < (pattern.Length - 1))
                        {
                            // Pre-increment consumes the escaped character so the loop does not
                            // read it again as a wildcard.
                            builder.Append(Regex.Escape(pattern[++i].ToString()));
                        }
                        break;
                }
            }
            builder.Append("$");
            return builder.ToString();
        }

        internal static bool IsNullOrEmpty(string value) => 
            ((value == null) || (value.Length == 0));

        /// <summary>
        /// Returns a new array with the same bytes so callers can change it without touching the
        /// source; null stays null.
        /// </summary>
        internal static byte[] CloneBytes(byte[] source)
        {
            if (source == null)
            {
                return null;
            }
            byte[] copy = new byte[source.Length];
            source.CopyTo(copy, 0);
            return copy;
        }

        /// <summary>
        /// Null and empty arrays both count as all zero and return true.
        /// </summary>
        internal static bool IsAllZero(byte[] data)
        {
            if (data != null)
            {
                foreach (byte num in data)
                {
                    if (num != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Drops zero bytes from the end only; for example {1,0,2,0,0} gives {1,0,2}. Returns null,
        /// not an empty array, when the input is empty or entirely zero.
        /// </summary>
        internal static byte[] TrimTrailingZeros(byte[] source)
        {
            if (source == null)
            {
                return null;
            }
            int index = source.Length - 1;
            while (index >= 0)
            {
                if (source[index] != 0)
                {
                    break;
                }
                index--;
            }
            if (index == -1)
            {
                return null;
            }
            byte[] buffer = new byte[index + 1];
            for (index = 0; index < buffer.Length; index++)
            {
                buffer[index] = source[index];
            }
            return buffer;
        }

        /// <summary>
        /// Reads up to the first four bytes as a little-endian integer, so {0x01,0x02} gives 0x0201
        /// = 513. Shorter arrays just give fewer bytes, and null throws.
        /// </summary>
        internal static Edition ParseEdition(byte[] data)
        {
            uint num = 0;
            int index = 0;
            while (true)
            {
                if (index >= 4)
                {
                    break;
                }
                if (index >= data.Length)
                {
                    break;
                }
                num = unchecked((uint) (num | (data[index] << (8 * index))));
                index++;
            }
            // Clearing the top bit keeps the value non-negative when cast to int, even if the
            // fourth byte is 0x80 or more.
            num &= 0x7fffffff;
            return (Edition) ((int) num);
        }

        /// <summary>
        /// Hands the path to the operating system shell with the "open" verb, so the registered
        /// handler opens it in a maximized window.
        /// </summary>
        internal static void OpenMaximized(string path)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(path, string.Empty);
            startInfo.UseShellExecute = true;
            startInfo.Verb = "open";
            startInfo.WindowStyle = ProcessWindowStyle.Maximized;
            Process.Start(startInfo);
        }

        internal static bool IsNullOrEmpty(Array array) => 
            ((array == null) || (array.Length == 0));

        internal static string FormatGuid(string value) => 
            FormatGuid(value, false);

        /// <summary>
        /// Hashes the text with algorithm id 0x8003 and shows the digest as a braced GUID with one
        /// extra digit before the closing brace. Null input gives an empty string, an empty or null
        /// hash gives null, and any exception, such as a digest that is not 16 bytes long for the
        /// Guid constructor, also gives an empty string.
        /// </summary>
        internal static string FormatGuid(string value, bool reverse)
        {
            try
            {
                byte[] buffer;
                if (value == null)
                {
                    return string.Empty;
                }
                if (IsNullOrEmpty(buffer = CryptoHelper.ComputeHash(value, 0x8003)))
                {
                    return null;
                }
                // Reversal happens before both the Guid is built and the extra digit is chosen, so
                // both depend on the reversed order.
                if (reverse)
                {
                    Array.Reverse(buffer);
                }
                Guid guid = new Guid(buffer);
                string str = guid.ToString("B");
                // The extra digit is the first byte modulo 9; a first byte of 20 turns the closing
                // "}" into "2}".
                return str.Replace("}", (((int) (buffer[0] % 9)).ToString() + "}"));
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Pairs names[i] with values[i]; only values are URL-encoded, so names must already be
        /// safe. For example names {"a","b"} and values {"x y","1"} give "a=x+y&amp;b=1". A null
        /// names array or a values array shorter than names throws inside the try and returns an
        /// empty string.
        /// </summary>
        internal static string BuildQueryString(string[] names, string[] values)
        {
            string str = string.Empty;
            StringBuilder builder = new StringBuilder();
            try
            {
                int index = 0;
                while (true)
                {
                    if (index >= names.Length)
                    {
                        str = builder.ToString();
                        break;
                    }
                    if (index > 0)
                    {
                        builder.Append("&");
                    }
                    builder.Append(names[index]);
                    builder.Append("=");
                    builder.Append(UrlEncode(values[index]));
                    index++;
                }
            }
            catch
            {
                str = string.Empty;
            }
            return str;
        }

        /// <summary>
        /// Adds a slash only when baseUrl lacks a trailing one; a leading slash on relativePath is
        /// kept as is.
        /// </summary>
        internal static string CombineUrl(string baseUrl, string relativePath)
        {
            string str = baseUrl;
            if (str.EndsWith("/"))
            {
                return (str + relativePath);
            }
            return (str + "/" + relativePath);
        }

        /// <summary>
        /// Keeps only characters from Base64Chars, so whitespace, hyphens and line breaks are
        /// removed before Base64 decoding.
        /// </summary>
        internal static string FilterBase64Chars(string value)
        {
            StringBuilder builder = new StringBuilder(value.Length);
            CharEnumerator enumerator = value.GetEnumerator();
            while (enumerator.MoveNext())
            {
                char ch = enumerator.Current;
                if (Base64Chars.IndexOf(ch) != -1)
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Hyphens are removed first, so grouped codes decode the same as ungrouped ones. Each
        /// character adds five bits above the bits already held, and a byte is emitted whenever
        /// eight or more are buffered, lowest bits first. Output length is floor(length * 5 / 8);
        /// eight characters give five bytes, and leftover bits under eight are dropped. Null,
        /// empty, or any character outside the alphabet returns null.
        /// </summary>
        internal static byte[] Base32Decode(string value)
        {
            if ((value != null) && (value.Length != 0))
            {
                try
                {
                    value = value.Replace("-", string.Empty);
                    uint num = 0;
                    int num2 = 0;
                    byte[] buffer = new byte[((value.Length * 5) / 8)];
                    int index = 0;
                    CharEnumerator enumerator = value.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        char c = enumerator.Current;
                        int num4 = Base32Alphabet.IndexOf(c);
                        if (num4 == -1)
                        {
                            // Thrown only to leave the loop; the catch below turns it into a null
                            // result.
                            throw new ArgumentException("Serial code is in incorrect format");
                        }
                        num |= (uint) (num4 << num2);
                        num2 += 5;
                        if (num2 >= 8)
                        {
                            num2 -= 8;
                            buffer[index++] = (byte) (num & 0xff);
                            num = num >> 8;
                        }
                    }
                    return buffer;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Flips every bit in place, so calling it twice restores the original bytes.
        /// </summary>
        internal static void InvertBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte) ~buffer[i];
            }
        }

        /// <summary>
        /// With no separators, falls back to String.Split on whitespace. Otherwise every separator
        /// match is found and the string is cut there; if nothing matches, the whole string is the
        /// single element.
        /// </summary>
        [ComVisible(false)]
        internal static string[] SplitByDelimiters(string value, string[] separators)
        {
            if ((separators != null) && (separators.Length != 0))
            {
                // Sized to the string length because at most one delimiter can start at each
                // character.
                int[] numArray = new int[value.Length];
                int[] numArray2 = new int[value.Length];
                int num = FindDelimiters(value, separators, ref numArray, ref numArray2);
                if (num == 0)
                {
                    return new string[] { value };
                }
                return BuildSplitResult(value, numArray, numArray2, num, 0x7fffffff);
            }
            return value.Split((char[]) null);
        }

        /// <summary>
        /// Scans left to right and at each position tries the separators in array order; the first
        /// one that matches wins and the scan jumps past it, so matches never overlap. Fills
        /// positions and lengths and returns how many were found. Null or empty separators are
        /// skipped.
        /// </summary>
        internal static int FindDelimiters(string value, string[] separators, ref int[] positions, ref int[] lengths)
        {
            int index = 0;
            int num2 = positions.Length;
            int num3 = 0;
            while (true)
            {
                if (num3 >= value.Length)
                {
                    break;
                }
                if (index >= num2)
                {
                    break;
                }
                for (int i = 0; i < separators.Length; i++)
                {
                    string separator = separators[i];
                    if (!IsNullOrEmpty(separator))
                    {
                        int num5 = separator.Length;
                        if ((value[num3] == separator[0]) && (num5 <= (value.Length - num3)))
                        {
                            // A one-character separator already matched its first character, so
                            // the ordinal compare is only needed for longer ones.
                            if ((num5 == 1) || (string.CompareOrdinal(value, num3, separator, 0, num5) == 0))
                            {
                                positions[index] = num3;
                                lengths[index] = num5;
                                index++;
                                // Subtracting one makes up for the num3++ at the end of the loop,
                                // leaving the scan on the first character after the separator.
                                num3 += num5 - 1;
                                break;
                            }
                            continue;
                        }
                    }
                }
                num3++;
            }
            return index;
        }

        /// <summary>
        /// Cuts value at the first delimiterCount delimiters, limited to count - 1 so there are at
        /// most count pieces. A null lengths array treats every delimiter as one character long.
        /// Text after the last delimiter used becomes the final piece. For "a,b," split on ",",
        /// positions {1,3} give {"a","b",""}.
        /// </summary>
        internal static string[] BuildSplitResult(string value, int[] positions, int[] lengths, int delimiterCount, int count)
        {
            int index = 0;
            int num2 = 0;
            int num3 = delimiterCount;
            count--;
            if (num3 > count)
            {
                num3 = count;
            }
            string[] strArray = new string[num3 + 1];
            for (int i = 0; i < num3; i++)
            {
                if (index >= value.Length)
                {
                    break;
                }
                strArray[num2++] = value.Substring(index, positions[i] - index);
                index = positions[i] + ((lengths == null) ? 1 : lengths[i]);
            }
            if ((index < value.Length) && (num3 >= 0))
            {
                strArray[num2] = value.Substring(index);
                return strArray;
            }
            // The string ended exactly at a delimiter, so the final piece is an empty string
            // instead of being left null.
            if (num2 == num3)
            {
                strArray[num2] = string.Empty;
            }
            return strArray;
        }

        /// <summary>
        /// Emits one character per five bits, least significant bits first, so n bytes yield
        /// ceil(8n / 5) characters; num4 is the bit offset in the current byte. For the single byte
        /// 0xFF the first group is 31, and the second takes the top three bits (7) with zero
        /// padding, giving two characters that Base32Decode turns back into one byte. Null or empty
        /// input returns an empty string.
        /// </summary>
        internal static string Base32Encode(byte[] data)
        {
            if ((data != null) && (data.Length != 0))
            {
                string str = string.Empty;
                uint num = 0;
                uint num2 = 0;
                uint num3 = 0;
                int num4 = 0;
                int index = 0;
                while (index < data.Length)
                {
                    num = data[index];
                    num = num >> num4;
                    num = (num & 0x1f);
                    num2 = 0;
                    // An offset above 3 means the five-bit group runs past this byte, so its top
                    // (num4 - 3) bits come from the low bits of the next byte, or from zeros after
                    // the last byte.
                    if ((num4 - 3) > 0)
                    {
                        int num6;
                        if (index != (data.Length - 1))
                        {
                            num6 = data[index + 1];
                        }
                        else
                        {
                            num6 = 0;
                        }
                        num2 = (uint) num6;
                        num2 = num2 & ((1u << (num4 - 3)) - 1u);
                        num2 = num2 << (8 - num4);
                    }
                    num3 = num + num2;
                    str = str + Base32Alphabet[(int) num3];
                    num4 += 5;
                    if (num4 >= 8)
                    {
                        index++;
                        num4 -= 8;
                    }
                }
                return str;
            }
            return string.Empty;
        }

        /// <summary>
        /// Form-style encoding of the UTF-8 bytes: a space becomes '+', and any other byte outside
        /// IsUnreservedChar becomes %xx in lowercase hex.
        /// </summary>
        internal static string UrlEncode(string value)
        {
            if (value == null)
            {
                return null;
            }
            return UrlEncode(value, Encoding.UTF8);
        }

        internal static string UrlEncode(string value, Encoding encoding)
        {
            if (value == null)
            {
                return null;
            }
            byte[] buffer = UrlEncodeToBytes(value, encoding);
            return Encoding.ASCII.GetString(buffer, 0, buffer.Length);
        }

        internal static byte[] UrlEncodeToBytes(string value, Encoding encoding)
        {
            if (value == null)
            {
                return null;
            }
            byte[] bytes = encoding.GetBytes(value);
            return UrlEncodeBytes(bytes, 0, bytes.Length, false);
        }

        /// <summary>
        /// The first pass counts spaces and bytes needing escapes so the output can be sized
        /// exactly: spaces keep one byte, escapes take three. With nothing to change and
        /// alwaysCreateNewArray false, the input array itself is returned, not a copy.
        /// </summary>
        private static byte[] UrlEncodeBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewArray)
        {
            int num = 0;
            int num2 = 0;
            for (int i = 0; i < count; i++)
            {
                // Bytes of 0x80 and up, such as UTF-8 sequences, are never unreserved, so "é" (C3
                // A9) becomes "%c3%a9".
                char c2 = (char) bytes[offset + i];
                if (c2 == ' ')
                {
                    num++;
                }
                else if (!IsUnreservedChar(c2))
                {
                    num2++;
                }
            }
            if (!alwaysCreateNewArray && ((num == 0) && (num2 == 0)))
            {
                return bytes;
            }
            byte[] buffer = new byte[count + (num2 * 2)];
            int index = 0;
            for (int j = 0; j < count; j++)
            {
                byte num5 = bytes[offset + j];
                char ch2 = (char) num5;
                if (IsUnreservedChar(ch2))
                {
                    buffer[index++] = num5;
                    continue;
                }
                if (ch2 == ' ')
                {
                    buffer[index++] = 0x2b;
                    continue;
                }
                buffer[index++] = 0x25;
                buffer[index++] = (byte) ToHexDigit(num5 >> 4 & 15);
                buffer[index++] = (byte) ToHexDigit(num5 & 15);
            }
            return buffer;
        }

        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–15 to 'a'–'f'; only values 0 to 15 give hex digits.
        /// </summary>
        internal static char ToHexDigit(int value)
        {
            if (value <= 9)
            {
                return (char) (value + 0x30);
            }
            return (char) ((value - 10) + 0x61);
        }

        /// <summary>
        /// Letters, digits and the marks ! ' ( ) * - . _ pass through unescaped; everything else,
        /// space included, returns false.
        /// </summary>
        internal static bool IsUnreservedChar(char ch)
        {
            if ((((ch < 'a') || (ch > 'z')) && ((ch < 'A') || (ch > 'Z'))) && ((ch < '0') || (ch > '9')))
            {
                switch (ch)
                {
                    case '!':
                    case '\'':
                    case '(':
                    case ')':
                    case '*':
                    case '-':
                    case '.':
                    case '_':
                        break;

                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Two lowercase digits per byte; null gives an empty string instead of throwing.
        /// </summary>
        internal static string ToHexString(byte[] bytes)
        {
            if (bytes != null)
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads two hex digits per byte; a trailing odd character is ignored, and non-hex text
        /// throws FormatException.
        /// </summary>
        internal static byte[] FromHexString(string hex)
        {
            byte[] buffer = new byte[hex.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return buffer;
        }

        /// <summary>
        /// Any exception, from a null array or a range that runs past either array, is reported as
        /// false; a length of zero returns true.
        /// </summary>
        internal static bool MatchesAt(byte[] first, int firstOffset, byte[] second, int secondOffset, int length)
        {
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (first[firstOffset + i] != second[secondOffset + i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Total length is summed first so the result is allocated once; a null element throws.
        /// </summary>
        internal static byte[] ConcatArrays(byte[][] arrays)
        {
            int length = 0;
            foreach (byte[] buffer in arrays)
            {
                length += buffer.Length;
            }
            byte[] destinationArray = new byte[length];
            int destinationIndex = 0;
            foreach (byte[] buffer2 in arrays)
            {
                buffer2.CopyTo(destinationArray, destinationIndex);
                destinationIndex += buffer2.Length;
            }
            return destinationArray;
        }

        /// <summary>
        /// Keeps the bytes at even indices, so {1,0,2,0} gives {1,2}; for an odd length the last
        /// byte is dropped.
        /// </summary>
        internal static byte[] TakeEveryOther(byte[] data)
        {
            byte[] buffer = new byte[data.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = data[i * 2];
            }
            return buffer;
        }

        /// <summary>
        /// Inserts separator after every chunkSize characters, for example "ABCDEFGH" with "-" and
        /// 3 gives "ABC-DEF-GH". The trailing separator added after the last chunk is then removed.
        /// </summary>
        internal static string ChunkWithSeparator(string value, string separator, int chunkSize)
        {
            int startIndex = 0;
            string str = string.Empty;
            while (startIndex < value.Length)
            {
                str = ((str + value.Substring(startIndex, Math.Min(chunkSize, value.Length - startIndex))) + separator);
                startIndex += chunkSize;
            }
            if (str.EndsWith(separator))
            {
                str = str.Substring(0, str.Length - separator.Length);
            }
            return str;
        }

        /// <summary>
        /// head gets bytes [0, offset) and tail the rest; offset must be between 0 and
        /// source.Length or Array.Copy throws.
        /// </summary>
        internal static void SplitBytesAt(byte[] source, out byte[] head, out byte[] tail, int offset)
        {
            head = new byte[offset];
            Array.Copy(source, 0, head, 0, offset);
            tail = new byte[source.Length - offset];
            Array.Copy(source, offset, tail, 0, tail.Length);
        }

        /// <summary>
        /// Prefixes each backtick with a tilde. An existing "~`" becomes "~~`", which
        /// UnescapeBacktick turns back into "~`", so the pair round-trips.
        /// </summary>
        internal static string EscapeBacktick(string value)
        {
            if (value.IndexOf(BacktickMarker) != -1)
            {
                return value.Replace(BacktickMarker, EscapedBacktickMarker);
            }
            return value;
        }

        internal static string UnescapeBacktick(string value) => 
            value.Replace(EscapedBacktickMarker, BacktickMarker);
    }
}
