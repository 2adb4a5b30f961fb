/*
 * Describes an update pack: the program to start after installing, and a map from each temporary
 * file to its target, which the constructor creates, so it is never null.
 */
using System.Collections.Generic;

namespace SafeUpdate
{
    /// <summary>
    /// 更新包配置：下载完成的文件与安装后启动的程序
    /// </summary>
    public sealed class UpdatePackConfig
    {
        public UpdatePackConfig()
        {
            UpdateFiles = new Dictionary<string, string>();
        }

        /// <summary>
        /// 更新完成后启动的程序
        /// </summary>
        public string StartExe { get; set; }

        /// <summary>
        /// 临时文件 -> 目标文件
        /// </summary>
        public Dictionary<string, string> UpdateFiles { get; private set; }
    }
}
