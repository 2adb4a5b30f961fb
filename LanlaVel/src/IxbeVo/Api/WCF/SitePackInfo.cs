/*
 * Describes one site pack in an update notice, built by the updater from each item the update
 * server returned for local or new packs.
 */
using System.Runtime.Serialization;


namespace IxbeVo.Api.WCF
{
	[DataContract]
	public sealed class SitePackInfo
	{
		[DataMember]
		public int Count { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string UpdateTime { get; set; }

		[DataMember]
		public string URL { get; set; }

		public SitePackInfo(string name, string updateTime, int count, string url)
		{
			Name = name;
			UpdateTime = updateTime;
			Count = count;
			URL = url;
		}

		public SitePackInfo()
		{
		}
	}
}
