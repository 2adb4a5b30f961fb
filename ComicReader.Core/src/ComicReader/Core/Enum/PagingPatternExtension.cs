using System.Collections.Generic;
using System.Linq;
using ComicReader.Core.Enum;

namespace ComicReader.Core.Enum
{
    /// <summary>
    /// Converts paging patterns to and from their lowercase text names through one static table.
    /// </summary>
    public static class PagingPatternExtension
    {
        private static readonly Dictionary<string, PagingPattern> Dict;

        static PagingPatternExtension()
        {
            Dict = new Dictionary<string, PagingPattern>();
            Dict.Add("never", PagingPattern.Never);
            Dict.Add("left2right", PagingPattern.Left2right);
            Dict.Add("right2left", PagingPattern.Right2left);
        }

        public static PagingPattern ConvertToPagingPattern(this string pattern)
        {
            // Lookup is case-sensitive, so "Left2Right" or any unknown string gives Never. A null
            // string throws from ContainsKey.
            return Dict.ContainsKey(pattern) ? Dict[pattern] : PagingPattern.Never;
        }

        public static string ToPagingPatternString(this PagingPattern pagingPattern)
        {
            // Returns the key of the first matching entry; a value not in the table, such as a
            // cast integer, gives "never".
            foreach (KeyValuePair<string, PagingPattern> item in Dict.Where(item => item.Value.Equals(pagingPattern)))
            {
                return item.Key;
            }
            return "never";
        }
    }
}
