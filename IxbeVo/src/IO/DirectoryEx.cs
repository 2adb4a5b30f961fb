/*
 * Directory helpers: one returns a directory after creating it if needed, the other lists the
 * image files it holds by extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelreZa.Utilities;

namespace IxbeVo.IO
{
    /// <summary>
    /// 目录操作扩展
    /// </summary>
    public static class DirectoryEx
    {
        /// <summary>
        /// 获取目录，不存在时创建
        /// </summary>
        public static DirectoryInfo GetOrCreate(string path)
        {
            // Creates missing parent folders too, and for an existing directory just returns its
            // info.
            return Directory.CreateDirectory(path);
        }

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// 枚举目录中的图片文件，目录不存在时为空
        /// </summary>
        public static IEnumerable<ImageFile> EnumerateImageFiles(string path)
        {
            // Checking first turns a missing directory into an empty sequence instead of an
            // exception.
            if (!Directory.Exists(path))
                return Enumerable.Empty<ImageFile>();
            // Lists top-level files only, lazily; extensions are lower-cased first, so "A.JPG"
            // matches.
            return Directory.EnumerateFiles(path)
                            .Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                            .Select(file => new ImageFile(file));
        }
    }
}
