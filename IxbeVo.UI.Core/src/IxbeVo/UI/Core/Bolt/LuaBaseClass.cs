using System;
using System.Linq;
using System.Reflection;

namespace IxbeVo.UI.Core.Bolt
{
	/// <summary>
	/// Registers TLua's [LuaClassMethod] methods under TObject's name: one shared object for
	/// CreatePolicy.Singleton, a class for CreatePolicy.Factory. Scripts call the methods with ':',
	/// so argument 1 is the object and a method's own arguments start at 2.
	/// </summary>
	public abstract class LuaBaseClass<TObject, TLua>
	{
		public static void Register()
		{
			var methods = typeof(TLua).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.IsDefined(typeof(LuaClassMethodAttribute), false))
				.ToDictionary(m => m.Name, m => (LuaCFunction)Delegate.CreateDelegate(typeof(LuaCFunction), m));
			var name = typeof(TObject).Name;
			var luaClass = (LuaClassAttribute)Attribute.GetCustomAttribute(typeof(TLua), typeof(LuaClassAttribute));
			if (luaClass.Policy == CreatePolicy.Singleton)
			{
				XLBolt.Instance().RegisterObject(new XLRTObjectInfo { ClassName = name, ObjectName = name, Methods = methods });
			}
			else
			{
				XLBolt.Instance().RegisterClass(new XLRTClassInfo { ClassName = name, Methods = methods });
			}
		}
	}
}
