/*
 * Describes one page image: its index, file path, type and pixel size, plus its vertical
 * placement, where Bottom is Top plus Height; Top 1200 with Height 800 gives Bottom 2000.
 */
using System.Drawing;
using WelreZa.Utilities;

namespace ComicReader.Core.Data
{
    public class ImageData
    {
        private readonly Size _size;

        /// <summary>
        /// A public lock object that callers loading this image can share; nothing in this class
        /// locks it.
        /// </summary>
        public readonly object ImageLoadLocker = new object();

        public ImageData(int index, string path, int top, Size size, ImageType type)
        {
            Index = index;
            Path = path;
            Top = top;
            ImageType = type;
            _size = size;
        }

        public int Index { get; private set; }

        public string Path { get; private set; }

        public string Name
        {
            get
            {
                // Strips the folder and extension from the path, e.g. a path ending in 012.jpg
                // gives 012.
                return System.IO.Path.GetFileNameWithoutExtension(Path);
            }
        }

        public int Width
        {
            get { return _size.Width; }
        }

        public int Height
        {
            get { return _size.Height; }
        }

        public int Top { get; private set; }

        public int Bottom
        {
            get { return Top + _size.Height; }
        }

        public ImageType ImageType { get; private set; }
    }
}
