/*
 * Runs the updater in one of two modes chosen by argument count: with no arguments it installs
 * downloaded files and exits; with arguments it starts a download.
 */
using System;
using System.Windows.Forms;

namespace SafeUpdate
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// SafeUpdate.exe &lt;version&gt; &lt;dotNetVersion&gt; &lt;startExe&gt;：在托盘中下载更新包；
        /// SafeUpdate.exe：安装已下载的更新包。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var updateLogic = new UpdateLogic();
            if (args.Length == 0)
            {
                updateLogic.InstallUpdateFiles();
            }
            else
            {
                updateLogic.DownloadUpdateFiles(args[0], args[1], args[2]);
                // With no form, Application.Run keeps this thread pumping messages until
                // Application.Exit is called.
                Application.Run();
            }
        }
    }
}
