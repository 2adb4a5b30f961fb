/*
 * Maps a dialog-result name string onto the WinForms DialogResult enum.
 */
using System.Windows.Forms;

namespace IxbeVo.UI.Core.WinForm {
  public static class WinFormExtension {
    /// <summary>
    /// Matching is exact and case-sensitive; null, "ok" or any unknown name returns
    /// DialogResult.None, the same as "None", so an unrecognised name cannot be told apart from an
    /// explicit None.
    /// </summary>
    public static DialogResult ToDialogResult(this string dialogResultStr) {
      switch (dialogResultStr) {
        case "Abort":
          return DialogResult.Abort;
        case "Cancel":
          return DialogResult.Cancel;
        case "Ignore":
          return DialogResult.Ignore;
        case "No":
          return DialogResult.No;
        case "None":
          return DialogResult.None;
        case "OK":
          return DialogResult.OK;
        case "Retry":
          return DialogResult.Retry;
        case "Yes":
          return DialogResult.Yes;
        default:
          return DialogResult.None;
      }
    }
  }
}
