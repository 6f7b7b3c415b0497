/*
 * Small LINQ and list helpers: a deep copy of a list made by a JSON round trip, and a median over
 * any values convertible to double, optionally after projecting each item with a selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace MinoVex.Helpers
{
    public static class Extensions
    {
        public static List<T> CloneList<T>(this List<T> oldList)
        {
            string serialized = JsonConvert.SerializeObject(oldList);
            return JsonConvert.DeserializeObject<List<T>>(serialized);
        }

        public static double? Median<TColl, TValue>(
            this IEnumerable<TColl> source, Func<TColl, TValue> selector)
        {
            return source.Select<TColl, TValue>(selector).Median();
        }

        /// <summary>
        /// Median, double for precision
        /// </summary>
        public static double? Median<T>(
            this IEnumerable<T> source)
        {
            // Nulls are dropped before counting, so an all-null or empty input returns null.
            if (Nullable.GetUnderlyingType(typeof(T)) != null)
                source = source.Where(x => x != null);

            int count = source.Count();
            if (count == 0)
                return null;

            // Example: 4,1,3,2 sorts to 1,2,3,4, and count 4 gives midpoint 2, so positions 1 and
            // 2 are averaged to 2.5. For 5,1,3 the midpoint is 1, giving 3.
            source = source.OrderBy(n => n);

            int midpoint = count / 2;
            if (count % 2 == 0)
                return (Convert.ToDouble(source.ElementAt(midpoint - 1)) + Convert.ToDouble(source.ElementAt(midpoint))) / 2.0;
            else
                return Convert.ToDouble(source.ElementAt(midpoint));
        }
    }
}
