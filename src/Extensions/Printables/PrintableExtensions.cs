using System.Collections.Generic;

namespace Extensions.Printables
{
    public static class PrintableExtensions
    {
        /// <summary>
        /// The items' own strings in brackets, e.g. "[1, 2, 3]"; a null collection gives "null".
        /// </summary>
        public static string ToPrintableString<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return "null";
            }
            List<string> parts = new List<string>();
            foreach (T item in items)
            {
                parts.Add(item == null ? "null" : item.ToString());
            }
            return "[" + string.Join(", ", parts) + "]";
        }
    }
}
