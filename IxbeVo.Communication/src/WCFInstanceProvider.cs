using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace IxbeVo.Communication
{
	/// <summary>
	/// Creates service instances carrying the injected dependency.
	/// </summary>
	public class WCFInstanceProvider<Service, TDependency> : IInstanceProvider, IContractBehavior
	    where Service : IWCFService<TDependency>, new()
	{
		/// <summary>
		/// One dependency object is shared by every service instance this provider creates.
		/// </summary>
		private readonly TDependency _dependency;

		/// <summary>
		///     Initiliaze a new instance of WCFInstanceProvider.
		/// </summary>
		/// <param name="dependency"></param>
		public WCFInstanceProvider(TDependency dependency)
		{
			if (dependency == null)
			{
				throw new ArgumentNullException("dependency");
			}
			this._dependency = dependency;
		}
		/// <summary>
		/// Creates the service object.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="instanceContext">Instance context.</param>
		/// <param name="message">Message.</param>
		public object GetInstance(InstanceContext instanceContext, Message message)
		{
			// Both overloads build a new Service on each call.
			return GetInstance(instanceContext);
		}
		/// <summary>
		/// 创建服务实例.
		/// </summary>
		public object GetInstance(InstanceContext instanceContext)
		{
			// The object initializer assigns Dependency after the parameterless constructor, so
			// the constructor cannot see it.
			return new Service { Dependency = this._dependency };
		}
		/// <summary>
		/// Releases the service object.
		/// </summary>
		/// <param name="instanceContext">Instance context.</param>
		/// <param name="instance">Instance.</param>
		public void ReleaseInstance(InstanceContext instanceContext, Object instance)
		{}
		public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{}
		public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{}
		public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
		{
			// Makes the dispatcher create instances through this provider instead of the default
			// constructor, which is how Dependency gets injected.
			dispatchRuntime.InstanceProvider = this;
		}
		public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
		{}
	}
}
