/*
 * Wraps one file of an update so it can be downloaded, put in place and undone. The constructor
 * derives a temp path under Config.TempDirectory and an install path under Config.RootDirectory,
 * and rejects install paths that resolve outside the root, so Config must be set first. Download
 * fetches the URL into the temp path. Install moves any existing file aside to a ".bak" backup and
 * then moves the temp file into place. After Install, either Rollback restores the backup or
 * DeleteBackup discards it.
 */
using System;
using System.IO;
using System.Net;
using IxbeVo.Api.Thrift.Updator;

namespace IxbeVo.Update
{
    public class FileUpdateItem : IUpdateItem
    {
        private readonly FileUpdateResultItem _result;

        private readonly UpdateItemInfo _itemInfo;

        private readonly string _backupFileName;

        private WebClient webclient;

        /// <summary>
        /// 实例化一个文件更新项
        /// </summary>
        /// <remarks>已经处理绝对路径问题</remarks>
        /// <param name="result"></param>
        public FileUpdateItem(FileUpdateResultItem result)
        {
            _result = result;
            var fileName = Path.GetFileName(_result.FileName);
            // The save path is kept under temp, so files of the same name don't share a temp file.
            var savePath = Path.Combine(Config.TempDirectory, _result.SavePath + _result.FileName);
            var installPath = Path.Combine(Config.RootDirectory, _result.SavePath + _result.FileName);
            // Path.Combine returns its second argument unchanged when that is rooted, and ".."
            // segments can climb upward, so the combined install path is checked against the root
            // before any file is touched.
            EnsureUnderRoot(Config.RootDirectory, installPath);
            _backupFileName = installPath + ".bak";
            _itemInfo = new UpdateItemInfo(fileName, savePath, installPath, _result.Url);

        }

        #region IUpdateItem Members

        /// <summary>
        /// 下载
        /// </summary>
        public void Download()
        {
            // Parsing the URL first makes a malformed Url throw UriFormatException before any
            // directory is created.
            var uri = new Uri(_result.Url);
            if (webclient != null)
                webclient.Dispose();
            webclient = DownloadExtension.GetWebClient();
            // Creates the whole nested temp directory chain that the relative SavePath needs, so
            // DownloadFile has somewhere to write.
            Directory.CreateDirectory(Path.GetDirectoryName(_itemInfo.SavePath));
            webclient.DownloadFile(_result.Url, _itemInfo.SavePath);
            webclient.Dispose();
        }


        /// <summary>
        /// 取消正在下载的项
        /// </summary>
        public void Cancel()
        {
            if (webclient!= null)
            {
                // CancelAsync also aborts a DownloadFile that is running.
                webclient.CancelAsync();
                webclient.Dispose();
            }
        }

        /// <summary>
        /// 安装
        /// </summary>
        /// <remarks>The replaced file stays in its backup until DeleteBackup, so Rollback can restore it.</remarks>
        public void Install()
        {
            if (File.Exists(this._itemInfo.InstallPath))
            {
                // File.Move throws when the destination exists, so a backup left by an earlier
                // install is removed first.
                if (File.Exists(this._backupFileName))
                {
                    File.Delete(_backupFileName);
                }
                File.Move(this._itemInfo.InstallPath, this._backupFileName);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(this._itemInfo.InstallPath));
            // The install path is free at this point, because any earlier file was moved to the
            // backup.
            File.Move(this._itemInfo.SavePath, this._itemInfo.InstallPath);
        }


        public UpdateItemInfo UpdateItemInfo
        {
            get { return this._itemInfo; }
        }


        #endregion

        /// <summary>
        /// Deletes the installed file and moves the backup back; when there is no backup, for
        /// example a file that had no earlier version, the installed file is left as it is.
        /// </summary>
        public void Rollback()
        {
            if (File.Exists(this._backupFileName))
            {
                File.Delete(this._itemInfo.InstallPath);
                File.Move(this._backupFileName, this._itemInfo.InstallPath);
            }
        }

        /// <summary>
        /// Called once every item of the group is installed.
        /// </summary>
        public void DeleteBackup()
        {
            if (File.Exists(this._backupFileName))
            {
                File.Delete(this._backupFileName);
            }
        }

        /// <summary>
        /// Throws InvalidDataException unless the fully resolved path starts with the resolved root
        /// plus a separator. An empty root means the current directory. With root "C:\App" the
        /// prefix is "C:\App\", so "C:\App\..\x.dll" resolves to "C:\x.dll" and fails, and
        /// "C:\AppOther\x.dll" fails as well. The comparison ignores case.
        /// </summary>
        private static void EnsureUnderRoot(string rootDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(rootDirectory) ? "." : rootDirectory);
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Install path is outside the root directory: " + path);
        }
    }
}
