/*
 * Runs the update client end to end against a local server that serves a release folder, with the
 * application's root and temp folders kept in a per-test temporary tree. A typical test fills the
 * release and root folders, starts the server, builds a client for a given version, queries,
 * downloads into temp and then installs into root. The tests cover replacing files, rolling back
 * from .bak copies, refusing files in use and paths outside the root, finding no update, the
 * updator group whose install is disabled, site packs compared by MD5, cancelling a download, and
 * every query failing quietly with no server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using IxbeVo.Api.Thrift.Updator;
using Xunit;

namespace IxbeVo.Update.Tests
{
    /// <summary>
    /// A release folder served by the stand-in update server (port 9093), and the application's
    /// root and temp folders, with LocalInfo (and so Config) pointing at them.
    /// </summary>
    public sealed class UpdateFolders : IDisposable
    {
        /// <summary>
        /// xUnit builds a new UpdateTests object, and so a new UpdateFolders, for each test, so
        /// every test gets its own tree.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null in tests that never call StartServer, which is why Dispose checks it.
        /// </summary>
        private UpdateServerStandIn.UpdateServer _server;

        public UpdateFolders()
        {
            Directory.CreateDirectory(Release);
            Directory.CreateDirectory(Root);
            Directory.CreateDirectory(Temp);
        }

        public string Release { get { return Path.Combine(Folder, "release"); } }
        public string Root { get { return Path.Combine(Folder, "root"); } }
        public string Temp { get { return Path.Combine(Folder, "temp"); } }

        public void StartServer()
        {
            _server = new UpdateServerStandIn.UpdateServer(Release);
            _server.Start();
        }

        /// <summary>Writes a file, creating its folders; path is relative to folder, '/' separated.</summary>
        public static string Write(string folder, string path, string text)
        {
            // Separators are converted, so "plugins/Plugin.dll" becomes plugins\Plugin.dll on
            // Windows.
            var full = Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
            // For a top-level file this is the folder itself, and creating a folder that already
            // exists does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public string Read(string path)
        {
            return File.ReadAllText(Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar)));
        }

        /// <summary>The client as LanlaVel's Updator.LoadConfig builds it.</summary>
        public UpdateClient Client(string applicationVersion, string updatorVersion = "1.0.0.0")
        {
            // The live process id is used for both the application and the updator.
            var pid = Process.GetCurrentProcess().Id;
            var appInfo = new ApplicationInfo(Path.Combine(Root, "Reader.exe"), Temp, Root, pid, applicationVersion, "4.0");
            var serverInfo = new ServerInfo("api.updates.example", UpdateServerStandIn.UpdateServer.ThriftPort);
            return new UpdateClient(new LocalInfo(appInfo, new UpdatorInfo(pid, updatorVersion), serverInfo));
        }

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Dispose();
            }
            Directory.Delete(Folder, true);
        }
    }

    public sealed class UpdateTests : IDisposable
    {
        private readonly UpdateFolders _folders = new UpdateFolders();
        private readonly List<string> _errors = new List<string>();

        public UpdateTests()
        {
            UpdateFolders.Write(_folders.Release, "application/version.txt", "1.1.0.0");
            UpdateFolders.Write(_folders.Release, "application/description.txt", "新版本");
            UpdateFolders.Write(_folders.Release, "application/files/Reader.exe", "reader 1.1");
            UpdateFolders.Write(_folders.Release, "application/files/plugins/Plugin.dll", "plugin 1.1");
            UpdateFolders.Write(_folders.Root, "Reader.exe", "reader 1.0");
            UpdateFolders.Write(_folders.Root, "plugins/Plugin.dll", "plugin 1.0");
        }

        public void Dispose()
        {
            _folders.Dispose();
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            {
                // Lowercase hex with no hyphens, 32 characters, the same format as
                // SiteHash.LocalHash.
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Query and download, as UpdateClientWrapper.IsApplicationHasNewVersion does.</summary>
        private ApplicationUpdateGroup QueryAndDownload()
        {
            _folders.StartServer();
            var client = _folders.Client("1.0.0.0");
            Assert.True(client.QueryApplicationUpdate(_errors.Add));
            var downloaded = 0;
            // The progress callback keeps only the last index. It must equal Count, so indexes run
            // from 1: with two items the last index is 2.
            client.ApplicationUpdateGroup.DownloadItems((item, index, count) => downloaded = index, e => _errors.Add(e.Message));
            Assert.Equal(client.ApplicationUpdateGroup.Count, downloaded);
            return client.ApplicationUpdateGroup;
        }

        [Fact]
        public void ApplicationUpdate_DownloadsIntoTempAndReplacesTheFilesUnderRoot()
        {
            // A third file shares Reader.exe's name in another folder, so the install must match
            // files by relative path and not by bare name.
            UpdateFolders.Write(_folders.Release, "application/files/plugins/Reader.exe", "plugin reader 1.1"); // the same name in another folder
            var group = QueryAndDownload();
            Assert.Equal("1.1.0.0", group.NewVersion);
            Assert.Equal("新版本", group.Description);
            Assert.Equal("plugin 1.1", File.ReadAllText(Path.Combine(_folders.Temp, "plugins", "Plugin.dll")));
            // Deleting the plugins folder in root lets the test check that Install creates it
            // again.
            Directory.Delete(Path.Combine(_folders.Root, "plugins"), true); // Install makes the missing folder

            group.InstallItems(null, e => _errors.Add(e.Message));

            Assert.Empty(_errors);
            Assert.Equal("reader 1.1", _folders.Read("Reader.exe"));
            Assert.Equal("plugin 1.1", _folders.Read("plugins/Plugin.dll"));
            Assert.Equal("plugin reader 1.1", _folders.Read("plugins/Reader.exe"));
            // Neither .bak copies in root nor downloads in temp are left after a successful
            // install.
            Assert.Empty(Directory.GetFiles(_folders.Root, "*.bak", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(_folders.Temp));
        }

        [Fact]
        public void ApplicationUpdate_FailingInstallRollsTheFilesBackFromTheirBak()
        {
            var group = QueryAndDownload();
            // With this download gone, Install fails after Reader.exe has already been replaced,
            // so the rollback must put back its 1.0 copy.
            File.Delete(Path.Combine(_folders.Temp, "plugins", "Plugin.dll")); // Reader.exe is installed before it

            group.InstallItems(null, e => _errors.Add(e.GetType().Name));

            // Exactly one error is reported, and both files hold their 1.0 text again.
            Assert.Equal(new[] { "FileNotFoundException" }, _errors);
            Assert.Equal("reader 1.0", _folders.Read("Reader.exe"));
            Assert.Equal("plugin 1.0", _folders.Read("plugins/Plugin.dll"));
            Assert.Empty(Directory.GetFiles(_folders.Root, "*.bak", SearchOption.AllDirectories));
        }

        [Fact]
        public void ApplicationUpdate_FileInUseRefusesTheInstall()
        {
            var group = QueryAndDownload();
            // FileShare.Read lets other opens only read, so any attempt to replace Reader.exe is
            // refused while this stream is open.
            using (new FileStream(Path.Combine(_folders.Root, "Reader.exe"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                group.InstallItems(null, e => _errors.Add(e.Message));
                // With a null error callback the same refusal must neither throw nor add a second
                // error.
                group.InstallItems(null, null);
            }

            Assert.Equal(new[] { "文件被占用中" }, _errors);
            Assert.Equal("reader 1.0", _folders.Read("Reader.exe"));
            Assert.Equal("plugin 1.0", _folders.Read("plugins/Plugin.dll"));
        }

        [Fact]
        public void InstallPathsOutsideTheRootAreRefused()
        {
            // The client is built only so that Config points at this test's root, against which
            // the paths below are checked.
            _folders.Client("1.0.0.0");
            var outside = new FileUpdateResultItem { FileName = "..\\outside.dll", SavePath = "", Url = "http://api.updates.example:9095/x" };
            // An item whose path leaves the root is rejected when it is built, while a site pack
            // is rejected only when Install is called.
            Assert.Throws<InvalidDataException>(() => new FileUpdateItem(outside));

            var pack = new SitePackUpdateItem(new SitePackInfoResult { Name = "x", FileName = "..\\..\\outside.pack" });
            var error = Assert.Throws<InvalidOperationException>(() => pack.Install(null));
            Assert.Equal("文件路径无效", error.Message);
        }

        [Fact]
        public void NoNewVersion_QueryReturnsFalse()
        {
            _folders.StartServer();
            // The client already reports the release's version, so the query finds nothing and
            // leaves the group null.
            var client = _folders.Client("1.1.0.0");
            Assert.False(client.QueryApplicationUpdate(_errors.Add));
            Assert.Null(client.ApplicationUpdateGroup);
            Assert.Empty(_errors);
        }

        [Fact]
        public void UpdatorUpdate_DownloadsButInstallIsNotEnabled()
        {
            UpdateFolders.Write(_folders.Release, "updator/version.txt", "2.0.0.0");
            UpdateFolders.Write(_folders.Release, "updator/files/LanlaVel.exe", "updater 2.0");
            _folders.StartServer();
            var client = _folders.Client("1.1.0.0", "1.0.0.0");

            Assert.True(client.QueryUpdatorUpdate(_errors.Add));
            client.UpdatorUpdateGroup.DownloadItems(null, e => _errors.Add(e.Message));

            Assert.Empty(_errors);
            // Updator files are downloaded straight into temp.
            Assert.Equal("updater 2.0", File.ReadAllText(Path.Combine(_folders.Temp, "LanlaVel.exe")));
            var error = Assert.Throws<Exception>(() => client.UpdatorUpdateGroup.InstallItems(null, null));
            Assert.Equal("UpdatorGasket.exe未启用!", error.Message);
        }

        [Fact]
        public void SitePacks_ChangedAndNewPacksAreFoundDownloadedAndInstalled()
        {
            UpdateFolders.Write(_folders.Release, "sitepacks/changed.pack", "changed 2");
            var same = UpdateFolders.Write(_folders.Release, "sitepacks/same.pack", "same");
            UpdateFolders.Write(_folders.Release, "sitepacks/added.pack", "added");
            Directory.CreateDirectory(Path.Combine(_folders.Root, "data", "site"));
            _folders.StartServer();
            var client = _folders.Client("1.1.0.0");
            // "changed" has a hash that cannot match its file, "same" has its real MD5, and
            // "added" is not listed.
            var hashes = new List<SiteHash>
            {
                new SiteHash { Name = "changed", LocalHash = "0123456789abcdef0123456789abcdef" },
                new SiteHash { Name = "same", LocalHash = Md5(same) }
            };

            // QuerySitePackUpdate returns only listed packs whose hash differs, so "same" is left
            // out.
            Assert.True(client.QuerySitePackUpdate(hashes, _errors.Add));
            Assert.Equal(new[] { "changed" }, client.SitePackUpdateGroup.Items.Select(item => item.Name));

            // QueryNewSitePack returns packs the list lacks and replaces SitePackUpdateGroup, so
            // the group below holds only "added.pack".
            Assert.True(client.QueryNewSitePack(hashes, _errors.Add));
            var group = client.SitePackUpdateGroup;
            Assert.Equal(new[] { "added.pack" }, group.Items.Select(item => item.FileName));

            var loaded = new List<int>();
            var done = new List<int>();
            // The download has a start callback and a done callback; the single item is reported
            // with index 1 in each.
            group.DownloadItems((item, index, count) => loaded.Add(index), (item, index, count) => done.Add(index), e => _errors.Add(e.Message));
            Assert.Equal(new[] { 1 }, loaded);
            Assert.Equal(new[] { 1 }, done);
            Assert.Equal("added", File.ReadAllText(Path.Combine(_folders.Temp, "added.pack")));

            var cancelled = 0;
            // Cancelling after the download has finished still reports each item, here index 1.
            group.CancelDownloadItems((item, index, count) => cancelled = index, e => _errors.Add(e.Message));
            Assert.Equal(1, cancelled);

            // The pack is installed into root's data/site folder, created earlier in this test.
            group.Items.Single().Install(null);
            Assert.Equal("added", _folders.Read("data/site/added.pack"));
            Assert.Empty(_errors);

            // A download that fails is reported, not counted as done.
            File.Delete(Path.Combine(_folders.Release, "sitepacks", "added.pack"));
            // With the release file gone the server cannot supply it, so the error callback gets a
            // WebException and done still holds only the first run's 1.
            group.DownloadItems(null, (item, index, count) => done.Add(index), e => _errors.Add(e.GetType().Name));
            Assert.Equal(new[] { "WebException" }, _errors);
            Assert.Equal(new[] { 1 }, done);
        }

        [Fact]
        public void CancelStopsTheRunningDownload()
        {
            _folders.Client("1.0.0.0");
            // Port 0 lets the system pick a free port. The listener accepts a connection but never
            // replies, so a download hangs until it is cancelled.
            var listener = new TcpListener(IPAddress.Loopback, 0); // answers no request
            listener.Start();
            try
            {
                var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/file";
                var application = new ApplicationUpdateGroup(new FileUpdateResult
                {
                    Items = new List<FileUpdateResultItem> { new FileUpdateResultItem { FileName = "a.dll", SavePath = "", Url = url } }
                }, 0, "");
                // The same listener serves both groups, and each AssertCancelStops accepts one
                // connection.
                AssertCancelStops(listener, error => application.DownloadItems(null, error), () => application.CancelDownloadItems(null, null));

                var sitePacks = new SitePackUpdateGroup(new List<SitePackInfoResult> { new SitePackInfoResult { Name = "a", FileName = "a.pack", Url = url } });
                AssertCancelStops(listener, error => sitePacks.DownloadItems(null, null, error), () => sitePacks.CancelDownloadItems(null, null));
            }
            finally
            {
                listener.Stop();
            }
        }

        private static void AssertCancelStops(TcpListener listener, Action<Action<Exception>> download, Action cancel)
        {
            Exception failure = null;
            // A background thread, so a download that never ends cannot keep the test process
            // alive.
            var thread = new Thread(() => download(e => failure = e)) { IsBackground = true };
            thread.Start();
            // AcceptTcpClient blocks until the download has connected, so cancel runs only once
            // the request is in flight. The accepted socket is closed only after the join, so the
            // cancel alone must end the download.
            using (listener.AcceptTcpClient())
            {
                cancel();
                // The download gets ten seconds to end after cancel; otherwise the test fails with
                // this message.
                Assert.True(thread.Join(10000), "the download went on");
            }
            // Join makes the thread's write to failure visible here, and the cancel has to reach
            // the error callback as a WebException.
            Assert.IsType<WebException>(failure);
        }

        [Fact]
        public void ServerDown_EveryQueryReturnsFalseWithoutThrowing()
        {
            // No server is started, so each query below must report false through its return value
            // and not throw.
            var client = _folders.Client("1.0.0.0");
            var hashes = new List<SiteHash> { new SiteHash { Name = "a", LocalHash = "b" } };

            Assert.False(client.QueryApplicationUpdate(_errors.Add));
            Assert.False(client.QueryUpdatorUpdate(_errors.Add));
            Assert.False(client.QuerySitePackUpdate(hashes, _errors.Add));
            Assert.False(client.QueryNewSitePack(hashes, _errors.Add));
        }
    }
}
