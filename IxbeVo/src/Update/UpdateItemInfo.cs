/*
 * Holds one update item: its file name, where the download is saved, where it is installed and the
 * download address. The constructor sets all four, and the private setters keep them fixed after
 * that.
 */
using System;

namespace IxbeVo.Update
{
    /// <summary>
    /// 更新项信息
    /// </summary>
    public sealed class UpdateItemInfo
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public String FileName { get; private set; }

        /// <summary>
        /// 下载保存位置
        /// </summary>
        public String SavePath { get; private set; }

        /// <summary>
        /// 安装位置
        /// </summary>
        public String InstallPath { get; private set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        public String Url { get; private set; }

        /// <summary>
        /// No argument is checked, so null or empty strings are stored as given.
        /// </summary>
        public UpdateItemInfo(String fileName, String savePath, String installPath, String url)
        {
            FileName = fileName;
            SavePath = savePath;
            InstallPath = installPath;
            Url = url;
        }
    }
}
