/*
 * Debug-only console output helpers. Each method is marked Conditional("DEBUG"), so the compiler
 * drops calls from any caller built without DEBUG defined, and the argument expressions at those
 * call sites are not evaluated either. The string overloads pass their values straight to the
 * console formatter. The generic overloads call ToString on each argument first, so a null
 * reference argument throws NullReferenceException. Do runs an arbitrary action only in debug
 * builds and ignores a null action.
 */
using System;
using System.Diagnostics;



namespace WelreZa.Utilities
{
    public static class DBG
    {
        /// <summary>
        /// Only for inner use.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Dump(string info)
        {
            Console.Out.WriteLine(info);
        }
        [Conditional("DEBUG")]
        public static void Dump(string format, string info)
        {
            Console.Out.WriteLine(format, info);
        }
        [Conditional("DEBUG")]
        public static void Dump(string format, string arg0, string arg1)
        {
            Console.Out.WriteLine(format, arg0, arg1);
        }
        [Conditional("DEBUG")]
        public static void Dump(string format, string arg0, string arg1, string arg2)
        {
            Console.Out.WriteLine(format, arg0, arg1, arg2);
        }
        [Conditional("DEBUG")]
        public static void Dump(string format, string arg0, string arg1, string arg2, string arg3)
        {
            // A string[] is accepted as the params object[] array through array covariance, so the
            // four values fill {0} to {3}.
            Console.Out.WriteLine(format, new string[] { arg0, arg1, arg2, arg3 });
        }

        [Conditional("DEBUG")]
        public static void Dump<T>(T info)
        {
            Console.Out.WriteLine(info.ToString());
        }
        [Conditional("DEBUG")]
        public static void Dump<T>(string format, T arg)
        {
            // Console.WriteLine writes to the same Console.Out used by the other overloads.
            Console.WriteLine(format, arg.ToString());
        }
        [Conditional("DEBUG")]
        public static void Dump<T>(string format, T arg0, T arg1)
        {
            Console.WriteLine(format, arg0.ToString(), arg1.ToString());
        }
        [Conditional("DEBUG")]
        public static void Dump<T>(string format, T arg0, T arg1, T arg2)
        {
            Console.WriteLine(format, arg0.ToString(), arg1.ToString(), arg2.ToString());
        }
        [Conditional("DEBUG")]
        public static void Dump<T>(string format, T arg0, T arg1, T arg2, T arg3)
        {
            Console.WriteLine(format, arg0.ToString(), arg1.ToString(), arg2.ToString(), arg3.ToString());
        }




        /// <summary>
        /// DebuggerStepThrough keeps the debugger from stopping inside Do itself while stepping.
        /// </summary>
        [DebuggerStepThrough]
        [Conditional("DEBUG")]
        public static void Do(Action action)
        {
            if (action == null) 
                return;
            action();
        }


    }
}
