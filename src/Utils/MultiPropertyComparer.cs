/*
 * Orders items by a list of sort descriptions, moving to the next property only when all earlier
 * ones tie. Each value is read through its property descriptor. Two strings use the natural
 * comparer below, and any other pair uses the default comparer. A descending entry negates its
 * result.
 */
using System.Collections;
using System.ComponentModel;

namespace SyncGantt.Utils
{
    public class MultiPropertyComparer<T> : IComparer<T>
    {
        private readonly ListSortDescriptionCollection _sorts;

        public MultiPropertyComparer(ListSortDescriptionCollection sorts)
        {
            _sorts = sorts;
        }

        public int Compare(T? x, T? y)
        {
            // Null items are handled before any property is read, so they sort first whatever the
            // direction.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            foreach (ListSortDescription sortDesc in _sorts)
            {
                // A description with no property descriptor is skipped.
                PropertyDescriptor prop = sortDesc.PropertyDescriptor!;
                if (prop == null) continue;

                ListSortDirection direction = sortDesc.SortDirection;
                object? valueX = prop.GetValue(x);
                object? valueY = prop.GetValue(y);

                int result;
                if (valueX is string sx && valueY is string sy)
                    result = NaturalStringComparer.Compare(sx, sy);
                else
                    result = Comparer.Default.Compare(valueX, valueY);

                if (result != 0)
                    return direction == ListSortDirection.Ascending ? result : -result;
            }

            return 0;
        }
    }

    /// <summary>Compara cadenas con criterio natural: "WO-10" después de "WO-2".</summary>
    internal static class NaturalStringComparer
    {
        internal static int Compare(string a, string b)
        {
            int i = 0, j = 0;
            int lenA = a.Length, lenB = b.Length;

            while (i < lenA && j < lenB)
            {
                char ca = a[i], cb = b[j];
                bool da = char.IsDigit(ca), db = char.IsDigit(cb);

                if (da && db)
                {
                    // Digit runs compare by numeric value: leading zeros are trimmed, a longer run
                    // is larger, and equal lengths compare ordinally. For example, "WO-10" against
                    // "WO-2" gives 1 because "10" is longer than "2".
                    int si = i; while (i < lenA && char.IsDigit(a[i])) i++;
                    int sj = j; while (j < lenB && char.IsDigit(b[j])) j++;
                    string na = a[si..i], nb = b[sj..j];
                    string ta = na.TrimStart('0'); if (ta.Length == 0) ta = "0";
                    string tb = nb.TrimStart('0'); if (tb.Length == 0) tb = "0";
                    if (ta.Length != tb.Length) return ta.Length < tb.Length ? -1 : 1;
                    int cmp = string.CompareOrdinal(ta, tb);
                    if (cmp != 0) return cmp;
                    // Equal values with different padding sort the shorter run first, so "7" comes
                    // before "007".
                    if (na.Length != nb.Length) return na.Length < nb.Length ? -1 : 1;
                }
                else if (da != db)
                {
                    return da ? 1 : -1; // letras ordenan antes que números
                }
                else
                {
                    if (ca != cb) return ca.CompareTo(cb);
                    i++; j++;
                }
            }

            // When one string runs out first, that string is the shorter prefix and sorts first.
            if (i == lenA && j == lenB) return 0;
            return i == lenA ? -1 : 1;
        }
    }
}
