// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// A small server for the project's stand-in Thrift services: one thread per client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    public abstract class TServer
    {
        protected readonly TProcessor processor;
        protected readonly TServerTransport serverTransport;
        protected readonly TTransportFactory transportFactory;
        protected readonly TProtocolFactory protocolFactory;

        /// <summary>Where unexpected errors go (transport ends are not logged). Defaults to stderr.</summary>
        public Action<string> LogDelegate { get; set; }

        protected TServer(TProcessor processor, TServerTransport serverTransport,
                          TTransportFactory transportFactory, TProtocolFactory protocolFactory)
        {
            this.processor = processor;
            this.serverTransport = serverTransport;
            this.transportFactory = transportFactory ?? new TTransportFactory();
            this.protocolFactory = protocolFactory ?? new TBinaryProtocol.Factory();
            LogDelegate = s => Console.Error.WriteLine(s);
        }

        /// <summary>Listens and serves until Stop is called. Blocks.</summary>
        public abstract void Serve();
        public abstract void Stop();

        protected void Log(string s)
        {
            var log = LogDelegate;
            if (log != null) log(s);
        }
    }

    /// <summary>
    /// Serves each accepted client on its own background thread, calling processor.Process until
    /// it returns false or the client disconnects. Usage (framed + binary, as ThriftClientBase speaks):
    /// <code>
    /// var server = new TThreadedServer(new UpdateService.Processor(handler), new TServerSocket(9093),
    ///                                   new TFramedTransport.Factory(), new TBinaryProtocol.Factory());
    /// server.Start();   // listens now, serves on a background thread; or server.Serve() to block
    /// ...               // server.Stop() closes the listener and all client connections
    /// </code>
    /// </summary>
    public class TThreadedServer : TServer
    {
        private readonly object sync = new object();
        private readonly List<TTransport> clients = new List<TTransport>();
        private volatile bool stop;
        private Thread serveThread;

        public TThreadedServer(TProcessor processor, TServerTransport serverTransport)
            : this(processor, serverTransport, new TFramedTransport.Factory(), new TBinaryProtocol.Factory()) { }

        public TThreadedServer(TProcessor processor, TServerTransport serverTransport,
                               TTransportFactory transportFactory, TProtocolFactory protocolFactory)
            : base(processor, serverTransport, transportFactory, protocolFactory) { }

        /// <summary>Listens at once (so clients can connect as soon as this returns) and serves on a background thread.</summary>
        public void Start()
        {
            stop = false;
            serverTransport.Listen();
            // The thread only accepts: a Stop that comes before it runs is not undone by a second Listen.
            serveThread = new Thread(AcceptClients) { IsBackground = true, Name = "TThreadedServer" };
            serveThread.Start();
        }

        public override void Serve()
        {
            stop = false;
            serverTransport.Listen();
            AcceptClients();
        }

        private void AcceptClients()
        {
            while (!stop)
            {
                TTransport client;
                try
                {
                    client = serverTransport.Accept();
                }
                catch (Exception e)
                {
                    if (stop) break;
                    Log("TThreadedServer: accept failed: " + e.Message);
                    Thread.Sleep(100);
                    continue;
                }
                lock (sync) clients.Add(client);
                var t = new Thread(() => HandleClient(client)) { IsBackground = true, Name = "TThreadedServer client" };
                t.Start();
            }
        }

        private void HandleClient(TTransport client)
        {
            TTransport trans = null;
            try
            {
                trans = transportFactory.GetTransport(client);
                TProtocol iprot = protocolFactory.GetProtocol(trans);
                TProtocol oprot = protocolFactory.GetProtocol(trans);
                while (!stop && processor.Process(iprot, oprot)) { }
            }
            catch (TTransportException) { }   // client went away
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                if (!stop) Log("TThreadedServer: client handler failed: " + e);
            }
            finally
            {
                try { if (trans != null) trans.Close(); else client.Close(); } catch (Exception) { }
                lock (sync) clients.Remove(client);
            }
        }

        public override void Stop()
        {
            stop = true;
            try { serverTransport.Close(); } catch (Exception) { }
            TTransport[] open;
            lock (sync) open = clients.ToArray();
            foreach (var c in open)
            {
                try { c.Close(); } catch (Exception) { }
            }
            var t = serveThread;
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
        }
    }

    /// <summary>Same as TThreadedServer (the upstream name some code uses); threads are not pooled.</summary>
    public class TThreadPoolServer : TThreadedServer
    {
        public TThreadPoolServer(TProcessor processor, TServerTransport serverTransport)
            : base(processor, serverTransport) { }
        public TThreadPoolServer(TProcessor processor, TServerTransport serverTransport,
                                 TTransportFactory transportFactory, TProtocolFactory protocolFactory)
            : base(processor, serverTransport, transportFactory, protocolFactory) { }
    }
}
