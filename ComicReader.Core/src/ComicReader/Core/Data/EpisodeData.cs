/*
 * Builds one episode's page list from the image files in its directory. Reload maps numbered files
 * to page slots, measures each image, scales every page to a shared width and stacks the pages
 * with running top offsets. A single lock guards the page list and the loaded flag. IsPrepared
 * loads a downloaded episode on first read. GetImageInfo reads one page straight from disk without
 * using the cached list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WelreZa.Core.Extension;
using WelreZa.Utilities;
using ComicReader.Core.Keys;
using IxbeVo.IO;
using IOPath = System.IO.Path;
namespace ComicReader.Core.Data
{
	public class EpisodeData
	{
	    /// <summary>
	    /// Guards _isLoaded and the bodies of Reload and Clear; C# lock is reentrant, so the
	    /// IsLoaded setter can run inside Reload's lock.
	    /// </summary>
	    private readonly object _locker = new object();
        public EpisodeData(EpisodeKey key, int imageCount, string path, bool isDownloaded)
		{
            Key = key;
            ImageCount = imageCount;
            Path = path;
            IsDownloaded = isDownloaded;
		    // Reload overwrites Scale for each measured page, so after a load it holds the ratio
		    // of the last page that had a size.
		    Scale = 1.0d;
		}

        public string Path { get; private set; }

        public string Name { get { return IOPath.GetFileName(Path); } }

        public int CurrentImageIndex { get; set; }

        /// <summary>
        /// Reload accepts only file indices from 0 to ImageCount - 1 and creates exactly this many
        /// page slots.
        /// </summary>
        public int ImageCount { get; set; }

        public EpisodeKey Key { get; private set; }

		/// <summary>
		/// Stays null until the first Reload.
		/// </summary>
		public ImageDataCollection Images { get; private set; }

        public int ImageMinWidth { get; private set; }

        public int ImageMinHeight { get; private set; }

        public double Scale { get; private set; }

        public bool IsDownloaded { get; set; }

		private bool _isLoaded = false;
		public bool IsLoaded 
		{
			get 
			{
				lock(_locker)
				    return _isLoaded;
			}
            private set
            {
                lock (_locker)
                    _isLoaded = value;
            }
		}

        /// <summary>
        /// Reading this can trigger a disk scan. An episode that is not downloaded is never
        /// prepared. A scan that finds no usable file leaves IsLoaded false, so the next read scans
        /// again.
        /// </summary>
        public bool IsPrepared
        {
            get
            {
                if (IsDownloaded)
                {
                    if (!IsLoaded)
                        Reload();
                    return IsLoaded;
                }
                return false;
            }
        }

        public bool IsDownloading { get; internal set; }

        public void Load()
        {
            if (IsLoaded)
                return;

            Reload();
        }

        public void Reload()
        {
            lock (_locker)
            {
                // The old collection is emptied in place before a new one replaces it, so code
                // still holding it sees no pages.
                if (Images != null)
                    Images.Clear();

                // The minimum width can only drop below this starting value; slots without a
                // usable file get this square placeholder size.
                ImageMinWidth = 900;
                ImageMinHeight = 900;
                //1.获取已下载好的图片列表
                var imageDict = new Dictionary<int, string>();
                var imageFiles = DirectoryEx.EnumerateImageFiles(Path);
                var imageDatalist = new List<ImageData>();
                foreach (var imageFile in imageFiles)
                {
                    // Indices outside 0..ImageCount-1 are skipped. If two files give the same
                    // index, the one enumerated later wins.
                    var imageIndex = imageFile.Path.ExtractImageIndexFromPath() - 1;//文件名中的索引从1开始
                    if (imageIndex >= 0 && imageIndex < ImageCount)
                        imageDict[imageIndex] = imageFile.Path;
                }

                // With no usable file, the list stays empty and IsLoaded ends up false.
                if (imageDict.Count > 0)
                {
                    //获取最小图片宽度
                    var dimensions =
                        imageDict.Select(pair =>
                                         new
                                             {
                                                 ID = pair.Key,
                                                 Info =
                                         pair.Value.GetDimensionsEx()
                                             })
                                 .ToDictionary(item => item.ID, item => item.Info);

                    foreach (var pair in dimensions)
                    {
                        var width = pair.Value.Item2.Width;
                        // Widths of 250 or less are ignored. For example, widths 1200, 800 and 200
                        // give a minimum of 800; if every width is 900 or more, the minimum stays
                        // 900.
                        if (width > 250 && width < ImageMinWidth)
                            ImageMinWidth = width;
                    }
                    //根据图片宽度修改图片显示尺寸
                    var height = 0;
                    // Every slot from 0 to ImageCount-1 gets an entry; a missing page keeps an
                    // empty path and the placeholder size.
                    for (var i = 0; i < ImageCount; i++)
                    {
                        var imagePath = string.Empty;
                        var imageSize = new Size(ImageMinWidth, ImageMinHeight);
                        var imageType = ImageType.IMAGE1;
                        if (imageDict.ContainsKey(i))
                        {
                            imagePath = imageDict[i];
                            var tuple = dimensions[i];
                            imageType = tuple.Item1;
                            imageSize = tuple.Item2;

                            // An image whose size could not be read is treated like a missing
                            // page.
                            if (imageSize.IsEmpty)
                            {
                                imagePath = string.Empty;
                                imageSize = new Size(ImageMinWidth, ImageMinHeight);
                            }
                            else
                            {
                                // Each page is scaled to the shared width. For example, 1200x1800
                                // with a minimum of 800 gives a scale of 0.667 and a size of
                                // 800x1200. The height is truncated to an int.
                                Scale = ImageMinWidth * 1.0 / imageSize.Width;
                                imageSize.Height = (int)(imageSize.Height * Scale);
                                imageSize.Width = ImageMinWidth;
                            }
                        }

                        // height is the running top offset: each page starts where the previous
                        // pages' heights end.
                        imageDatalist.Add(new ImageData(i, imagePath, height, imageSize, imageType));
                        height += imageSize.Height;
                    }
                }
                Images = new ImageDataCollection(imageDatalist);
                // True only when at least one slot exists, so an ImageCount of 0 also leaves the
                // episode unloaded.
                IsLoaded = Images.Count > 0;
            }
        }

        /// <summary>
        /// Drops the loaded pages; the next Load reads them again.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                if (Images != null)
                    Images.Clear();
                // Images stays as an empty collection rather than null, so indexers that check
                // Count still return null for it.
                IsLoaded = false;
            }
        }

        /// <summary>
        /// Scans the directory again and returns path, unscaled width, unscaled height and type
        /// index for the first file whose index matches. Returns null when no file matches.
        /// </summary>
        public Tuple<string, int, int, int> GetImageInfo(int imageIndex)
        {
            var imageFiles = DirectoryEx.EnumerateImageFiles(Path);
            return (from imageFile in imageFiles
                    let index = imageFile.Path.ExtractImageIndexFromPath() - 1
                    where index == imageIndex
                    let info = imageFile.Path.GetDimensionsEx()
                    let imageTypeID = info.Item1.GetImageTypeIndex()
                    select Tuple.Create(imageFile.Path, info.Item2.Width, info.Item2.Height, imageTypeID)).FirstOrDefault();
        }
	}
}
