/*
 * Holds a copied list of pages with indexed access, count, total height and enumeration. Clear
 * empties it in place, which every holder of the same instance sees.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ComicReader.Core.Data
{
    public sealed class ImageDataCollection : IEnumerable<ImageData>
    {
        private readonly List<ImageData> _imageDataList;

        public ImageDataCollection(IEnumerable<ImageData> imageDatalist)
        {
            // ToList copies the sequence, so later changes to the caller's source do not reach
            // this collection.
            _imageDataList = imageDatalist.ToList();
        }

        public ImageData this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return _imageDataList[index]; }
        }

        public int Count
        {
            get { return _imageDataList.Count; }
        }

        public int Height
        {
            get
            {
                // Recomputed on each call, and 0 when the collection is empty.
                return _imageDataList.Sum(imageData => imageData.Height);
            }
        }

        public IEnumerator<ImageData> GetEnumerator()
        {
            return _imageDataList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _imageDataList.GetEnumerator();
        }

        /// <summary>
        /// 清除加载的图片
        /// </summary>
        public void Clear()
        {
            _imageDataList.Clear();
        }
    }
}
