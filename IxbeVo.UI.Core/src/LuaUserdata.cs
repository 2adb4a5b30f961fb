/*
 * Holds two static string-to-int lookup tables shared process-wide.
 */
using System.Collections.Generic;

internal class LuaUserdata
{
	internal static Dictionary<string, int> FirstIndex;
	internal static Dictionary<string, int> SecondIndex;
}
