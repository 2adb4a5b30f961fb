/*
 * Serialized state for one episode's download. It reaches the reader through
 * ReaderChannel.RefreshEpisode, which passes it to the provider's RefreshEpisodeData.
 */
using System.Runtime.Serialization;

namespace IxbeVo.Api.WCF
{
    [DataContract]
    public sealed class EpisodeDownloadInfo
    {
        [DataMember]
        public int ComicIndex { get; set; }

        [DataMember]
        public int EpisodeIndex { get; set; }

        [DataMember]
        public int ImageCount { get; set; }

        [DataMember]
        public bool Downloaded { get; set; }

        [DataMember]
        public EpisodeStatus Status { get; set; }
    }
}
