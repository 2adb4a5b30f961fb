using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using IxbeVo.UI.Core.Bolt.NET;

namespace IxbeVo.UI.Core.Bolt
{
	/// <summary>
	/// The engine as the UI sees it: one Lua state in which the UI's scripts run, the objects and
	/// classes registered in it, and the WinForms message loop's filters.
	/// </summary>
	public sealed class XLBolt
	{
		static XLBolt _instance;

		// The records stay referenced here so that their LuaCFunction delegates are never collected.
		readonly List<object> _registered = new List<object>();

		public static XLBolt Instance()
		{
			return _instance ?? (_instance = new XLBolt());
		}

		XLBolt()
		{
			LuaState = LuaAPI.luaL_newstate();
			LuaAPI.luaL_openlibs(LuaState);
		}

		public IntPtr LuaState { get; private set; }

		public void AddMessageFilter(IMessageFilter filter)
		{
			Application.AddMessageFilter(filter);
		}

		public void RemoveMessageFilter(IMessageFilter filter)
		{
			Application.RemoveMessageFilter(filter);
		}

		/// <summary>
		/// Scripts reach the object as the global ObjectName; its methods come from its class.
		/// </summary>
		public void RegisterObject(XLRTObjectInfo info)
		{
			_registered.Add(info);
			var userData = LuaAPI.lua_newuserdata(LuaState, (UIntPtr)IntPtr.Size);
			Marshal.WriteIntPtr(userData, info.UserData);
			PushClass(info.ClassName, info.Methods);
			LuaAPI.lua_setmetatable(LuaState, -2);
			LuaAPI.lua_setfield(LuaState, (int)LuaInnerIndex.LUA_GLOBALSINDEX, info.ObjectName);
		}

		public void RegisterClass(XLRTClassInfo info)
		{
			_registered.Add(info);
			PushClass(info.ClassName, info.Methods);
			LuaAPI.lua_settop(LuaState, -2);
		}

		/// <summary>
		/// Pushes the metatable registered under className, whose __index holds the methods.
		/// </summary>
		void PushClass(string className, Dictionary<string, LuaCFunction> methods)
		{
			LuaAPI.luaL_newmetatable(LuaState, className);
			LuaAPI.lua_createtable(LuaState, 0, methods.Count);
			foreach (var method in methods)
			{
				LuaAPI.lua_pushcclosure(LuaState, method.Value, 0);
				LuaAPI.lua_setfield(LuaState, -2, method.Key);
			}
			LuaAPI.lua_setfield(LuaState, -2, "__index");
		}

		/// <summary>
		/// Runs a script in the Lua state; a syntax or run-time error is thrown with Lua's message.
		/// </summary>
		public void DoString(string script)
		{
			var code = Encoding.UTF8.GetBytes(script);
			if (LuaAPI.luaL_loadbuffer(LuaState, code, (UIntPtr)code.Length, "script") != 0
				|| LuaAPI.lua_pcall(LuaState, 0, 0, 0) != 0)
			{
				var message = LuaState.GetString(-1);
				LuaAPI.lua_settop(LuaState, -2);
				throw new InvalidOperationException(message);
			}
		}
	}
}
