/*
 * Global settings: the per-user product data folder and the application's version text.
 */
using System;
using System.IO;
using System.Reflection;

namespace WelreZa.Configuration
{
    /// <summary>
    /// 全局配置
    /// </summary>
    public static class Config
    {
        private const string ProductFolderName = "WelreZa";

        /// <summary>
        /// 当前用户存放产品文件的应用数据目录
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                // Only builds the path; the folder is not created here.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductFolderName);
            }
        }

        /// <summary>
        /// 应用程序的版本号（入口程序集的版本）
        /// </summary>
        public static string Version
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return assembly.GetName().Version.ToString();
            }
        }
    }
}
