/*
 * Turns the per-episode info from the downloader into EpisodeData objects keyed by comic and
 * episode index. It looks up episodes and single pages by key. Lookups are linear scans using
 * EpisodeKey.Equals, and no pages are read from disk here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ComicReader.Core.Keys;
using IxbeVo.Api.WCF;

namespace ComicReader.Core.Data
{
    public class EpisodeDataCollection : IEnumerable<EpisodeData>
    {
        private readonly List<EpisodeData> _episodes;

        /// <summary>
        /// Only records each episode's path and counts; pages are loaded later through each
        /// EpisodeData.
        /// </summary>
        public EpisodeDataCollection(int comicIndex, IEnumerable<EpisodeReadInfo> episodeReadInfos)
        {
            _episodes = new List<EpisodeData>();

            foreach (var episodeInfo in episodeReadInfos)
            {
                var key = new EpisodeKey(comicIndex, episodeInfo.Index);
                var data = new EpisodeData(key, episodeInfo.ImageCount, episodeInfo.Path, episodeInfo.IsDownloaded);
                _episodes.Add(data);
            }
        }
        public void Clear()
        {
            // Each episode's pages are dropped before the list itself is emptied.
            foreach (var data in _episodes)
                data.Clear();
            _episodes.Clear();
        }

        public int Count
        {
            get { return _episodes.Count; }
        }

        public EpisodeData this[EpisodeKey key]
        {
            get
            {
                // Linear search; if two episodes share a key, the first one added wins, and an
                // unknown key gives null.
                return _episodes == null
                          ? null
                          : _episodes.FirstOrDefault(e => e.Key.Equals(key));
            }
        }

        public ImageData this[ImageKey key]
        {
            get
            {
                var data = this[key.EpisodeKey];
                // Null when the episode is unknown, not loaded yet or has no pages; a page index
                // out of range still throws.
                if (data == null || data.Images == null || data.Images.Count <= 0) return null;
                return data.Images[key.ImageIndex];
            }
        }
        #region IEnumerable<EpisodeData> Members

        public IEnumerator<EpisodeData> GetEnumerator()
        {
            return _episodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _episodes.GetEnumerator();
        }

        #endregion
    }
}
