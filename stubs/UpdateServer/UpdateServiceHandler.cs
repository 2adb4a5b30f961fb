// Stand-in for the update server's UpdateService: answers IxbeVo.Update's queries from the
// release folder (layout at the top of UpdateServer.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IxbeVo.Api.Thrift.Updator;

namespace UpdateServerStandIn
{
    public sealed class UpdateServiceHandler : UpdateService.Iface
    {
        private readonly UpdateServer _server;

        public UpdateServiceHandler(UpdateServer server)
        {
            _server = server;
        }

        public FileUpdateResult IsUpdatorLatest(string localVersion)
        {
            return FileUpdate("updator", localVersion);
        }

        public FileUpdateResult IsMainLatest(string localVersion, string dotnetVersion)
        {
            return FileUpdate("application", localVersion);
        }

        public List<SitePackInfoResult> GetSitePackUpdateInfos(List<SiteHash> sitePackHashes, string localVersion, string dotnetVersion)
        {
            return SitePacks().Where(pack => sitePackHashes.Any(hash =>
                    string.Equals(hash.Name, pack.Key.Name, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(hash.LocalHash, pack.Value, StringComparison.OrdinalIgnoreCase)))
                .Select(pack => pack.Key).ToList();
        }

        public List<SitePackInfoResult> GetNewSitePackInfos(List<SiteHash> sitePackHashes, string localVersion, string dotnetVersion)
        {
            return SitePacks().Where(pack => !sitePackHashes.Any(hash =>
                    string.Equals(hash.Name, pack.Key.Name, StringComparison.OrdinalIgnoreCase)))
                .Select(pack => pack.Key).ToList();
        }

        /// <summary>
        /// The release of application/ or updator/: new when its version.txt is above the caller's version.
        /// </summary>
        private FileUpdateResult FileUpdate(string kind, string localVersion)
        {
            var version = _server.ReadText(kind + "/version.txt");
            var result = new FileUpdateResult
            {
                HasNewVersion = version != null && new Version(version) > new Version(localVersion),
                Version = version ?? localVersion,
                Description = _server.ReadText(kind + "/description.txt") ?? "",
                Force = false,
                Items = new List<FileUpdateResultItem>()
            };
            var files = _server.PathOf(kind + "/files");
            if (result.HasNewVersion && Directory.Exists(files))
            {
                foreach (var file in Directory.GetFiles(files, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var folder = Path.GetDirectoryName(file).Substring(files.Length).Trim(Path.DirectorySeparatorChar);
                    result.Items.Add(new FileUpdateResultItem
                    {
                        FileName = Path.GetFileName(file),
                        SavePath = folder.Length == 0 ? "" : folder.Replace(Path.DirectorySeparatorChar, '\\') + "\\",
                        Url = _server.UrlOf(file)
                    });
                }
            }
            return result;
        }

        /// <summary>Every pack of sitepacks/ with its hash.</summary>
        private List<KeyValuePair<SitePackInfoResult, string>> SitePacks()
        {
            var packs = new List<KeyValuePair<SitePackInfoResult, string>>();
            var folder = _server.PathOf("sitepacks");
            if (!Directory.Exists(folder))
            {
                return packs;
            }
            foreach (var file in Directory.GetFiles(folder, "*.pack").OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var count = _server.ReadText("sitepacks/" + name + ".count");
                var info = new SitePackInfoResult
                {
                    Name = name,
                    FileName = Path.GetFileName(file),
                    ComicCount = count == null ? 0 : int.Parse(count, CultureInfo.InvariantCulture),
                    UpdateTime = File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    Url = _server.UrlOf(file)
                };
                packs.Add(new KeyValuePair<SitePackInfoResult, string>(info, Md5Of(file)));
            }
            return packs;
        }

        private static string Md5Of(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
