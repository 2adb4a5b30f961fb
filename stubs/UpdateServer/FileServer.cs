// Stand-in for the update server's download host: serves the files of the release folder over
// HTTP (GET only) on 127.0.0.1, one connection per request.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServerStandIn
{
    public sealed class FileServer
    {
        private readonly string _root;
        private readonly TcpListener _listener;
        private volatile bool _stopped;

        public FileServer(string root, int port)
        {
            _root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public void Start()
        {
            _stopped = false;
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "FileServer" }.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    continue;
                }
                ThreadPool.QueueUserWorkItem(o => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // Request line "GET /path HTTP/1.1", then headers up to the empty line.
                    var requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    var parts = requestLine.Split(' ');
                    var path = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].TrimStart('/').Split('?')[0]) : "";
                    var file = Path.GetFullPath(Path.Combine(_root, path.Replace('/', Path.DirectorySeparatorChar)));
                    if (parts[0] != "GET" || !file.StartsWith(_root, StringComparison.Ordinal) || !File.Exists(file))
                    {
                        Write(stream, "404 Not Found", new byte[0]);
                        return;
                    }
                    Write(stream, "200 OK", File.ReadAllBytes(file));
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Write(Stream stream, string status, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0}\r\nContent-Type: application/octet-stream\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                status, body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }
    }
}
