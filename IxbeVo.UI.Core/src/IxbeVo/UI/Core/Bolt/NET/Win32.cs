/*
 * Imports user32's ShowCursor, which adjusts a display counter and returns its new value.
 */
using System.Runtime.InteropServices;

namespace IxbeVo.UI.Core.Bolt.NET
{
	public static class Win32
	{
		[DllImport("user32.dll")]
		public static extern int ShowCursor(bool bShow);
	}
}
