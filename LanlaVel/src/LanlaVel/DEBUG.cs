/*
 * Debug-only console helpers: the Conditional attribute drops calls to the three public methods
 * unless DEBUG is defined where they are called. PrintException writes a red summary built by
 * ReadableException. That summary keeps the message and rewrites stack frames carrying the
 * location and line-number markers as file-and-line entries. When no frame can be read, it falls
 * back to the message alone.
 */
using PID = System.Int32;
using PROCESS_NAME = System.String;
using PROCESS_INFO = System.String;
using PROCESS_TITLE = System.String;
using PROCESS_VERSION = System.String;
using PROCESS_WORKING_PATH = System.String;
using SITE_PACK_NAME = System.String;

using BOOL = System.Boolean;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace LanlaVel
{
    public static class DEBUG
    {
        /// <summary>
        /// 显示调试信息
        /// </summary>
        /// <param name="info">调试信息</param>
        [Conditional("DEBUG")]
        public static void Dump(string info)
        {
            Console.WriteLine(info);
        }

        [Conditional("DEBUG")]
        public static void Dump(string format, string info)
        {
            Console.WriteLine(format, info);
        }

        [Conditional("DEBUG")]
        public static void PrintException(Exception e)
        {
            // Resetting first and setting White after writing leaves the console white rather than
            // in its former colour.
            Console.ResetColor();
            Console.ForegroundColor = ConsoleColor.Red;
            Console.Write(ReadableException(e));
            Console.ResetColor();
            Console.ForegroundColor = ConsoleColor.White;
        }

        /// <summary>
        /// 异常转为可读的解释信息
        /// </summary>
        /// <param name="e">异常对象实例</param>
        /// <param name="usefileEOF">true:文件尾部换行符使用\r\n, false:文件尾部换行符\n</param>
        /// <returns></returns>
        private static string ReadableException(Exception e, bool usefileEOF = false)
        {
            if (e == null)
            {
                return "Canot Readable a null Exception";
            }

            //文件尾部的换行  即\r\n
            string enter = "\n";
            if (usefileEOF)
            {
                enter = "\r\n";
            }

            StringBuilder sbuild = new StringBuilder();

            //将报错信息的所有堆栈底的错误信息也获取出来 
            string[] split = e.StackTrace == null ? null : e.StackTrace.Split('\n');
            // A null StackTrace, as on an exception that was never thrown, gives zero lines and
            // the message-only result.
            int length = split == null ? 0 : split.Length;

            sbuild = sbuild
                     .Append(enter)
                     .Append("★:")
                     .Append(e.Message);

            // Snapshot taken before the separator is added; it is returned when no frame is
            // readable.
            string messageOnly = sbuild.ToString();
            if (length == 0)
            {
                sbuild.Append(enter);
                return sbuild.ToString();
            }

            string[] markers = new[] {
                                "①" ,  "②" , "③" , "④" ,"⑤"  , "⑥" , "⑦" , "⑧" , "⑨" , "⑩" ,
								"⑾" , "⑿" , "⒀" , "⒁" , "⒂" ,  "⒃" , "⒄" ,"⒅" , "⒆" , "⒇" };

            sbuild = sbuild.Append(enter).Append("────────────────────────").Append(enter);
            int count = 0;
            for (int i = 0; i < length; i++)
            {
                // At most 20 lines, so markers[i] stays in range.
                if (i >= 20) { break; }//超過20行摺疊一下

                // The innermost frames up to the cap, the throw site (index 0) last.
                int index = Math.Min(length, 20) - 1 - i;
                if (index >= 0)
                {
                    //找出这一句报错的完整解释

                    if (split != null)
                    {
                        string splitItem = split[index].Trim();
                        // A frame is used only if both markers are present: the path lies between
                        // them and the line number follows the second one.
                        int locationPos = splitItem.IndexOf("位置", System.StringComparison.Ordinal);
                        int lineNumberPos = splitItem.IndexOf("行号", System.StringComparison.Ordinal);
                        if (locationPos == -1 || lineNumberPos == -1) { continue; }//这里有一种，本段字符串完全无法解释的情况
                        // Markers are indexed by loop step, so skipped frames leave gaps in the
                        // numbering.
                        sbuild.Append(markers[i] + ":")
                              .Append(ReadableLineInfo(splitItem, locationPos, lineNumberPos))
                              .Append(enter);

                    }



                    //用来判断是否有报警信息
                    count++;
                }
            }
            // The closing rule is appended even when no frame was readable, but that text is then
            // discarded.
            sbuild.Append("────────────────────────")
                  .Append(enter);

            //没有新的解释 就用回原来的
            if (count > 0)
            {
                // count grows only for frames that were formatted.
                return sbuild.ToString();
            }
            return messageOnly + enter;

        }

        private static string ReadableLineInfo(string exceptionLine, int pos, int numpos)
        {
            Debug.Assert(pos >= 0);
            Debug.Assert(numpos >= 0);
            // Skips the two-character location marker and keeps the text up to the line marker,
            // then splits it on backslashes. For "x 位置 C:\src\b.cs:行号 7", the path part is "
            // C:\src\b.cs:", the last piece is "b.cs:" and the line number is " 7".
            var strArr = exceptionLine.Substring(pos + 2, numpos - pos - 2)
                                      .Split('\\');
            string filename = strArr[strArr.Length - 1];
            String lineNumber = exceptionLine.Substring(numpos + 2);
            return "文件：" + filename + ",行号:" + lineNumber;
        }
    }
}
