using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IxbeVo.UI.Core.Bolt.NET
{
	/// <summary>
	/// Reads and pushes values on a lua_State's stack; strings are UTF-8.
	/// </summary>
	public static class LuaStateExtension
	{
		/// <summary>
		/// A number is read as its text; any other non-string value gives null.
		/// </summary>
		public static string GetString(this IntPtr L, int index)
		{
			UIntPtr length;
			var text = LuaAPI.lua_tolstring(L, index, out length);
			if (text == IntPtr.Zero)
			{
				return null;
			}
			var bytes = new byte[(int)length];
			Marshal.Copy(text, bytes, 0, bytes.Length);
			return Encoding.UTF8.GetString(bytes);
		}

		public static bool GetBool(this IntPtr L, int index)
		{
			return LuaAPI.lua_toboolean(L, index) != 0;
		}

		public static void PushBool(this IntPtr L, bool value)
		{
			LuaAPI.lua_pushboolean(L, value ? 1 : 0);
		}

		public static void PushInt32(this IntPtr L, int value)
		{
			LuaAPI.lua_pushinteger(L, (IntPtr)value);
		}
	}
}
