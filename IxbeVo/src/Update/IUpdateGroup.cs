using System;
using System.Collections.Generic;

namespace IxbeVo.Update
{
    /// <summary>
    /// 更新处理组
    /// </summary>
    public interface IUpdateGroup
    {
        /// <summary>
        /// 是否有新版本
        /// </summary>
        bool HasNewVersion { get; }

        /// <summary>
        /// 是否强制更新
        /// </summary>
        bool IsForce { get; }

        /// <summary>
        /// 新版本号
        /// </summary>
        string NewVersion { get; }

        /// <summary>
        /// 新版本描述
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 更新组长度
        /// </summary>
        int Count { get; }

        /// <summary>
        /// 更新项目
        /// </summary>
        List<IUpdateItem> Items { get; }

        /// <summary>
        /// 下载需要更新的项目
        /// </summary>
        /// <param name="done"></param>
        /// <param name="error"></param>
        void DownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error);

        /// <summary>
        /// 取消文件下载
        /// </summary>
        /// <param name="done"></param>
        /// <param name="error"></param>
        void CancelDownloadItems(Action<IUpdateItem, int, int> done, Action<Exception> error);

        /// <summary>
        /// 安装下载完成的内容
        /// </summary>
        /// <param name="done"></param>
        /// <param name="error"></param>
        void InstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error);

        /// <summary>
        /// 取消安装下载完成的内容
        /// </summary>
        /// <param name="done"></param>
        /// <param name="error"></param>
        void CancelInstallItems(Action<IUpdateItem, int, int> done, Action<Exception> error);
    }
}
