/*
 * Holds the callbacks that ReaderChannel invokes. Each one stays null until the reader assigns it.
 */
using System;
namespace IxbeVo.Api.WCF
{
    public sealed class ReaderChannelProvider
    {
        public Action<int,int> ResetComicIndex = null;
        public Action<int,int,int> RefreshImageData = null;
        public Action<EpisodeDownloadInfo> RefreshEpisodeData = null;
        public Action<int,int> ResetComicStarCount = null;
        public Func<int,int> GetCurrentEpisodeIndex = null;
    }
}
