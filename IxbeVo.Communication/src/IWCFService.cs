/*
 * Lets a service type receive a dependency through a settable property.
 */
using System.ServiceModel;

	namespace IxbeVo.Communication
{
	public interface IWCFService<TDependency>
	{
		TDependency Dependency { get; set; }
	}
}
