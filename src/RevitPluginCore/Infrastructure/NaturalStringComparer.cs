/*
 * Compares strings piece by piece. Runs of digits at the same position are compared as numbers,
 * and every other character is compared one at a time, case-insensitively in the current culture.
 * A null on either side falls back to a plain culture comparison.
 */
using System;
using System.Collections.Generic;

namespace RevitPluginCore.Infrastructure
{
    /// <summary>
    /// Сравнение строк с числами по значению чисел: "П2" идёт раньше "П10"
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;

                    // Числа сравниваются без ведущих нулей: сначала по длине, потом по цифрам.
                    string a = x.Substring(si, i - si).TrimStart('0');
                    string b = y.Substring(sj, j - sj).TrimStart('0');
                    // Comparing trimmed lengths first avoids parsing, so digit runs of any length
                    // cannot overflow. With "П2" against "П10", the runs "2" and "10" differ in
                    // length, so "П2" comes first; "007" against "7" both trim to "7" and compare
                    // equal.
                    int result = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                    if (result != 0) return result;
                }
                else
                {
                    int result = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }

            // When all compared pieces are equal, the string with fewer characters left sorts
            // first; "П1" sorts before "П1а".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
