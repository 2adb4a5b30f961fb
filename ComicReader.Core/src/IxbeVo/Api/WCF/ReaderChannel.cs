/*
 * Service side of the reader channel. Each call is forwarded unchanged to the matching delegate on
 * Dependency. Dependency and that delegate must both be set before a call arrives, because each
 * method invokes them directly.
 */
using System.ServiceModel;
using IxbeVo.Communication;

namespace IxbeVo.Api.WCF
{
    public class ReaderChannel : IReaderChannel, IWCFService<ReaderChannelProvider>
    {
        public ReaderChannelProvider Dependency { get; set; }

        public void ResetComicIndex(int comicIndex, int sectionId)
        {
            Dependency.ResetComicIndex(comicIndex, sectionId);
        }

        public void RefreshImage(int comicIndex, int episodeIndex, int imageIndex)
        {
            Dependency.RefreshImageData(comicIndex, episodeIndex, imageIndex);
        }

        public void RefreshEpisode(EpisodeDownloadInfo info)
        {
            Dependency.RefreshEpisodeData(info);
        }

        public void ResetComicStarCount(int comicIndex, int count)
        {
            Dependency.ResetComicStarCount(comicIndex, count);
        }

        /// <summary>
        /// The value comes straight from the provider's Func.
        /// </summary>
        public int GetCurrentEpisodeIndex(int comicIndex)
        {
            return Dependency.GetCurrentEpisodeIndex(comicIndex);
        }
    }
}
