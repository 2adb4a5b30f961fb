/*
 * Serves the updater contract by forwarding each call to the delegate in Dependency, which must be
 * set before calls arrive; Multiple concurrency lets calls overlap.
 */
using System.ServiceModel;
using IxbeVo.Communication;
using LanlaVel;


namespace IxbeVo.Api.WCF
{
	/// <summary>
	/// IPCUpdatorServer的实现, C#与C#通讯
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class UpdatorChannel : IUpdatorChannel, IWCFService<UpdatorChannelProvider>
	{
		public ApplicationUpdateInfo CheckAppUpdate()
		{
			return Dependency.CheckAppUpdate();
		}

		/// <summary>
		/// 依赖注入
		/// </summary>
		public UpdatorChannelProvider Dependency { get; set; }
	}
}
