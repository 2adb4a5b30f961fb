/*
 * Holds the address of the update server. The host name is resolved to an IP once, in the
 * constructor. The constructor also writes that IP and the port into the static Config, so
 * creating an instance changes the settings that the rest of the updater reads.
 */
using System.Net;

namespace IxbeVo.Update
{
    /// <summary>
    /// 服务器初始化信息
    /// </summary>
    public sealed class ServerInfo
    {
        /// <summary>
        /// 服务器主机名
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 根据主机名和端口生成服务器初始化对象
        /// </summary>
        /// <param name="hostName">主机名称</param>
        /// <param name="port">主机端口</param>
        public ServerInfo(string hostName, int port)
        {
            HostName = hostName;
            // DNS is queried synchronously here, so the constructor can block on a slow lookup.
            IP = GetIP(hostName);
            Port = port;
            Config.IP = IP;
            Config.Port = port;
        }

        /// <summary>
        /// Returns the first address DNS gives for the host. If the lookup throws, the host string
        /// is returned as given, and if DNS returns an empty address list, the result is null.
        /// </summary>
        private string GetIP(string host)
        {
            try
            {
                var ipHostInfo = Dns.GetHostEntry(host);
                var addr = ipHostInfo.AddressList;
                if (addr.Length > 0)
                    return addr[0].ToString();
            }
            catch
            {
                return host;
            }
            return null;
        }
    }
}
