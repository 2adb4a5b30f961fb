/*
 * Tests whether a folder accepts new files by creating one in it.
 */
using System;
using System.IO;

namespace WelreZa.Utilities
{
    /// <summary>
    /// 路径扩展
    /// </summary>
    public static class PathExtension
    {
        /// <summary>
        /// 能否在该文件夹下新建文件：试建一个临时文件，关闭即删除
        /// </summary>
        public static bool CanCreateFile(this string path)
        {
            try
            {
                // A GUID name avoids existing files; DeleteOnClose removes the file when the using
                // block disposes the stream, so nothing is left behind.
                using (File.Create(Path.Combine(path, Guid.NewGuid().ToString()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                // A missing folder, no permission or an invalid path all give false.
                return false;
            }
        }
    }
}
