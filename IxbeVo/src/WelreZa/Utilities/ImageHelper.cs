/*
 * Reads an image's pixel size from its file and turns an ImageType into its index.
 */
using System;
using System.Drawing;
using System.IO;

namespace WelreZa.Utilities
{
    /// <summary>
    /// 图片信息
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 读取图片的类型和尺寸（不解码像素），读不出时尺寸为空
        /// </summary>
        public static Tuple<ImageType, Size> GetDimensionsEx(this string path)
        {
            try
            {
                // Passing false for validation lets GDI+ read the size without checking all image
                // data; the stream must stay open while the Image exists, hence the nested usings.
                using (var stream = File.OpenRead(path))
                using (var image = Image.FromStream(stream, false, false))
                {
                    return Tuple.Create(ImageType.IMAGE1, image.Size);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or an unsupported format, gives Size.Empty,
                // 0 by 0, instead of an exception.
                return Tuple.Create(ImageType.IMAGE1, Size.Empty);
            }
        }

        /// <summary>
        /// 图片类型的序号
        /// </summary>
        public static int GetImageTypeIndex(this ImageType imageType)
        {
            // The index follows the enum's declaration order: IMAGE1 is 0.
            return (int)imageType;
        }
    }
}
