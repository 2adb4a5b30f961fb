/*
 * Callback signature receiving the identifier of a triggered hotkey.
 */
namespace IxbeVo.UI.Core
{
	public delegate void HotkeyEventHandler(int HotKeyID);
}
