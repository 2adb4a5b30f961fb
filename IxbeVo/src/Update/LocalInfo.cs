/*
 * Groups the local facts the updater needs: the application's path, temp and root directories,
 * process ID and versions, the updater's process ID and version, and the server details. All
 * values are set once in the constructors and are read-only afterwards.
 */
using System;

namespace IxbeVo.Update
{
    public sealed class LocalInfo
    {
        public ApplicationInfo ApplicationInfo { get; private set; }
        public UpdatorInfo UpdatorInfo { get; private set; }
        public ServerInfo ServerInfo { get; private set; }

        public LocalInfo(ApplicationInfo applicationInfo, UpdatorInfo updatorInfo, ServerInfo serverInfo)
        {
            ApplicationInfo = applicationInfo;
            UpdatorInfo = updatorInfo;
            ServerInfo = serverInfo;
        }
    }

    public sealed class UpdatorInfo
    {
        public int PID { get; private set; }
        public String Version { get;  private set; }

        public UpdatorInfo(int pid, string version)
        {
            PID = pid;
            Version = version;
        }
    }

    public sealed class ApplicationInfo
    {
        public String Path { get; private set; }
        public String TempDir { get; private set; }
        public String RootDir { get; private set; }
        public int PID { get; private set; }
        public String Version { get; private set; }
        public String DOTNETVersion { get; private set; }
        public ApplicationInfo(String path, string temp, string root, int pid, string version, string dotNetVersion)
        {
            Path = path;
            TempDir = temp;
            RootDir = root;
            PID = pid;
            Version = version;
            DOTNETVersion = dotNetVersion;
            // Creating an ApplicationInfo also sets the shared Config directories that
            // SitePackUpdateItem reads in its constructor, so it must be built before any site
            // pack item. A later ApplicationInfo overwrites these values.
            Config.TempDirectory = temp;
            Config.RootDirectory = root;
        }


    }
}
