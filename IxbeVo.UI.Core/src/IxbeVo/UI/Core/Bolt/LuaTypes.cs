/*
 * Interop shapes for a native Lua runtime: type tags and pseudo-indices from the Lua C API, a
 * cdecl callback type, and structs whose strings marshal as ANSI char pointers for registering
 * objects, global functions and classes.
 */
using System;
using System.Runtime.InteropServices;

namespace IxbeVo.UI.Core.Bolt
{
	public enum CreatePolicy : int
	{
		Factory = 0,
		Singleton = 1,
	}

	/// <summary>
	/// Cdecl lets native code call it directly; the returned int is how many values were pushed on
	/// the Lua stack.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int LuaCFunction(IntPtr luaState);

	public enum LuaTypes : int
	{
		LUA_TNIL = 0,
		LUA_TBOOLEAN = 1,
		LUA_TLIGHTUSERDATA = 2,
		LUA_TNUMBER = 3,
		LUA_TSTRING = 4,
		LUA_TTABLE = 5,
		LUA_TFUNCTION = 6,
		LUA_TUSERDATA = 7,
		LUA_TTHREAD = 8
	}
	/// <summary>
	/// Negative pseudo-indices address the registry, environment and globals tables instead of a
	/// stack slot.
	/// </summary>
	public enum LuaInnerIndex : int
	{
		LUA_REGISTRYINDEX = -10000,
		LUA_ENVIRONINDEX = -10001,
		LUA_GLOBALSINDEX = -10002,
	}
	public delegate IntPtr XLLRTFuncGetObject(IntPtr ud);
	public struct XLLRTObject
	{
		public XLLRTFuncGetObject pfnGetObject;
		public IntPtr userData;
		[MarshalAs(UnmanagedType.LPStr)]
		public string objName;
		[MarshalAs(UnmanagedType.LPStr)]
		public string className;
		public IntPtr memberFunctions;
		public uint permission;

	};
	public struct XLLRTGlobalAPI
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string funName;
		public LuaCFunction func;
		public uint permission;
	};

	public struct XLLRTClass
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string className;
		[MarshalAs(UnmanagedType.LPStr)]
		public string fatherClassName;
		public IntPtr MemberFunctions;
		public uint permission;

	};

	public struct XLLRTErrorHash
	{
		public ushort top;
		public uint topsix;
		public uint all;
	};
}
