/*
 * Download progress states exchanged over WCF; ComicData passes them on to listeners as plain
 * integers.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxbeVo.Api.WCF
{
    [DataContract]
    public enum EpisodeStatus
    {
        [EnumMember]
        Start,
        [EnumMember]
        Clear,
        [EnumMember]
        Done
    }
}
