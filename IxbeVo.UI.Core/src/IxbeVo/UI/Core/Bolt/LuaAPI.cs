/*
 * Declares the native Lua entry points with the cdecl convention, each taking the lua_State
 * pointer L first. XLBolt and LuaStateExtension use them to create the state, register methods as
 * C closures, run scripts and move values across the stack.
 */
using System;
using System.Runtime.InteropServices;

namespace IxbeVo.UI.Core.Bolt
{
	/// <summary>
	/// The Lua 5.1 C API that the engine's runtime DLL exports. Under Mono, IxbeVo.UI.Core.dll.config
	/// maps the DLL's name to liblua5.1.so.0.
	/// </summary>
	public static class LuaAPI
	{
		/// <summary>
		/// Every import binds through this one constant, so switching to another library means
		/// changing only this name.
		/// </summary>
		public const string DllName = "XLLRT.dll";

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr luaL_newstate();

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void luaL_openlibs(IntPtr L);

		/// <summary>
		/// Compiles sz bytes of buff without running them and pushes the chunk, or an error message
		/// with a nonzero return; name labels the chunk in error messages.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int luaL_loadbuffer(IntPtr L, byte[] buff, UIntPtr sz, string name);

		/// <summary>
		/// With errfunc 0 there is no handler, so on failure the error message is left on top of
		/// the stack.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);

		/// <summary>
		/// A negative idx counts from the top: -2 pops exactly one value.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_settop(IntPtr L, int idx);

		/// <summary>
		/// The pointer refers to Lua-owned memory that stays valid only while the value is on the
		/// stack; len counts bytes, and a number is converted to text in place.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);

		/// <summary>
		/// Returns 1 for every value except false and nil, including 0 and the empty string.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int lua_toboolean(IntPtr L, int idx);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_pushboolean(IntPtr L, int b);

		/// <summary>
		/// lua_Integer is ptrdiff_t, pointer-sized.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_pushinteger(IntPtr L, IntPtr n);

		/// <summary>
		/// Native code keeps only the function pointer, so the delegate must stay reachable for as
		/// long as Lua can call it.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_pushcclosure(IntPtr L, LuaCFunction fn, int n);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_createtable(IntPtr L, int narr, int nrec);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_getfield(IntPtr L, int idx, string k);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void lua_setfield(IntPtr L, int idx, string k);

		/// <summary>
		/// The block belongs to Lua's collector; the userdata is pushed on the stack.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr lua_newuserdata(IntPtr L, UIntPtr sz);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int lua_setmetatable(IntPtr L, int objindex);

		/// <summary>
		/// Returns 0 when the name is already registered, but pushes the table in both cases.
		/// </summary>
		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int luaL_newmetatable(IntPtr L, string tname);
	}
}
