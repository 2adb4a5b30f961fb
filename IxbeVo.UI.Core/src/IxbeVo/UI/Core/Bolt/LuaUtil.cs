/*
 * Lua-callable static helpers on a singleton class: each reads arguments from stack slot 2 onward,
 * pushes any results and returns their count. The zorder methods share the static xml tree, so
 * BeginDumpZorder must run before DumpZorder and EndDumpZorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using IxbeVo.UI.Core.Bolt.NET;
using WelreZa.Utilities;

namespace IxbeVo.UI.Core.Bolt
{
	[LuaClass(CreatePolicy.Singleton)]
	public sealed class LuaUtil : LuaBaseClass<Util, LuaUtil>
	{
		/// <summary>
		/// Shared across Dump calls, so successive calls target mtable0.txt, mtable1.txt and so on.
		/// </summary>
		static int _dumpCount = 0;

		[LuaClassMethod]
		static  private int DBG(IntPtr L)
		{
			string msg = L.GetString(2);
			return 0;
		}

		[LuaClassMethod]
		static  private int Dump(IntPtr L)
		{
			var msg = L.GetString(2);
			var file = @"c:\mtable" + _dumpCount + ".txt";
			// Advances even when the file exists, so an existing file is skipped, not overwritten.
			++_dumpCount;
			if (!File.Exists(file))
			{
				File.WriteAllText(file, msg);
			}			
			return 0;
		}
		static XElement xml;
		[LuaClassMethod]
		static private int BeginDumpZorder(IntPtr L)
		{
			xml = new XElement("welreza.zorder");
			return 0;
		}
		[LuaClassMethod]
		static private int EndDumpZorder(IntPtr L)
		{
			FixedName(xml);
			xml.Save(@"c:\welreza.zorder.xml");
			return 0;
		}
		/// <summary>
		/// Recursively cuts each element name at its first hyphen, so "btn-3" becomes "btn".
		/// </summary>
		static private void FixedName(XElement e)
		{
			var ename = e.Name.ToString();
			var idx = ename.IndexOf("-", StringComparison.Ordinal);
			if (idx != -1)
			{
				e.Name = ename.Remove(idx);
			}
			foreach (var i in e.Elements())
			{
				FixedName(i);
			}
		}
		[LuaClassMethod]
		static private int DumpZorder(IntPtr L)
		{
			var elementName = L.GetString(2).Trim().Replace(" ", "");
			var member = L.GetString(3); 
			var zorder = L.GetString(4);
			// Searches all depths; the first match receives the entry, and a new root child is
			// made only when none matches.
			var parent = xml.Descendants(elementName);
			XElement target;
			if (parent.IsNullOrEmpty())
			{
				target = new XElement(elementName);
				xml.Add(target);
			}
			else{
				target = parent.First();
			}

			target.Add(new XElement(member, new XAttribute("zorder", zorder)));
			return 0;
		}
		[LuaClassMethod]
		static private int DirectoryCanCreate(IntPtr L)
		{
			var path = L.GetString(2);
			L.PushBool(path.CanCreateFile());
			return 1;
		}
		[LuaClassMethod]
		static  private int GetScreenSize(IntPtr L)
		{
			L.PushInt32(Screen.PrimaryScreen.WorkingArea.Width);
			L.PushInt32(Screen.PrimaryScreen.WorkingArea.Height);
			return 2;
		}
		[LuaClassMethod]
		static  private int ShowCursor(IntPtr L)
		{
			var b = L.GetBool(2);
			Win32.ShowCursor(b);
			return 0;
		}


	}
}
