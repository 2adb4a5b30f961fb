/*
 * Hosts the reader channel as a WCF service, giving WCFServiceBase a local named-pipe address and
 * one ReaderChannelProvider instance as its dependency.
 */
using System.ServiceModel;
using IxbeVo.Api.WCF;
using IxbeVo.Communication;

namespace ComicReader.Core.Communication.WCF
{
    public class ComicReaderChannelService : WCFServiceBase<IReaderChannel,ReaderChannel, ReaderChannelProvider>
    {
        private readonly ReaderChannelProvider _readChannelProvider = new ReaderChannelProvider();

        protected override string Url
        {
            // The net.pipe scheme makes this endpoint reachable only from processes on the same
            // machine.
            get { return "net.pipe://localhost/ixbevo.channel.reader"; }
        }

        protected override ReaderChannelProvider Dependency
        {
            get { return _readChannelProvider; }
        }
    }
}
