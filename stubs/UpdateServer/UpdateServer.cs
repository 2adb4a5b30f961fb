// Stand-in for the update server (api.updates.example): the Thrift services (framed transport,
// binary protocol) and an HTTP file server on 127.0.0.1 for the URLs their answers carry.
// Started as `mono UpdateServer.exe <release folder>`. Everything is answered from the folder:
//
//   <release folder>/
//     application/version.txt        the application's latest version, e.g. 1.1.0.0
//     application/description.txt    its description (optional)
//     application/files/<save path>/<file>
//                                    the application's files; SavePath is the folder below files/
//                                    with a trailing '\' ("" for files/ itself), FileName the name
//     updator/version.txt, updator/description.txt, updator/files/...
//                                    the same for the updater (LanlaVel)
//     sitepacks/<name>.pack          one site pack each; Name = <name>, hash = MD5 of the file
//                                    (lowercase hex); sitepacks/<name>.count may hold its comic count
//
// Every file under the folder is served at http://api.updates.example:9095/<relative path>.
// Another service is added as a file of its own with its handler, plus one AddService line in the
// constructor below (each service on its own port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxbeVo.Api.Thrift.Updator;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;

namespace UpdateServerStandIn
{
    /// <summary>
    /// The update server, usable in-process: Start listens, Stop (or Dispose) closes everything.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string HostName = "api.updates.example";
        public const int ThriftPort = 9093;
        public const int HttpPort = 9095;

        private readonly List<TThreadedServer> _services = new List<TThreadedServer>();
        private readonly List<int> _ports = new List<int> { HttpPort };
        private readonly FileServer _fileServer;

        public UpdateServer(string releaseFolder)
        {
            ReleaseFolder = Path.GetFullPath(releaseFolder);
            _fileServer = new FileServer(ReleaseFolder, HttpPort);
            AddService(new UpdateService.Processor(new UpdateServiceHandler(this)), ThriftPort);
            AddService(new IxbeVo.Api.Thrift.SafeUpdate.SafeUpdateService.Processor(new SafeUpdateHandler(this)), SafeUpdateHandler.Port);
        }

        public string ReleaseFolder { get; private set; }

        private void AddService(TProcessor processor, int port)
        {
            _ports.Add(port);
            _services.Add(new TThreadedServer(processor, new TServerSocket(IPAddress.Loopback, port, 0),
                new TFramedTransport.Factory(), new TBinaryProtocol.Factory()));
        }

        public void Start()
        {
            // Mono's ReuseAddress lets a second listener share a port, so a server already running
            // would silently answer some of the calls: refuse to start beside it.
            foreach (var port in _ports)
            {
                EnsurePortFree(port);
            }
            _fileServer.Start();
            foreach (var service in _services)
            {
                service.Start();
            }
        }

        public void Stop()
        {
            foreach (var service in _services)
            {
                service.Stop();
            }
            _fileServer.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        private static void EnsurePortFree(int port)
        {
            using (var probe = new TcpClient())
            {
                try
                {
                    probe.Connect(IPAddress.Loopback, port);
                }
                catch (SocketException)
                {
                    return;
                }
            }
            throw new InvalidOperationException(string.Format("port {0} is in use by another server", port));
        }

        /// <summary>The full path of a file or folder given relative to the release folder ('/' separated).</summary>
        public string PathOf(string relativePath)
        {
            return Path.Combine(ReleaseFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The URL the file server serves a file of the release folder at.</summary>
        public string UrlOf(string fullPath)
        {
            var relative = fullPath.Substring(ReleaseFolder.Length).TrimStart(Path.DirectorySeparatorChar);
            var segments = relative.Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString);
            return string.Format("http://{0}:{1}/{2}", HostName, HttpPort, string.Join("/", segments));
        }

        /// <summary>The text of a file of the release folder, trimmed; null when it is missing.</summary>
        public string ReadText(string relativePath)
        {
            var path = PathOf(relativePath);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: mono UpdateServer.exe <release folder>");
                Environment.Exit(2);
            }
            var server = new UpdateServer(args[0]);
            server.Start();
            Console.WriteLine("UpdateServer: {0}, Thrift on port {1}, files at http://{2}:{3}/",
                server.ReleaseFolder, ThriftPort, HostName, HttpPort);
            new System.Threading.ManualResetEvent(false).WaitOne();
        }
    }
}
