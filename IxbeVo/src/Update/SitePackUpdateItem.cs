/*
 * Represents one site pack: it downloads the pack's file from its URL into the shared temp
 * directory, then moves it into the data\site folder under the shared root directory. Both paths
 * are fixed in the constructor from Config, so the Config directories must be set before the item
 * is created. Before writing, each step checks that the resolved paths stay inside their folders.
 */
using System;
using System.Net;
using System.IO;
using IxbeVo.Api.Thrift.Updator;

namespace IxbeVo.Update
{
    public class SitePackUpdateItem : ISitePackItem
    {
        #region <字段>
        const String relativePath = "data\\site\\";
        private readonly SitePackInfoResult _result;
        private readonly String _savePath;
        private readonly String _installPath;

        private WebClient _webClient;
        #endregion

        #region <构造>
        public SitePackUpdateItem(SitePackInfoResult result)
        {
            _result = result;
            // For example, temp C:\t, root C:\app and file name a.zip give C:\t\a.zip and
            // C:\app\data\site\a.zip. A rooted file name makes Path.Combine return that name
            // alone, and the IsInsideFolder checks then reject it unless it lies in the temp
            // folder.
            _savePath = Path.Combine(Config.TempDirectory, _result.FileName);
            _installPath = Path.Combine(Config.RootDirectory, relativePath + _result.FileName);
        }
        #endregion

        #region <属性>

        public string Name
        {
            get { return _result.Name; }
        }

        public string FileName
        {
            get { return _result.FileName; }
        }

        public int ComicCount
        {
            get { return _result.ComicCount; }
        }

        public string UpdateTime
        {
            get { return _result.UpdateTime; }
        }

        public string RequiredVersion
        {
            get { return _result.RequiredVersion; }
        }

        public string Url
        {
            get { return _result.Url; }
        }

        #endregion

        #region <操作>
        /// <summary>
        /// 下载数据包
        /// </summary>
        /// <remarks>A failure is thrown to the caller.</remarks>
        public void Download(Action done)
        {
            // Constructing the Uri throws for a null or non-absolute URL before anything is
            // written.
            Uri uri = new Uri(_result.Url);
            if (!IsInsideFolder(Config.TempDirectory, _savePath))
            {
                throw new InvalidOperationException("文件路径无效");
            }
            // A client left over from an earlier call is disposed before a new one replaces it.
            if (_webClient != null)
            {
                _webClient.Dispose();
            }
            _webClient = DownloadExtension.GetWebClient();
            // DownloadFile blocks until the file is saved, so done runs only after the whole file
            // is on disk; any failure propagates before done is called.
            _webClient.DownloadFile(_result.Url, _savePath);
            _webClient.Dispose();
            if (done != null)
            {
                done();
            }
        }

        public void Cancel()
        {
            if (_webClient != null)
            {
                // CancelAsync also aborts a DownloadFile that is running.
                _webClient.CancelAsync();
                _webClient.Dispose();
            }
        }
        /// <summary>
        /// Moves the downloaded site pack to its install location
        /// </summary>
        public void Install(Action done)
        {
            if (!IsInsideFolder(Config.TempDirectory, _savePath)
                || !IsInsideFolder(Path.Combine(Config.RootDirectory, relativePath), _installPath))
            {
                throw new InvalidOperationException("文件路径无效");
            }
            // File.Move throws when the destination exists, so an older pack at the install path
            // is deleted first.
            if (File.Exists(_installPath))
            {
                File.Delete(_installPath);
            }
            File.Move(_savePath, _installPath);
            if (done != null)
            {
                done();
            }
        }

        private static Boolean IsInsideFolder(String folder, String path)
        {
            // A null or empty folder resolves to the current directory. The trailing separator is
            // added so that C:\t\ does not match a sibling such as C:\tx\a.zip.
            String root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // A name such as ..\a.zip resolves outside the folder and fails; the comparison
            // ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

    }
}
