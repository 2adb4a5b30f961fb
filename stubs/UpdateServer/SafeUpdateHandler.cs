// Stand-in for the update server's SafeUpdateService (port 9094): answers SafeUpdate.exe's query
// from the release folder (layout at the top of UpdateServer.cs): the files of application/files
// when the caller's version is below application/version.txt, an empty pack when it is current.
using System.Linq;
using IxbeVo.Api.Thrift.SafeUpdate;

namespace UpdateServerStandIn
{
    public sealed class SafeUpdateHandler : SafeUpdateService.Iface
    {
        public const int Port = 9094;

        private readonly UpdateServiceHandler _updateService;

        public SafeUpdateHandler(UpdateServer server)
        {
            _updateService = new UpdateServiceHandler(server);
        }

        public UpdatePack QueryUpdateFiles(string version, string dotNetVersion)
        {
            var result = _updateService.IsMainLatest(version, dotNetVersion);
            return new UpdatePack
            {
                Items = result.Items.Select(item => new UpdatePackItem
                {
                    FileName = item.FileName,
                    SavePath = item.SavePath,
                    Url = item.Url
                }).ToList()
            };
        }
    }
}
