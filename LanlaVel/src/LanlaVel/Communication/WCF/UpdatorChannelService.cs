/*
 * Hosts the updater endpoint, giving UpdatorChannel a provider whose CheckAppUpdate runs the
 * wrapper's query, download and install. WCFCommunicationManager opens and closes this endpoint.
 */
using IxbeVo.Communication;
using IxbeVo.Api.WCF;

namespace LanlaVel.Communication.WCF
{
	/// <summary>
	/// Updator服务端
	/// </summary>
	public sealed class UpdatorChannelService : WCFServiceBase<IUpdatorChannel, UpdatorChannel, UpdatorChannelProvider>
	{
		private readonly UpdatorChannelProvider _updatorChannelProvider;

		public UpdatorChannelService()
		{
			// The lambda reads Updator.Instance only when a request arrives, so Updator.Init must
			// already have created UpdateClientWrapper by then.
			_updatorChannelProvider = new UpdatorChannelProvider
			{
				CheckAppUpdate = () => Updator.Instance.UpdateClientWrapper.IsApplicationHasNewVersion()
			};
		}

		#region 重写方法
		protected override string Url
		{
			get
			{
				return "net.pipe://localhost/ixbevo.channel.updator";
			}
		}
	
		protected override UpdatorChannelProvider Dependency
		{
			get
			{
				return _updatorChannelProvider;
			}
		}
		#endregion
	}
}
