/*
 * Holds the path of one image file found in a directory.
 */
namespace WelreZa.Utilities
{
    /// <summary>
    /// 目录中的一个图片文件
    /// </summary>
    public sealed class ImageFile
    {
        public ImageFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public string Path { get; private set; }
    }
}
