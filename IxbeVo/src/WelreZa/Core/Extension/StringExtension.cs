/*
 * Reads an image's sequence number from the digits in its file name.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace WelreZa.Core.Extension
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// The lookahead accepts only a digit run with no digit after it: for "vol2_015" it matches
        /// "015".
        /// </summary>
        private static readonly Regex LastNumber = new Regex(@"\d+(?!.*\d)");

        /// <summary>
        /// 文件名中的图片序号（从1开始），取文件名中最后一段数字，如 "003.jpg" 为 3；没有数字时为 0
        /// </summary>
        public static int ExtractImageIndexFromPath(this string path)
        {
            var match = LastNumber.Match(Path.GetFileNameWithoutExtension(path));
            int index;
            // "015" parses as 15; a run too long for int, such as eleven nines, fails TryParse and
            // gives 0 as if no digits were found.
            return match.Success && int.TryParse(match.Value, out index) ? index : 0;
        }
    }
}
