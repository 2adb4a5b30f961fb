/*
 * Sends the four update queries to the update service through the base class's Query helper, which
 * passes the service's Thrift client to a callback. Host and port come from the shared Config
 * values each time they are read, so those values must be set before a query runs. Each public
 * method clears its result field, makes the remote call inside the callback and returns whatever
 * the callback stored.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using IxbeVo.Communication;
using Thrift.Transport;
using Thrift.Protocol;
using IxbeVo.Api.Thrift.Updator;

namespace IxbeVo.Update.Communication.Thrift
{
    public class UpdateThriftClient : ThriftClientBase<UpdateService.Client>
    {
        private FileUpdateResult updatorUpdateResult;
        private FileUpdateResult mainUpdateResult;
        private List<SitePackInfoResult> sitePackUpdateInfos;
        private List<SitePackInfoResult> newSitePackUpdateInfos;

        protected override string Ip
        {
            get
            {
                return Config.IP;
            }
        }

        protected override int Port
        {
            get
            {
                return Config.Port;
            }
        }

        /// <summary>
        /// Builds the generated service client on the protocol supplied by the base class.
        /// </summary>
        protected override UpdateService.Client NewClient(TProtocol p)
        {
            return new UpdateService.Client(p);
        }

        public FileUpdateResult IsUpdatorLatest(string localVersion)
        {
            // Reset first so that, if the callback does not run, the method returns null rather
            // than an earlier reply; the other three queries follow the same pattern.
            updatorUpdateResult = null;
            base.Query((client) =>
            {
                updatorUpdateResult = client.IsUpdatorLatest(localVersion);
            }, null);
            return updatorUpdateResult;
        }

        public FileUpdateResult IsMainLatest(string localVersion, string dotnetVersion)
        {
            mainUpdateResult = null;
            base.Query((client) =>
            {
                mainUpdateResult = client.IsMainLatest(localVersion, dotnetVersion);
            }, null);
            return mainUpdateResult;
        }

        public List<SitePackInfoResult> GetSitePackUpdateInfos(List<SiteHash> sitePackHashes, string localVersion, string dotnetVersion)
        {
            sitePackUpdateInfos = null;
            base.Query((client) =>
            {
                sitePackUpdateInfos = client.GetSitePackUpdateInfos(sitePackHashes, localVersion, dotnetVersion);
            }, null);
            return sitePackUpdateInfos;
        }

        public List<SitePackInfoResult> GetNewSitePackInfos(List<SiteHash> sitePackHashes, string localVersion, string dotnetVersion)
        {
            newSitePackUpdateInfos = null;
            base.Query((client) =>
            {
                newSitePackUpdateInfos = client.GetNewSitePackInfos(sitePackHashes, localVersion, dotnetVersion);
            }, null);
            return newSitePackUpdateInfos;
        }
    }
}
