/*
 * Tells whether a file is held open elsewhere by trying to open it exclusively for reading and
 * writing.
 */
using System;
using System.IO;

namespace IxbeVo.IO
{
    /// <summary>
    /// 文件操作扩展
    /// </summary>
    public static class FileEx
    {
        /// <summary>
        /// 判断文件是否被进程占用
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileInUse(string fileName)
        {
            // A missing file counts as not in use; any exception not handled inside IsFileLocked,
            // such as access denied or a bad path, counts as in use.
            try
            {
                if (!File.Exists(fileName))
                {
                    return false;
                }

                var fileInfo = new FileInfo(fileName);
                return IsFileLocked(fileInfo);
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 判断文件是否被进程占用
        /// </summary>
        /// <param name="file"></param>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails with an IOException while any other handle is open on the
                // file, and that failure is the lock signal.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The handle is closed at once so the check itself leaves no lock behind.
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return false;
        }
    }
}
