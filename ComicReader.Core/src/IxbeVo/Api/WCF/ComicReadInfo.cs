/*
 * A serialized reply from the downloader holding a comic's name, the current episode and image,
 * and one entry per episode. The parameterless constructor leaves every member at its default, so
 * EpisodeInfos is null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeVo.Api.WCF
{
    [DataContract]
    public sealed class ComicReadInfo
    {
        [DataMember]
        public string ComicName { get; set; }

        [DataMember]
        public int CurrentEpisodeIndex { get; set; }

        [DataMember]
        public int CurrentImageIndex { get; set; }

        /// <summary>
        /// EpisodeDataCollection builds one EpisodeData from each entry here.
        /// </summary>
        [DataMember]
        public List<EpisodeReadInfo> EpisodeInfos { get; set; }

        public ComicReadInfo(string comicName, int currentEpisodeIndex,
            int currentImageIndex,
            List<EpisodeReadInfo> episodeInfos)
        {
            ComicName = comicName;
            CurrentEpisodeIndex = currentEpisodeIndex;
            CurrentImageIndex = currentImageIndex;
            EpisodeInfos = episodeInfos;
        }

        public ComicReadInfo() { }
    }
}
