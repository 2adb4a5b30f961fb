/*
 * Runs Lua scripts through the UI core's Lua engine and checks what the Util functions write to
 * disk or push back to Lua, along with the hot-key flag parsing and the DialogResult text
 * extension. A fixture shared by the test class moves the process's current folder into a
 * temporary tree with a "c:" subfolder, registers Util in the engine, and reads Lua globals back
 * as text. The current folder belongs to the whole process, so the fixture restores it before
 * deleting the tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxbeVo.UI.Core.Bolt;
using IxbeVo.UI.Core.Bolt.NET;
using IxbeVo.UI.Core.WinForm;
using Xunit;

namespace IxbeVo.UI.Core.Tests
{
	/// <summary>
	/// Runs in a fresh current folder holding a "c:" folder, where LuaUtil's c:\ files land under
	/// MONO_IOMAP=all; Util is registered once in the engine's Lua state.
	/// </summary>
	public sealed class LuaUtilFolder : IDisposable
	{
		/// <summary>
		/// Static, so a second fixture in the same process skips registering Util again, because
		/// every run goes through XLBolt.Instance().
		/// </summary>
		static bool _registered;
		/// <summary>
		/// Read when the fixture is built, before the constructor changes the current folder, so
		/// that Dispose can restore it.
		/// </summary>
		private readonly string _oldCurrent = Directory.GetCurrentDirectory();
		/// <summary>
		/// The "N" Guid format is 32 hex digits with no hyphens, so each fixture gets its own
		/// folder.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "uicore-" + Guid.NewGuid().ToString("N"));
		public string Drive { get { return Path.Combine(Root, "c:"); } }

		public LuaUtilFolder()
		{
			Directory.CreateDirectory(Drive);
			Directory.SetCurrentDirectory(Root);
			if (!_registered)
			{
				LuaUtil.Register();
				_registered = true;
			}
		}

		/// <summary>Runs the script, then reads the named globals as text (numbers as digits, booleans as true/false).</summary>
		public string[] Run(string script, params string[] globals)
		{
			XLBolt.Instance().DoString(script);
			var L = XLBolt.Instance().LuaState;
			return globals.Select(name =>
			{
				LuaAPI.lua_getfield(L, (int)LuaInnerIndex.LUA_GLOBALSINDEX, name);
				// If GetString gives null, the value is read as a boolean, and bool.ToString's
				// "True" or "False" is lowercased to match Lua's spelling.
				var text = L.GetString(-1) ?? L.GetBool(-1).ToString().ToLowerInvariant();
				// Setting the top to -2 pops the one value that lua_getfield pushed, which keeps
				// the stack balanced from one global to the next.
				LuaAPI.lua_settop(L, -2);
				return text;
			}).ToArray();
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(_oldCurrent);
			// Root has been the process's current folder until the line above, so it is deleted
			// only after the old folder is restored.
			Directory.Delete(Root, true);
		}
	}

	public class UICoreTests : IClassFixture<LuaUtilFolder>
	{
		private readonly LuaUtilFolder _folder;

		public UICoreTests(LuaUtilFolder folder)
		{
			_folder = folder;
		}

		[Fact]
		public void LuaScriptCallsUtilAndDumpsZorderWithNamesCutAtHyphen()
		{
			// The expected XML shows that names lose all whitespace and everything from the first
			// hyphen on, so ' Main Wnd-1 ' and 'MainWnd-1' merge into one MainWnd element. A
			// zorder passed as a number or as a string becomes the same attribute, and children
			// keep the order of the calls.
			_folder.Run(@"
				Util:DBG('debug line')
				Util:BeginDumpZorder()
				Util:DumpZorder(' Main Wnd-1 ', 'Toolbar-top', 2)
				Util:DumpZorder('MainWnd-1', 'Page', '1')
				Util:DumpZorder('Toolbar-top', 'Button-ok', 3)
				Util:EndDumpZorder()");

			var saved = XElement.Load(Path.Combine(_folder.Drive, "welreza.zorder.xml"));
			Assert.Equal("<welreza.zorder><MainWnd><Toolbar zorder=\"2\"><Button zorder=\"3\" /></Toolbar><Page zorder=\"1\" /></MainWnd></welreza.zorder>",
				saved.ToString(SaveOptions.DisableFormatting));
		}

		/// <summary>
		/// Mono's File.Exists ignores MONO_IOMAP, so the keep-an-existing-file branch is not reached here.
		/// </summary>
		[Fact]
		public void DumpWritesEachCallToTheNextNumberedFile()
		{
			_folder.Run("Util:Dump('first') Util:Dump('second')");

			// Keys come from the digits after "mtable", so "mtable12.txt" becomes 12.
			var files = Directory.GetFiles(_folder.Drive, "mtable*.txt")
				.ToDictionary(file => int.Parse(Path.GetFileNameWithoutExtension(file).Substring("mtable".Length)));
			// The starting number depends on files already present, so the test checks only that
			// the two calls used consecutive numbers in order.
			var first = files.Keys.Min();
			Assert.Equal(new[] { first, first + 1 }, files.Keys.OrderBy(number => number));
			Assert.Equal("first", File.ReadAllText(files[first]));
			Assert.Equal("second", File.ReadAllText(files[first + 1]));
			foreach (var file in files.Values)
			{
				// Removed because the fixture folder is shared by every test in the class.
				File.Delete(file);
			}
		}

		[Fact]
		public void DirectoryCanCreateAndGetScreenSizeAnswerToLua()
		{
			// The Lua long brackets [[...]] keep backslashes in the temp path from being read as
			// escapes.
			var answers = _folder.Run(string.Format(@"
				writable = Util:DirectoryCanCreate([[{0}]])
				missing = Util:DirectoryCanCreate([[{0}/missing]])
				width, height = Util:GetScreenSize()", _folder.Root), "writable", "missing", "width", "height");

			var area = Screen.PrimaryScreen.WorkingArea;
			Assert.Equal(new[] { "true", "false", area.Width.ToString(), area.Height.ToString() }, answers);
			Assert.True(area.Width > 0 && area.Height > 0);
			// Root holds only the "c:" folder, so this confirms that the probes left no file
			// behind.
			Assert.Empty(Directory.GetFiles(_folder.Root));
		}

		[Fact]
		public void EveryKeyFlagOptionMapsToTheFlagsItNamesAndOtherTextToAlt()
		{
			var hotKey = new SystemHotKey(IntPtr.Zero);
			foreach (var option in SystemHotKey.KeyFlagOptions)
			{
				// Each option is split on '+' and its parts are OR-ed, so "Ctrl+Shift" gives Ctrl
				// | Shift; this relies on every part being an exact KeyFlags member name.
				var named = option.Split('+')
					.Select(key => (SystemHotKey.KeyFlags)Enum.Parse(typeof(SystemHotKey.KeyFlags), key))
					.Aggregate((all, key) => all | key);
				Assert.Equal(named, hotKey.GetKeyFlags(option));
			}
			// Null and lowercase "ctrl" both fall back to Alt, which shows the match is
			// case-sensitive.
			Assert.Equal(SystemHotKey.KeyFlags.Alt, hotKey.GetKeyFlags(null));
			Assert.Equal(SystemHotKey.KeyFlags.Alt, hotKey.GetKeyFlags("ctrl"));
		}

		[Fact]
		public void ToDialogResultReadsEachNameCaseSensitively()
		{
			foreach (DialogResult result in Enum.GetValues(typeof(DialogResult)))
			{
				Assert.Equal(result, result.ToString().ToDialogResult());
			}
			Assert.Equal(DialogResult.None, "ok".ToDialogResult());
			Assert.Equal(DialogResult.None, ((string)null).ToDialogResult());
		}
	}
}
