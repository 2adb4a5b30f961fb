/*
 * Plain settable property bags describe an object, a class with its father class name and delete
 * function, or a bare method table. Each maps method names to LuaCFunction callbacks, and nothing
 * here fills or validates them.
 */
using System;
using System.Collections.Generic;

namespace IxbeVo.UI.Core.Bolt
{
    public sealed class XLRTObjectInfo
    {
        public string ClassName { get; set; }

        public string ObjectName  { get; set; }

        public IntPtr UserData { get; set; }

        public XLLRTFuncGetObject GetFunction { get; set; }

        public Dictionary<string, LuaCFunction> Methods { get; set; }
    }

    public sealed class XLRTClassInfo
    {
        public string ClassName { get; set; }

        public string FatherClassName { get; set; }

        public LuaCFunction DeleteFunction { get; set; }

        public Dictionary<string, LuaCFunction> Methods { get; set; }
    }

    public sealed class XLRTMethodsInfo
    {
        public Dictionary<string, LuaCFunction> Methods { get; set; }
    }
}
