/*
 * Three serialized values say whether an application update exists and give its version and
 * description. The update check fills them, and both the check and the notify operations carry
 * them.
 */
using System.Runtime.Serialization;


namespace IxbeVo.Api.WCF
{
	[DataContract]
	public sealed class ApplicationUpdateInfo
	{
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public bool HasNewVersion { get; set; }

		[DataMember]
		public string Version { get; set; }

		public ApplicationUpdateInfo(bool hasNewVersion, string version, string description)
		{
			Version = version;
			Description = description;
			HasNewVersion = hasNewVersion;
		}

		public ApplicationUpdateInfo()
		{
		}
	}
}
