/*
 * Immutable value that identifies one image by comic, episode and image index, and can give the
 * EpisodeKey of its episode.
 */
using System;

namespace ComicReader.Core.Keys
{
    public struct ImageKey : IEquatable<ImageKey>
    {
        private readonly int _comicIndex;
        private readonly int _episodeIndex;
        private readonly int _imageIndex;

        public ImageKey(int comicIndex, int episodeIndex, int imageIndex)
            : this()
        {
            _comicIndex = comicIndex;
            _episodeIndex = episodeIndex;
            _imageIndex = imageIndex;
        }

        public int ComicIndex
        {
            get { return _comicIndex; }
        }

        public int EpisodeIndex
        {
            get { return _episodeIndex; }
        }

        public int ImageIndex
        {
            get { return _imageIndex; }
        }

        public EpisodeKey EpisodeKey
        {
            get
            {
                // Drops the image index: the key (4, 2, 7) gives the key of episode 2 of comic 4.
                return new EpisodeKey(_comicIndex, _episodeIndex);
            }
        }

        public bool Equals(ImageKey other)
        {
            // Equal only when all three indices match.
            return _comicIndex == other._comicIndex && _episodeIndex == other._episodeIndex && _imageIndex == other._imageIndex;
        }
    }
}
