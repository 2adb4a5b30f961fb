/*
 * Downloads the files listed in an update pack into a temp folder, then writes a pack file that
 * maps each temp file to its destination. On a later run, it reads that mapping back, moves each
 * file into place under the application folder, and starts the recorded executable.
 * DownloadUpdateFiles and InstallUpdateFiles share only the pack file path set in the constructor,
 * so an install needs an earlier successful download. Both do their per-file work through
 * ForEachInParallel on the thread pool. One lock object serialises tray icon changes and writes to
 * the shared config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeVo.Api.Thrift.SafeUpdate;
using SafeUpdate.Communication.Thrift;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using SafeUpdate.Properties;

namespace SafeUpdate
{

    public sealed class UpdateLogic
    {
        /// <summary>
        /// Used only to query the list of update files; results and errors come back through the
        /// two callbacks passed in DownloadUpdateFiles.
        /// </summary>
        private readonly SafeUpdateThriftClient _service;

        /// <summary>
        /// Every destination path is built under this folder, and IsInRootDirectory checks each one
        /// against it.
        /// </summary>
        private readonly string _rootDirectory;
        private readonly string _tempDirectory;
        /// <summary>
        /// Holds the serialized config. It is written only after every file has downloaded, deleted
        /// when a download batch fails, and read and then deleted by InstallUpdateFiles.
        /// </summary>
        private readonly string _updatePackFileName;

        /// <summary>
        /// Shared by the timer callback, the download workers, the progress callback and the
        /// completion handlers. It guards trayIcon and the UpdateFiles dictionary.
        /// </summary>
        private readonly object _locker;

        /// <summary>
        /// Each download worker creates and disposes its own client. A null Proxy means no proxy is
        /// used, and every request sends the fixed User-Agent header.
        /// </summary>
        private WebClient GetWebClient()
        {
            var client = new WebClient { Proxy = null };
            client.Headers["User-Agent"] =
                "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

            return client;
        }

        /// <summary>
        /// Queues one thread pool work item per element and blocks the caller until all of them
        /// have run. Progress is reported before each worker's own decrement, so the first worker
        /// to finish reports 0 of N. The final call after the wait reports N of N. Progress
        /// callbacks can run on several threads at once.
        /// </summary>
        private void ForEachInParallel<T>(IEnumerable<T> list, Action<T> action, Action<int, int> progress = null)
        {
            // Materialises the sequence once so it is not enumerated twice; an array is used as it
            // is.
            var localList = list as T[] ?? list.ToArray();
            var count = localList.Count();
            var totalCount = count;

            // With no items, no worker would ever set the event and WaitOne would block forever.
            // Empty input therefore returns at once and never calls progress.
            if (count == 0)
            {
                return;
            }

            // The event is disposed only after WaitOne returns, which happens after the last
            // worker has set it.
            using (var resetEvent = new ManualResetEvent(false))
            {
                foreach (var item in localList)
                {
                    // Copies the loop variable so each queued closure captures its own item.
                    var localItem = item;
                    ThreadPool.QueueUserWorkItem(t =>
                    {
                        action(localItem);

                        if (progress != null)
                        {
                            progress(totalCount - count, totalCount);
                        }

                        // Only the worker that brings the count to zero signals completion, and
                        // Interlocked keeps two workers from both seeing the same value.
                        if (Interlocked.Decrement(ref count) == 0)
                        {
                            resetEvent.Set();
                        }
                    });
                }

                resetEvent.WaitOne(); //阻塞代码
                if (progress != null)
                {
                    // Guarantees a final 100% report, because the workers' own reports always lag
                    // by their own item.
                    progress(totalCount, totalCount);
                }
            }
        }

        /// <summary>
        /// All three paths come from the startup folder. For example, a startup path of C:\App
        /// gives C:\App\temp and C:\App\temp\ixbevo.update.pack.
        /// </summary>
        public UpdateLogic()
        {
            _rootDirectory = Application.StartupPath;
            _tempDirectory = string.Format("{0}\\temp", Application.StartupPath);
            _updatePackFileName = string.Format("{0}\\temp\\ixbevo.update.pack", Application.StartupPath);

            _locker = new object();

            _service = new SafeUpdateThriftClient();
        }

        /// <summary>
        /// Shows a tray icon, starts a timer that swaps its icon every 500 ms, and hands two
        /// callbacks to QueryUpdateFilesAsync. The first callback downloads every listed file and
        /// writes the pack file. The second reports failure. Every ending path stops and disposes
        /// the timer. startExe is only stored in the config, for InstallUpdateFiles to launch.
        /// </summary>
        public void DownloadUpdateFiles(string version, string dotNetVersion, string startExe)
        {
            // Raises the per-host connection limit so the parallel downloads are not held to the
            // default limit.
            ServicePointManager.DefaultConnectionLimit = 50;

            var trayIcon = new NotifyIcon
            {
                Icon = Resources.update_download_1,
                Text = string.Format("千寻漫画盒版本更新"),
                BalloonTipIcon = ToolTipIcon.Info,
                BalloonTipTitle = "千寻漫画盒 版本更新",
                BalloonTipText = "千寻漫画盒正在下载更新",
                Visible = true
            };
            // The balloon is shown for 10000 ms.
            trayIcon.ShowBalloonTip(10000);

            // Read and flipped only inside the timer callback under the lock, so each tick
            // alternates between the first two icons.
            var firstIcon = true;
            // Mono's NotifyIcon redraws on each Text or Icon change; the tray changes one thread at a time.
            var timer = new System.Threading.Timer(o =>
            {
                lock (_locker)
                {
                    trayIcon.Icon = firstIcon ? Resources.update_download_2 : Resources.update_download_1;
                    firstIcon = !firstIcon;
                }
            }, null, 0, 500);
            // Sets the same due time and period the constructor already gave.
            timer.Change(0, 500);

            _service.QueryUpdateFilesAsync(version, dotNetVersion,
                updatePack =>
                {
                    // Deletes any pack file so a later install cannot pick up a config from a
                    // failed batch. It then shows the failure and stops the timer. A deletion
                    // error is swallowed so the tray message still appears.
                    Action failAction = () =>
                    {
                        try
                        {
                            if (File.Exists(_updatePackFileName))
                            {
                                File.Delete(_updatePackFileName);
                            }
                        }
                        catch
                        {
                        }
                        lock (_locker)
                        {
                            trayIcon.BalloonTipText = "更新失败！";
                            trayIcon.ShowBalloonTip(10000);
                            // Change(-1, -1) stops further ticks before the timer is disposed.
                            timer.Change(-1, -1);
                            timer.Dispose();
                        }
                    };

                    try
                    {
                        // UpdateFiles maps each temp file path (key) to its destination path
                        // (value). This is the mapping InstallUpdateFiles moves from.
                        var updatePackConfig = new UpdatePackConfig
                        {
                            StartExe = startExe
                        };

                        // Any worker that fails an item sets this flag. It is read only after
                        // ForEachInParallel has returned.
                        var isDownloadFailed = false;
                        ForEachInParallel(updatePack.Items,
                                          updateFile =>
                                          {
                                              // Path.GetFileName returns null only for a null
                                              // FileName, so an item without a file name fails the
                                              // whole batch.
                                              var fileName = Path.GetFileName(updateFile.FileName);
                                              if (fileName != null)
                                              {
                                                  // The save path is kept under temp, so files of the same name don't share a temp file.
                                                  var tempFileName = Path.Combine(_tempDirectory, updateFile.SavePath + updateFile.FileName);
                                                  // SavePath and FileName are joined by plain
                                                  // concatenation. For example, SavePath "plugins\"
                                                  // with FileName "a.dll" gives temp\plugins\a.dll and
                                                  // root\plugins\a.dll.
                                                  var nextVersionFileName =
                                                      Path.Combine(_rootDirectory, updateFile.SavePath + updateFile.FileName);
                                                  // A rooted SavePath or one with ".." segments can
                                                  // resolve outside the application folder. Such an
                                                  // item fails the batch and is neither downloaded nor
                                                  // recorded.
                                                  if (!IsInRootDirectory(nextVersionFileName))
                                                  {
                                                      isDownloadFailed = true;
                                                      return;
                                                  }
                                                  var fileUrl = updateFile.Url;

                                                  using (var client = GetWebClient())
                                                  {
                                                      try
                                                      {
                                                          // Creates the temp subfolders that SavePath adds
                                                          // before the download writes into them.
                                                          Directory.CreateDirectory(Path.GetDirectoryName(tempFileName));
                                                          client.DownloadFile(fileUrl, tempFileName);
                                                      }
                                                      catch (Exception)
                                                      {
                                                          // The pair is still recorded below, but the flag
                                                          // makes the whole batch fail, so the pack file is
                                                          // not written.
                                                          isDownloadFailed = true;
                                                      }

                                                      lock (_locker)
                                                      {
                                                          // Several workers add to the same dictionary, so
                                                          // each Add is made under the lock.
                                                          updatePackConfig.UpdateFiles.Add(tempFileName, nextVersionFileName);
                                                      }
                                                  }
                                              }
                                              else
                                              {
                                                  isDownloadFailed = true;
                                              }
                                          }, (count, totalCount) =>
                                          {
                                              // For example, 3 of 8 items gives 37, because the
                                              // cast truncates 37.5.
                                              var finishRatio = (int) (count*100.0/totalCount);
                                              lock (_locker)
                                              {
                                                  trayIcon.Text = string.Format("千寻漫画盒正在下载更新(完成{0}%)", finishRatio);
                                              }
                                          }
                            );

                        // One failed item discards the whole batch; no partial pack file is ever
                        // written.
                        if (isDownloadFailed)
                        {
                            failAction();
                        }
                        else
                        {
                            lock (_locker)
                            {
                                // Switches to a third icon to mark the save step.
                                trayIcon.Icon = Resources.update_download_3;
                            }
                            // Writing this file is the step that lets InstallUpdateFiles run on a
                            // later start.
                            UpdatePackConfigUtils.Serialize(_updatePackFileName, updatePackConfig);

                            lock (_locker)
                            {
                                trayIcon.BalloonTipText = "千寻漫画盒已更新完成，下次启动生效！";
                                trayIcon.ShowBalloonTip(10000);
                                timer.Change(-1, -1);
                                timer.Dispose();
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in the success path, including serialization, takes the
                        // same failure route as a failed download.
                        failAction();
                    }
                },
                error =>
                {
                    // The query itself failed, so no file was downloaded. The message is shown and
                    // the timer stopped, but no pack file is deleted.
                    lock (_locker)
                    {
                        trayIcon.BalloonTipText = "更新失败！";
                        trayIcon.ShowBalloonTip(10000);
                        timer.Change(-1, -1);
                        timer.Dispose();
                    }
                });
        }

        /// <summary>
        /// When the pack file yields a config, shows UpdateForm as a modal dialog. The work starts
        /// from Shown on a pool thread, so the dialog stays responsive, and every form update goes
        /// through Invoke. A null config means nothing is shown.
        /// </summary>
        public void InstallUpdateFiles()
        {
            var updatePackConfig = UpdatePackConfigUtils.Deserialize(_updatePackFileName);
            if (updatePackConfig != null)
            {
                var updateForm = new UpdateForm();
                updateForm.SetTitle("千寻漫画盒，正在更新");

                updateForm.Shown += (s, args) =>
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                            updateForm.Invoke((Action)(() => { updateForm.SetProgressValue(0); }));

                            // Every temp file must exist before anything moves. Otherwise an error
                            // is shown, and the pack file is kept.
                            if (updatePackConfig.UpdateFiles.Any(fileInfo => !File.Exists(fileInfo.Key)))
                            {
                                updateForm.Invoke((Action)(() => { updateForm.SetError("更新包文件有丢失，无法更新！"); }));
                                return;
                            }

                            try
                            {
                                // Destinations with these exact file names are left out: they are
                                // never replaced, and their temp copies stay in place. Contains
                                // compares names with case.
                                var ignoreInUseFiles = new[]
                                    {
                                        "Thrift4Update.dll",
                                        "SafeUpdate.exe",
                                    };
                                var updateFiles = new Dictionary<string, string>(updatePackConfig.UpdateFiles.Count);
                                foreach (var pair in updatePackConfig.UpdateFiles)
                                {
                                    var toFileName = Path.GetFileName(pair.Value);
                                    if (!ignoreInUseFiles.Contains(toFileName))
                                    {
                                        updateFiles.Add(pair.Key, pair.Value);
                                    }
                                }

                                // All destinations are checked before any file moves. The first
                                // locked one ends the install without changing any file and
                                // without deleting the pack file.
                                foreach (var updateFile in updateFiles)
                                {
                                    if (IsFileInUse(updateFile.Value))
                                    {
                                        MessageBox.Show(updateFile.Value);

                                        updateForm.Invoke((Action)(() =>
                                        {
                                            updateForm.SetError(string.Format("目标文件:{0}被占用，更新失败！",
                                                                              updateFile.Value));
                                        }));
                                        return;
                                    }
                                }

                                // Workers write both values without a lock; afterwards, only the
                                // success flag is read.
                                var installSuccess = true;
                                Exception installException = null;
                                ForEachInParallel(updateFiles.ToArray(),
                                                  fileInfo =>
                                                  {
                                                      try
                                                      {
                                                          // File.Move does not overwrite, so an existing
                                                          // destination is deleted first.
                                                          if (File.Exists(fileInfo.Value))
                                                          {
                                                              File.Delete(fileInfo.Value);
                                                          }

                                                          // Creates missing destination folders, such as a new
                                                          // subfolder that SavePath introduced.
                                                          var nextVersionFileDirectory = Path.GetDirectoryName(fileInfo.Value);
                                                          if (nextVersionFileDirectory != null && !Directory.Exists(nextVersionFileDirectory))
                                                          {
                                                              Directory.CreateDirectory(nextVersionFileDirectory);
                                                          }
                                                          File.Move(fileInfo.Key, fileInfo.Value);
                                                      }
                                                      catch (Exception e)
                                                      {
                                                          installSuccess = false;
                                                          installException = e;
                                                      }
                                                  }, (count, totalCount) =>
                                                  {
                                                      // The progress callback runs on pool threads, so the
                                                      // bar is updated through Invoke on the UI thread.
                                                      updateForm.Invoke((Action)(() =>
                                                          updateForm.SetProgressValue((int)(count * 100.0 / totalCount)))
                                                          );
                                                  });

                                // The pack file is deleted whether or not every move succeeded, so
                                // the same pack is not applied again.
                                File.Delete(_updatePackFileName);

                                if (installSuccess)
                                {
                                    updateForm.Invoke((Action)(() =>
                                    {
                                        updateForm.SetTitle("千寻漫画盒，已更新完成！");
                                        updateForm.Close();
                                    }));
                                    // Runs only after all moves have succeeded, launching the
                                    // executable that was recorded during the download.
                                    var process = new Process
                                    {
                                        StartInfo = new ProcessStartInfo(updatePackConfig.StartExe)
                                    };
                                    process.Start();
                                }
                                else
                                {
                                    updateForm.Invoke((Action)(() =>
                                    {
                                        updateForm.SetError("出现未知错误，更新失败！");
                                    }));
                                }
                            }
                            catch (Exception)
                            {
                                updateForm.Invoke((Action)(() =>
                                {
                                    updateForm.SetError("更新失败！");
                                }));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                };

                try
                {
                    updateForm.ShowDialog();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugMessage(string info)
        {
            Console.WriteLine(info);
        }

        #region 工具类代码

        /// <summary>
        /// Resolves both paths to full form and gives the root exactly one trailing separator. This
        /// keeps C:\App from matching C:\AppOther\x. The comparison ignores case. A path that
        /// cannot be resolved counts as outside.
        /// </summary>
        private bool IsInRootDirectory(string path)
        {
            try
            {
                var rootPath = Path.GetFullPath(_rootDirectory)
                                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                               + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 判断文件是否被进程占用
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static bool IsFileInUse(string fileName)
        {
            try
            {
                // A missing destination is not in use, and any other error while checking counts
                // as in use.
                if (!File.Exists(fileName))
                {
                    return false;
                }

                var fileInfo = new FileInfo(fileName);
                return IsFileLocked(fileInfo);
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 判断文件是否被进程占用
        /// </summary>
        /// <param name="file"></param>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening with FileShare.None fails with an IOException while another handle is
                // open. Other exceptions pass up to IsFileInUse, which treats them as in use.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 执行CMD命令
        /// </summary>
        /// <param name="cmd">CMD命令</param>
        /// <returns>返回执行结果</returns>
        public static string Cmd(params string[] cmd)
        {
            // 打开cmd
            var p = new Process
            {
                StartInfo =
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = false, //是否使用操作系统shell启动 
                        RedirectStandardInput = true, //接受来自调用程序的输入信息 
                        RedirectStandardOutput = true, //由调用程序获取输出信息 
                        RedirectStandardError = true, //重定向标准错误输出 
                        CreateNoWindow = true //不显示程序窗口 
                    }
            };
            p.Start(); //启动程序 
            p.BeginErrorReadLine(); // the error stream is drained in the background, so a full pipe can't block the command

            //向cmd窗口发送输入信息 
            p.StandardInput.AutoFlush = true;

            // Each string is written as one input line, and the same shell runs them in order.
            foreach (var c in cmd)
            {
                p.StandardInput.WriteLine(c);
            }

            // Ends the shell after the given commands, so ReadToEnd can reach the end of the
            // stream.
            p.StandardInput.WriteLine("exit");

            //获取cmd窗口的输出信息 
            var output = p.StandardOutput.ReadToEnd(); //waitForExit()之前输出 

            p.WaitForExit(); //等待程序执行完退出进程 
            // Releases the process resources; the text returned is everything the shell wrote to
            // standard output.
            p.Close();
            return output;
        }

        #endregion
    }
}
