// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// TCP client transport, and the listening socket servers accept from.
using System;
using System.Net;
using System.Net.Sockets;

namespace Thrift.Transport
{
    /// <summary>
    /// A TCP connection. new TSocket(host, port) does not connect; Open does, and a refused or
    /// unresolvable connect surfaces as the System.Net.Sockets.SocketException itself. Close drops
    /// the connection, and a later Open makes a new one. A read after the peer closed throws
    /// TTransportException(EndOfFile) (from ReadAll); a reset connection throws IOException.
    /// </summary>
    public class TSocket : TStreamTransport
    {
        private TcpClient client;
        private readonly string host;
        private readonly int port;
        private int timeout;

        /// <summary>Wraps a connection a server accepted.</summary>
        public TSocket(TcpClient client)
        {
            this.client = client;
            if (IsOpen)
            {
                inputStream = client.GetStream();
                outputStream = client.GetStream();
            }
        }

        public TSocket(string host, int port) : this(host, port, 0) { }

        /// <param name="timeout">send/receive timeout in milliseconds; 0 waits forever.</param>
        public TSocket(string host, int port, int timeout)
        {
            this.host = host;
            this.port = port;
            this.timeout = timeout;
        }

        public TcpClient TcpClient { get { return client; } }
        public string Host { get { return host; } }
        public int Port { get { return port; } }

        public int Timeout
        {
            set
            {
                timeout = value;
                if (client != null)
                {
                    client.ReceiveTimeout = value;
                    client.SendTimeout = value;
                }
            }
        }

        public override bool IsOpen
        {
            get { return client != null && client.Client != null && client.Connected; }
        }

        public override void Open()
        {
            if (IsOpen)
                throw new TTransportException(TTransportException.ExceptionType.AlreadyOpen, "Socket already connected");
            if (string.IsNullOrEmpty(host))
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot open null host");
            if (port <= 0)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot open without port");

            if (client != null) client.Close();
            client = new TcpClient();
            client.NoDelay = true;
            client.ReceiveTimeout = timeout;
            client.SendTimeout = timeout;
            try
            {
                client.Connect(host, port); // SocketException propagates unchanged
            }
            catch
            {
                client.Close();
                client = null;
                throw;
            }
            inputStream = client.GetStream();
            outputStream = inputStream;
        }

        public override void Close()
        {
            base.Close();
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }
    }

    public abstract class TServerTransport
    {
        public abstract void Listen();
        public abstract void Close();
        protected abstract TTransport AcceptImpl();

        public TTransport Accept()
        {
            TTransport t = AcceptImpl();
            if (t == null)
                throw new TTransportException("Accept() may not return null");
            return t;
        }
    }

    /// <summary>
    /// Listens on a TCP port (all addresses, or the one given). Port 0 picks a free port; read it
    /// from Port after Listen. SO_REUSEADDR is set so a restarted stand-in can bind the same port.
    /// </summary>
    public class TServerSocket : TServerTransport
    {
        private readonly TcpListener server;
        private readonly int clientTimeout;
        private bool listening;

        public TServerSocket(int port) : this(port, 0) { }
        public TServerSocket(int port, int clientTimeout) : this(IPAddress.Any, port, clientTimeout) { }
        public TServerSocket(IPAddress address, int port, int clientTimeout)
        {
            this.clientTimeout = clientTimeout;
            server = new TcpListener(address, port);
            server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        /// <summary>The port actually listened on (meaningful after Listen).</summary>
        public int Port { get { return ((IPEndPoint)server.LocalEndpoint).Port; } }

        public override void Listen()
        {
            lock (server)
            {
                if (listening) return;
                server.Start();
                listening = true;
            }
        }

        protected override TTransport AcceptImpl()
        {
            if (!listening)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "No underlying server socket.");
            TcpClient client = server.AcceptTcpClient();
            client.NoDelay = true;
            client.ReceiveTimeout = clientTimeout;
            client.SendTimeout = clientTimeout;
            return new TSocket(client);
        }

        public override void Close()
        {
            lock (server)
            {
                if (!listening) return;
                listening = false;
                server.Stop();
            }
        }
    }
}
