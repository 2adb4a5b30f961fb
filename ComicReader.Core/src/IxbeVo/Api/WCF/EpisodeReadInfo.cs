/*
 * Serialized description of one episode. EpisodeDataCollection copies each field into a new
 * EpisodeData.
 */
using System.Runtime.Serialization;

namespace IxbeVo.Api.WCF
{
    [DataContract]
    public sealed class EpisodeReadInfo
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int ImageCount { get; set; }

        /// <summary>
        /// The directory EpisodeData scans for numbered page images.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool IsDownloaded { get; set; }

        public EpisodeReadInfo(int index, int imageCount, string path, bool isDownloaded)
        {
            Index = index;
            ImageCount = imageCount;
            Path = path;
            IsDownloaded = isDownloaded;
        }

        public EpisodeReadInfo() { }
    }
}
