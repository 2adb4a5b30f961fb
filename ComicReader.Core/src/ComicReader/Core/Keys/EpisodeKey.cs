/*
 * An immutable pair of comic index and episode index. Two keys are equal only when both numbers
 * match, and EpisodeDataCollection relies on this for its lookups.
 */
using System;

namespace ComicReader.Core.Keys
{
    public struct EpisodeKey : IEquatable<EpisodeKey>
    {
        private readonly int _comicIndex;
        private readonly int _episodeIndex;

        public EpisodeKey(int comicIndex, int episodeIndex)
        {
            _comicIndex = comicIndex;
            _episodeIndex = episodeIndex;
        }

        public int ComicIndex
        {
            get { return _comicIndex; }
        }

        public int EpisodeIndex
        {
            get { return _episodeIndex; }
        }

        public bool Equals(EpisodeKey other)
        {
            return ComicIndex == other.ComicIndex && EpisodeIndex == other.EpisodeIndex;
        }
    }
}
