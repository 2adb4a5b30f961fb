using System.Drawing;

namespace SafeUpdate.Properties
{
    /// <summary>
    /// 托盘图标资源：空白的占位图标
    /// </summary>
    internal static class Resources
    {
        internal static readonly Icon update_download_1 = CreateBlankIcon();
        internal static readonly Icon update_download_2 = CreateBlankIcon();
        internal static readonly Icon update_download_3 = CreateBlankIcon();

        private static Icon CreateBlankIcon()
        {
            return Icon.FromHandle(new Bitmap(16, 16).GetHicon());
        }
    }
}
