/*
 * Defines a WCF service contract through which a caller resets comic indices and star counts,
 * refreshes images or episodes, and queries the current episode index.
 */
using System.ServiceModel;
namespace IxbeVo.Api.WCF
{
    [ServiceContract(Namespace = "IxbeVo.Chanel")]
    public interface IReaderChannel
    {
        [OperationContract]
        void ResetComicIndex(int comicIndex, int SectionId);

        [OperationContract]
        void RefreshImage(int comicIndex, int episodeIndex, int imageIndex);

        [OperationContract]
        void RefreshEpisode(EpisodeDownloadInfo info);

        [OperationContract]
        void ResetComicStarCount(int comicIndex, int count);

        /// <summary>
        /// This is the only operation that returns a value.
        /// </summary>
        [OperationContract]
        int GetCurrentEpisodeIndex(int comicIndex);
    }
}
