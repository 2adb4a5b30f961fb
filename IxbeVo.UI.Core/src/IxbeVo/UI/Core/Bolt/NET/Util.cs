namespace IxbeVo.UI.Core.Bolt.NET
{
	/// <summary>
	/// The Util object of the scripts; LuaUtil supplies its methods.
	/// </summary>
	public sealed class Util
	{
	}
}
