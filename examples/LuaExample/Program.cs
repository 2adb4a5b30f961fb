using System.IO;
using IxbeVo.UI.Core.Bolt;

namespace LuaExample
{
	/// <summary>
	/// Registers the Util object in the engine's Lua state and runs a few lines of Lua that call
	/// its methods and print the answers. Usage: LuaExample.exe [folder] (default: the current folder).
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			LuaUtil.Register();
			var folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
			XLBolt.Instance().DoString("local folder = [==[" + folder + "]==]\n" + @"
Util:DBG('LuaExample')
print('Util:DirectoryCanCreate(' .. folder .. ') = ' .. tostring(Util:DirectoryCanCreate(folder)))
local width, height = Util:GetScreenSize()
print('Util:GetScreenSize() = ' .. width .. ', ' .. height)
");
		}
	}
}
