/*
 * A single process-wide instance owns one downloader client and one reader channel service.
 * WithReaderChannel lets the caller fill in the service's ReaderChannelProvider. Open starts the
 * service, and Close stops it and then runs the caller's callback. Open and Close do not touch the
 * downloader client.
 */
using IxbeVo.Api.WCF;
using IxbeVo.Communication;
using ComicReader.Core.Communication.WCF;

namespace ComicReader.Core.Manager
{
    public sealed class WCFCommunicationManager : ICommunicationManager
    {
        private WCFCommunicationManager()
        {
            _downloadClient = new WelreZaChannelClient();
            _readerService = new ComicReaderChannelService();
        }

        /// <summary>
        /// Created once when the type is first used, and shared by all callers.
        /// </summary>
        private static readonly WCFCommunicationManager _instance = new WCFCommunicationManager();

        public static WCFCommunicationManager Instance
        {
            get { return _instance; }
        }

        private readonly ComicReaderChannelService _readerService;
        public ComicReaderChannelService ReaderService
        {
            get { return _readerService; }
        }

        private readonly WelreZaChannelClient _downloadClient;

        public WelreZaChannelClient DownloadClient
        {
            get { return _downloadClient; }
        }

        public WCFCommunicationManager WithReaderChannel(System.Action<ReaderChannelProvider> with)
        {
            _readerService.WithDependency(with);
            // Returns this so configuration can chain straight into Open.
            return this;
        }

        public void Open()
        {
            ReaderService.Open();
        }

        public void Close(System.Action done)
        {
            ReaderService.Close();
            // done runs synchronously after the service has closed.
            done();
        }
    }
}
