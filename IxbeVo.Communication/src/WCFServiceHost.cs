using System;
using System.ServiceModel.Description;
using System.ServiceModel;

namespace IxbeVo.Communication
{
	/// <summary>
	/// This class is used to initialize the ServiceHost(Service).
	/// </summary>
	public class WCFServiceHost<Service, TDependency> : ServiceHost
		where Service : IWCFService<TDependency>, new()
	{
		/// <summary>
		/// Initiliaze a new instance to create a ServiceHost.
		/// </summary>
		public WCFServiceHost(TDependency dependency, Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{
			if (dependency == null)
			{
				throw new ArgumentNullException("dependency");
			}
			// ImplementedContracts is filled by the base constructor from serviceType, so this
			// loop must run after it. It attaches one shared instance provider to each contract.
			foreach (var contract in ImplementedContracts.Values)
			{
				contract.Behaviors.Add(new WCFInstanceProvider<Service, TDependency>(dependency));
			}
		}
	}
}
