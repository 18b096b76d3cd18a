// Stand-in for the proprietary Peru framework's StringComparer: natural sort order, in which runs
// of digits compare as numbers ("Take 9" before "Take 10"), letters compare without case, and
// symbols and spaces are ignored.
using System;

namespace Peru
{
    public enum StringComparerType
    {
        SortOrderIngnoreSymbols
    }

    public class StringComparer : IDisposable
    {
        private StringComparer()
        {
        }

        public static StringComparer CreateStringComparer(StringComparerType type)
        {
            return new StringComparer();
        }

        /// <summary>
        /// Below 0 when s1 sorts before s2, 0 when equal, above 0 otherwise. Strings that differ
        /// only in symbols, case or leading zeros fall back to ordinal order, so only equal
        /// strings give 0.
        /// </summary>
        public int CompareStrings(string s1, string s2)
        {
            int i = 0;
            int j = 0;
            while (true)
            {
                while (i < s1.Length && !char.IsLetterOrDigit(s1[i]))
                {
                    i++;
                }
                while (j < s2.Length && !char.IsLetterOrDigit(s2[j]))
                {
                    j++;
                }
                if (i >= s1.Length || j >= s2.Length)
                {
                    break;
                }
                int result;
                if (char.IsAsciiDigit(s1[i]) && char.IsAsciiDigit(s2[j]))
                {
                    result = compareNumbers(s1, ref i, s2, ref j);
                }
                else
                {
                    result = string.Compare(s1, i, s2, j, 1, StringComparison.CurrentCultureIgnoreCase);
                    i++;
                    j++;
                }
                if (result != 0)
                {
                    return result;
                }
            }
            if (i < s1.Length)
            {
                return 1;
            }
            if (j < s2.Length)
            {
                return -1;
            }
            return string.CompareOrdinal(s1, s2);
        }

        /// <summary>
        /// Compares the digit runs at i and j by value and moves both past their run.
        /// </summary>
        private static int compareNumbers(string s1, ref int i, string s2, ref int j)
        {
            string n1 = readDigits(s1, ref i).TrimStart('0');
            string n2 = readDigits(s2, ref j).TrimStart('0');
            if (n1.Length != n2.Length)
            {
                return n1.Length - n2.Length;
            }
            return string.CompareOrdinal(n1, n2);
        }

        private static string readDigits(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && char.IsAsciiDigit(s[i]))
            {
                i++;
            }
            return s.Substring(start, i - start);
        }

        /// <summary>
        /// A comparer holds no native resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
