/*
 * Registers system-wide hot keys for one window handle and raises OnHotkey when Windows reports
 * one of them. Each RegisterHotkey call adds this object as a message filter on the XLBolt
 * instance, takes a new global atom as the hot key id and records it in _keyIDs. PreFilterMessage
 * matches incoming hot key messages against that list. UnregisterHotkeys releases every recorded
 * id and atom and removes the filter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxbeVo.UI.Core.Bolt;
using WelreZa.Utilities;
using Message = System.Windows.Forms.Message;

namespace IxbeVo.UI.Core {
  public class SystemHotKey : IMessageFilter {
    /// <summary>
    /// Values are Win32 modifier bits passed unchanged as fsModifiers, so combinations are sums,
    /// e.g. AltCtrl = 1 + 2 = 3.
    /// </summary>
    public enum KeyFlags {
      // ReSharper disable once InconsistentNaming
      Alt = 0x1, 
      // ReSharper disable once InconsistentNaming
      Ctrl = 0x2,
      // ReSharper disable once InconsistentNaming
      Shift = 0x4,
      // ReSharper disable once InconsistentNaming
      Win = 0x8,
      // ReSharper disable once InconsistentNaming
      AltCtrl = 0x1 + 0x2,
      // ReSharper disable once InconsistentNaming
      AltShift = 0x1 + 0x4,
      // ReSharper disable once InconsistentNaming
      CtrlShift = 0x2 + 0x4,
      // ReSharper disable once InconsistentNaming
      AltCtrlShift = 0x1 + 0x2 + 0x4,
    };

    private readonly IntPtr _hWnd;

    public SystemHotKey(IntPtr hWnd) {
      _hWnd = hWnd;
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern uint RegisterHotKey(
        IntPtr hWnd, 	// handle to window
        uint id,	// hot key identifier
        uint fsModifiers,	// key-modifier options
        uint vk 	// virtual-key code
    );

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern uint UnregisterHotKey(
        IntPtr hWnd,	// handle to window
        uint id	// hot key identifier
    );

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    public static extern uint GlobalAddAtom(string lpString);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    public static extern uint GlobalDeleteAtom(uint nAtom);

    public event HotkeyEventHandler OnHotkey;

    /// <summary>
    /// Atom ids registered by this instance; PreFilterMessage only handles messages whose wParam
    /// appears here.
    /// </summary>
    readonly List<uint> _keyIDs = new List<uint>();

    public int RegisterHotkey(KeyFlags keyflags, int Key) {
      XLBolt.Instance().AddMessageFilter(this);

      // A fresh GUID string yields a new atom on each call, and that atom is the hot key id
      // Windows echoes back in the message's wParam.
      var keyID = GlobalAddAtom(Guid.NewGuid().ToString());
      RegisterHotKey(_hWnd, keyID, (uint)keyflags, (uint)Key);
      _keyIDs.Add(keyID);

      return (int) keyID;
    }

    /// <summary>
    /// Same as the int overload; a plain Keys value such as Keys.F5 casts directly to its
    /// virtual-key code.
    /// </summary>
    public int RegisterHotkey(KeyFlags keyflags, Keys Key) {
      XLBolt.Instance().AddMessageFilter(this);

      var keyID = GlobalAddAtom(Guid.NewGuid().ToString());
      RegisterHotKey(_hWnd, keyID, (uint) keyflags, (uint) Key);
      _keyIDs.Add(keyID);

      return (int) keyID;
    }

    public void UnregisterHotkeys() {
      // With nothing recorded, the filter is left as it is.
      if (_keyIDs.Count <= 0) {
        return;
      }

      XLBolt.Instance().RemoveMessageFilter(this);

      foreach (var keyID in _keyIDs) {
        UnregisterHotKey(_hWnd, keyID);
        GlobalDeleteAtom(keyID);
      }

      // Clearing makes a later call return early and lets new registrations start from an empty
      // list.
      _keyIDs.Clear();
    }

    public bool PreFilterMessage(ref Message m) {
      // 0x0312 is WM_HOTKEY; with no subscriber to OnHotkey the message is passed on unhandled.
      if (m.Msg != 0x0312 || OnHotkey == null) {
        return false;
      }

      foreach (var keyID in _keyIDs) {
        if (m.WParam.ToInt32() == (int)keyID) {
          OnHotkey((int)m.WParam);
          // Returning true stops further dispatch of this message.
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Strings that GetKeyFlags accepts; "Shift" and "Win" are accepted there but not listed here.
    /// </summary>
    public static IEnumerable<string> KeyFlagOptions {
      get {
        yield return "Alt";
        yield return "Ctrl";
        yield return "Alt+Ctrl";
        yield return "Alt+Shift";
        yield return "Ctrl+Shift";
        yield return "Alt+Ctrl+Shift";
      }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, and only Shift also accepts lowercase. Any other
    /// string, including null or "ctrl", falls back to Alt.
    /// </summary>
    public KeyFlags GetKeyFlags(string str) {
      switch (str) {
        case "Alt":
          return KeyFlags.Alt;
        case "Ctrl":
          return KeyFlags.Ctrl;
        case "Shift":
        case "shift":
          return KeyFlags.Shift;
        case "Win":
          return KeyFlags.Win;
        case "Alt+Ctrl":
          return KeyFlags.AltCtrl;
        case "Alt+Shift":
          return KeyFlags.AltShift;
        case "Ctrl+Shift":
          return KeyFlags.CtrlShift;
        case "Alt+Ctrl+Shift":
          return KeyFlags.AltCtrlShift;
        default:
          return KeyFlags.Alt;
      }
    }

  }
}
