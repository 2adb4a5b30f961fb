using System.Collections.Generic;
using System.Linq;

namespace WelreZa.Utilities
{
    /// <summary>
    /// 序列扩展（字符串也是字符序列）
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// 序列为 null 或没有元素时返回 true
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
