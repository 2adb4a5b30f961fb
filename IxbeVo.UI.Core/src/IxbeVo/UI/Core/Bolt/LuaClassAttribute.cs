/*
 * Markers that LuaBaseClass.Register reads: the class marker picks singleton or factory
 * registration, and the method marker picks which static methods scripts can call.
 */
using System;

namespace IxbeVo.UI.Core.Bolt
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class LuaClassAttribute : Attribute
	{
		public LuaClassAttribute(CreatePolicy policy)
		{
			Policy = policy;
		}

		public CreatePolicy Policy { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LuaClassMethodAttribute : Attribute
	{
	}
}
