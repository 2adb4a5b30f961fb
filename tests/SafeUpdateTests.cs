/*
 * Runs SafeUpdate.exe's download and install modes from a temp copy under mono, with three
 * arguments for download and none for install. Download tests serve a release through
 * UpdateServer, or a TThreadedServer with a fixed UpdatePack, and then wait for temp's pack file
 * to appear with all its lines or to disappear. The install test writes a pack with
 * UpdatePackConfigUtils, then checks that the files were moved, the pack deleted and the start
 * program run. The error-form test sets UpdateLogic's pack path by reflection and reads the form
 * through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxbeVo.Api.Thrift.SafeUpdate;
using Thrift.Server;
using Thrift.Transport;
using UpdateServerStandIn;
using Xunit;

namespace SafeUpdate.Tests
{
    /// <summary>
    /// SafeUpdate.exe's two jobs. UpdateLogic works in Application.StartupPath, which in this process
    /// is the test runner's folder, so the jobs run from the program's start in a copy of SafeUpdate.exe
    /// in a temp folder; only the error form is looked at in this process.
    /// </summary>
    public class SafeUpdateTests
    {
        /// <summary>
        /// Polls every 50 ms and fails the test through Assert once 30 s have passed, instead of
        /// returning false.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>A temp folder holding SafeUpdate.exe and Thrift.dll, with an empty temp\ in it.</summary>
        private sealed class SafeUpdateFolder : IDisposable
        {
            /// <summary>
            /// A unique root per instance; the download test uses two, one of them as the server's
            /// release folder.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "safeupdate-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Only the last started process is kept, and Dispose kills it if it is still running.
            /// </summary>
            private Process _process;

            public SafeUpdateFolder()
            {
                Directory.CreateDirectory(PathOf("temp"));
                // Copies SafeUpdate's assembly and Thrift's assembly side by side, so the copy can
                // load Thrift from its own folder.
                foreach (var assembly in new[] { typeof(UpdateLogic).Assembly, typeof(TSocket).Assembly })
                {
                    File.Copy(assembly.Location, PathOf(Path.GetFileName(assembly.Location)));
                }
            }

            /// <summary>
            /// The pack path inside this folder's temp, which the program reads in install mode and
            /// writes in download mode.
            /// </summary>
            public string PackFile { get { return PathOf("temp/ixbevo.update.pack"); } }

            public string PathOf(string relativePath)
            {
                return Path.Combine(Root, relativePath);
            }

            /// <summary>Writes a file, creating its folder; returns its full path.</summary>
            public string Write(string relativePath, string text)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relativePath)));
                File.WriteAllText(PathOf(relativePath), text);
                return PathOf(relativePath);
            }

            /// <summary>`mono SafeUpdate.exe args` from this folder.</summary>
            public Process Start(params string[] args)
            {
                // Every argument is quoted, the exe path included, so paths with spaces stay
                // whole.
                var arguments = new[] { PathOf("SafeUpdate.exe") }.Concat(args).Select(a => "\"" + a + "\"");
                var startInfo = new ProcessStartInfo("mono", string.Join(" ", arguments)) { UseShellExecute = false };
                startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
                // Output is not redirected, so it goes to the test runner's console.
                return _process = Process.Start(startInfo);
            }

            public void Dispose()
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit();
                }
                // The process is ended first so none of its files are locked during the delete.
                Directory.Delete(Root, true);
            }
        }

        [Fact]
        public void DownloadModeDownloadsEveryFileIntoTempAndWritesThePack()
        {
            using (var release = new SafeUpdateFolder()) // the update server's release folder
            using (var folder = new SafeUpdateFolder())
            {
                release.Write("application/version.txt", "1.1.0.0");
                release.Write("application/files/readme.txt", "new readme");
                release.Write("application/files/bin/tool.dll", "new tool");
                // The same file name in two folders means the pack must tell files apart by their
                // full path.
                release.Write("application/files/bin/readme.txt", "bin readme"); // the same name in another folder
                for (var i = 0; i < 5; i++) // eight files, whose progress reaches the tray from several threads
                {
                    release.Write("application/files/more" + i + ".txt", "more " + i);
                }
                // Disposing the server before reading the pack proves that the program has
                // finished with it.
                using (var server = new UpdateServer(release.Root))
                {
                    server.Start();
                    // Three arguments (version, .NET version, start exe) select download mode.
                    folder.Start("1.0.0.0", "4.0", "start.exe");
                    // Waits for the full nine lines rather than just the file, so a half-written
                    // pack is never read.
                    WaitFor(() => File.Exists(folder.PackFile) && File.ReadAllLines(folder.PackFile).Length == 9);
                }

                var config = UpdatePackConfigUtils.Deserialize(folder.PackFile);
                Assert.Equal("start.exe", config.StartExe);
                // Keys are temp paths and values are target paths; backslashes become forward
                // slashes and the paths are made full so they compare with PathOf results.
                var files = config.UpdateFiles.ToDictionary(pair => Path.GetFullPath(pair.Key.Replace('\\', '/')),
                                                            pair => Path.GetFullPath(pair.Value.Replace('\\', '/')));
                Assert.Equal(folder.PathOf("readme.txt"), files[folder.PathOf("temp/readme.txt")]);
                Assert.Equal(folder.PathOf("bin/tool.dll"), files[folder.PathOf("temp/bin/tool.dll")]);
                Assert.Equal(folder.PathOf("bin/readme.txt"), files[folder.PathOf("temp/bin/readme.txt")]);
                Assert.Equal("new readme", File.ReadAllText(folder.PathOf("temp/readme.txt")));
                Assert.Equal("new tool", File.ReadAllText(folder.PathOf("temp/bin/tool.dll")));
                Assert.Equal("bin readme", File.ReadAllText(folder.PathOf("temp/bin/readme.txt")));
            }
        }

        /// <summary>
        /// Answers every query with the same pack, whatever version is asked about.
        /// </summary>
        private sealed class PackHandler : SafeUpdateService.Iface
        {
            private readonly UpdatePack _pack;

            public PackHandler(UpdatePack pack)
            {
                _pack = pack;
            }

            public UpdatePack QueryUpdateFiles(string version, string dotNetVersion)
            {
                return _pack;
            }
        }

        [Theory]
        [InlineData("", "missing.txt")]     // the download fails
        [InlineData("..\\", "source.txt")]  // the download works, but the target is outside the startup folder
        public void DownloadModeFailureLeavesNoPack(string savePath, string sourceName)
        {
            using (var folder = new SafeUpdateFolder())
            {
                folder.Write("source/source.txt", "new");
                // A file URI lets the download run without an HTTP server; savePath and sourceName
                // pick the failure case.
                var pack = new UpdatePack
                {
                    Items = new List<UpdatePackItem>
                    {
                        new UpdatePackItem { FileName = "a.txt", SavePath = savePath, Url = new Uri(folder.PathOf("source/" + sourceName)).AbsoluteUri }
                    }
                };
                // Listens on loopback at SafeUpdateHandler.Port, the port the program queries.
                var server = new TThreadedServer(new SafeUpdateService.Processor(new PackHandler(pack)),
                                                 new TServerSocket(IPAddress.Loopback, SafeUpdateHandler.Port, 0));
                // A pack already present must be removed on failure, not merely left unwritten;
                // the wait checks that it disappears.
                folder.Write("temp/ixbevo.update.pack", "an older pack");
                server.Start();
                try
                {
                    folder.Start("1.0.0.0", "4.0", "start.exe");
                    WaitFor(() => !File.Exists(folder.PackFile));
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public void InstallModeMovesFilesIntoPlaceDeletesThePackAndStartsTheExe()
        {
            using (var folder = new SafeUpdateFolder())
            {
                // A shell script as the start program, which writes a marker file named after
                // itself so the test can see it ran.
                var startExe = folder.Write("start.sh", "#!/bin/sh\necho started > \"$0.txt\"\n");
                // Sets the execute bit so the script can be started.
                Process.Start("chmod", "+x \"" + startExe + "\"").WaitForExit();
                folder.Write("c.txt", "old");
                var config = new UpdatePackConfig { StartExe = startExe };
                // The target lies in folders that do not exist yet, so the install must create
                // them.
                config.UpdateFiles.Add(folder.Write("temp/b.txt", "new b"), folder.PathOf("sub/dir/b.txt"));
                // c.txt already holds "old", so the install must overwrite it.
                config.UpdateFiles.Add(folder.Write("temp/c.txt", "new c"), folder.PathOf("c.txt"));
                UpdatePackConfigUtils.Serialize(folder.PackFile, config);

                // No arguments select install mode, which must exit within 30 s.
                Assert.True(folder.Start().WaitForExit(30000));

                Assert.Equal("new b", File.ReadAllText(folder.PathOf("sub/dir/b.txt")));
                Assert.Equal("new c", File.ReadAllText(folder.PathOf("c.txt")));
                Assert.False(File.Exists(folder.PathOf("temp/b.txt")));
                Assert.False(File.Exists(folder.PackFile));
                // The marker is waited for separately because the started script runs on its own
                // after the installer exits.
                WaitFor(() => File.Exists(startExe + ".txt"));
            }
        }

        /// <summary>
        /// The error stays in the form until the user closes it, so this runs UpdateLogic here, on a
        /// thread of its own, with its pack file moved into the temp folder.
        /// </summary>
        [Fact]
        public void InstallModeWithoutPackDoesNothingAndWithMissingTempFileShowsTheError()
        {
            using (var folder = new SafeUpdateFolder())
            {
                var updateLogic = new UpdateLogic();
                // Points the private pack path at this folder, since the default is based on the
                // runner's startup path.
                typeof(UpdateLogic).GetField("_updatePackFileName", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .SetValue(updateLogic, folder.PackFile);
                Func<Thread> install = () =>
                {
                    // STA, because the install thread shows a Windows Forms form.
                    var thread = new Thread(updateLogic.InstallUpdateFiles) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    return thread;
                };

                // With no pack, the install returns at once and opens no form.
                Assert.True(install().Join(10000));
                Assert.Empty(Application.OpenForms.OfType<UpdateForm>());

                var config = new UpdatePackConfig { StartExe = "start.exe" };
                // This source file is never written, so the pack refers to a temp file that does
                // not exist.
                config.UpdateFiles.Add(folder.PathOf("temp/missing.txt"), folder.PathOf("b.txt"));
                config.UpdateFiles.Add(folder.Write("temp/c.txt", "new c"), folder.PathOf("c.txt"));
                UpdatePackConfigUtils.Serialize(folder.PackFile, config);
                var installThread = install();
                UpdateForm form = null;
                WaitFor(() =>
                {
                    form = Application.OpenForms.OfType<UpdateForm>().FirstOrDefault();
                    // The label is read through Invoke because the form's controls belong to the
                    // install thread.
                    return form != null && (string)form.Invoke((Func<string>)(() =>
                        form.Controls.OfType<Label>().Single().Text)) == "更新包文件有丢失，无法更新！";
                });
                // Closing the form lets the install thread finish.
                form.Invoke((Action)form.Close);
                Assert.True(installThread.Join(10000));

                // Nothing is installed: the pack remains and c.txt is never moved into place.
                Assert.True(File.Exists(folder.PackFile));
                Assert.False(File.Exists(folder.PathOf("c.txt")));
            }
        }
    }
}
