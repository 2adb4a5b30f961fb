/*
 * Reports network availability from local adapter state without contacting any host, and passes on
 * the system's availability-changed event.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace WelreZa.Utilities
{
    /// <summary>
    /// 网络状态
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// 有一个已连接（非回环）的网卡配置了 DNS 服务器时，网络可用
        /// </summary>
        public static bool CheckNetworkAvaliableByDNS()
        {
            try
            {
                // An adapter counts only if it is up, is not loopback and lists at least one DNS
                // server; one such adapter is enough for true.
                return NetworkInterface.GetAllNetworkInterfaces()
                                       .Where(item => item.OperationalStatus == OperationalStatus.Up &&
                                                      item.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                                       .Any(item => item.GetIPProperties().DnsAddresses.Count > 0);
            }
            catch (Exception)
            {
                // A failure while querying adapters is reported as no network.
                return false;
            }
        }

        /// <summary>
        /// 网络可用状态改变时触发，参数的 IsAvailable 为新的状态
        /// </summary>
        public static event NetworkAvailabilityChangedEventHandler AvailabilityChanged
        {
            // Handlers attach straight to NetworkChange, so they may run on a thread other than
            // the subscriber's, and removing one needs the same delegate instance.
            add { NetworkChange.NetworkAvailabilityChanged += value; }
            remove { NetworkChange.NetworkAvailabilityChanged -= value; }
        }
    }
}
