using System;
using System.Diagnostics;
using System.IO;

namespace IxbeVo.Communication
{
	/// <summary>
	/// For common debug use.
	/// </summary>
    internal static class DBG
    {
		/// <summary>
		/// Sequence number printed on every dump line.
		/// </summary>
		private static int _line = 0;
		private static readonly object _locker = new object();

		/// <summary>
		/// Continuation lines of multi-line text are indented four spaces so they sit under the
		/// header.
		/// </summary>
		private const string newLine = "\n    ";
		/// <summary>
		/// Line 7 is printed as "....7". PadLeft never truncates, so numbers past 99999 just widen
		/// the column.
		/// </summary>
		private const int idLength = 5;
		private const char idFill = '.';
        private static string Position(int addLevel = 0)
        {
			// Frame 0 is Position, 1 is Head and 2 is the Dump method, so 3 is Dump's caller.
			// addLevel lets wrapper methods skip further frames.
			StackTrace st = new StackTrace(new StackFrame(3 + addLevel, true));
			StackFrame sf = st.GetFrame(0);
			string fileName = Path.GetFileName(sf.GetFileName());
			int lineIndex = sf.GetFileLineNumber();

			// Without debug symbols there is no file name. The blank padding keeps the column
			// width.
			if (fileName == null)
			{
				return "".PadRight(30);
			}
			// Frames from LuaUtil.cs are shown as [BOLT] with a blank line number.
			if (fileName == "LuaUtil.cs")
			{
				fileName = "[BOLT]";
				lineIndex = -1;
			}

			// 获取全局类名，并缩短长度
			if (fileName.Contains("ComicPropertyJTokenLinkActor"))
			{
				fileName = fileName.Replace("ComicPropertyJTokenLinkActor", "CPJLA");
			}
			if (fileName.Contains("ComicPropertyLinkActor"))
			{
				fileName = fileName.Replace("ComicPropertyLinkActor", "CPLA");
			}
			if (fileName.Contains("EpisodePropertyJTokenActor"))
			{
				fileName = fileName.Replace("EpisodePropertyJTokenActor", "EPJLA");
			}

			// The file name is padded to 26 characters and the line number to 4. For example,
			// Foo.cs line 42 becomes "Foo.cs" plus 20 spaces, then " 42  ".
			return String.Format("{0} {1}", fileName.PadRight(26), lineIndex == -1 ? "    " : lineIndex.ToString().PadRight(4));
		}
		private static string Head(int addLevel = 0)
		{
			// The result is itself a format string: {0} is the sequence id right-aligned in 5
			// characters and {1} is the message.
			return "C{0,5} " + DBG.Position(addLevel) + ":  {1}";
		}


		#region Basic Debug Func
		/// <summary>
		/// A more readable interval split
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void DumpSplit()
		{
			Console.WriteLine(
				"-----------------------------------------"
				);
		}

		/// <summary>
		/// Dump the information with all the stack/position information
		/// </summary>
		/// <param name="info">Info.</param>
		/// <param name="addLevel">Add level.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump(string info, int addLevel = 0)
		{
			info = info.Replace("\n", newLine);
			// The message is passed as an argument, not as the format, so braces in info print
			// literally.
			Console.Out.WriteLine(Head(addLevel), (_line++).ToString().PadLeft(idLength, idFill), info);
		}


		#region Utils
		/// <summary>
		/// Dump the specified format and arg.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="info">Argument.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump(string format, string info)
		{
			format = format.Replace("\n", newLine);
			// Here the caller's format is interpreted, so literal braces in it must be doubled.
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, info));
		}
		/// <summary>
		/// Dump the specified format, arg0 and arg1.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump(string format, string arg0, string arg1)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0, arg1));
		}
		/// <summary>
		/// Dump the specified format, arg0, arg1 and arg2.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		/// <param name="arg2">Argument2.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump(string format, string arg0, string arg1, string arg2)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0, arg1, arg2));
		}
		/// <summary>
		/// Dump the specified format, arg0, arg1, arg2 and arg3.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		/// <param name="arg2">Argument2.</param>
		/// <param name="arg3">Argument3.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump(string format, string arg0, string arg1, string arg2, string arg3)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0, arg1, arg2, arg3));
		}
		/// <summary>
		/// Dump the specified info.
		/// </summary>
		/// <param name="info">Info.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump<T>(T info)
		{
			// This overload does not re-indent newlines, and info must not be null.
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), info.ToString());
		}
		/// <summary>
		/// Dump the specified format and arg.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg">Argument.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump<T>(string format, T arg)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg.ToString()));
		}
		/// <summary>
		/// Dump the specified format, arg0 and arg1.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump<T>(string format, T arg0, T arg1)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0.ToString(), arg1.ToString()));
		}
		/// <summary>
		/// Dump the specified format, arg0, arg1 and arg2.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		/// <param name="arg2">Argument2.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump<T>(string format, T arg0, T arg1, T arg2)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0.ToString(), arg1.ToString(), arg2.ToString()));
		}
		/// <summary>
		/// Dump the specified format, arg0, arg1, arg2 and arg3.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arg0">Argument0.</param>
		/// <param name="arg1">Argument1.</param>
		/// <param name="arg2">Argument2.</param>
		/// <param name="arg3">Argument3.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Dump<T>(string format, T arg0, T arg1, T arg2, T arg3)
		{
			format = format.Replace("\n", newLine);
			Console.Out.WriteLine(Head(), (_line++).ToString().PadLeft(idLength, idFill), String.Format(format, arg0.ToString(), arg1.ToString(), arg2.ToString(), arg3.ToString()));
		}
		#endregion
		#endregion

		#region Advanced Debug Func
		/// <summary>
		/// Do the specified action.
		/// </summary>
		/// <param name="action">Action.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		[System.Diagnostics.DebuggerStepThrough]
		public static void Do(Action action)
		{
			if (action == null) { return; }
			action.Invoke();
		}
		/// <summary>
		/// The global lock keeps the dumps in one Session from interleaving with other Sessions.
		/// Ordinary Dump calls are not serialized. Without DEBUG the action, and its side effects,
		/// never run.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Session(Action action)
		{
			lock (_locker)
			{
				if (action == null) { return; }
				action.Invoke();
			}
		}
		#endregion
    }
}
