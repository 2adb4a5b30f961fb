/*
 * Queries the update server on a thread-pool thread: each call opens a framed binary Thrift
 * connection, makes one QueryUpdateFiles request, closes the connection and then reports through a
 * callback.
 */
using System;
using System.Threading;
using IxbeVo.Api.Thrift.SafeUpdate;
using Thrift.Protocol;
using Thrift.Transport;

namespace SafeUpdate.Communication.Thrift
{
    /// <summary>
    /// 更新服务器的Thrift客户端。SafeUpdate.exe只加载Thrift，所以不用IxbeVo.Communication的ThriftClientBase。
    /// </summary>
    public class SafeUpdateThriftClient
    {
        private const string Host = "api.updates.example";
        private const int Port = 9094;

        /// <summary>
        /// 在工作线程上查询更新包，结果交给onPack，失败交给onError
        /// </summary>
        public void QueryUpdateFilesAsync(string version, string dotNetVersion, Action<UpdatePack> onPack, Action<Exception> onError)
        {
            // Both callbacks run on the pool thread, not the caller's, so a UI caller has to
            // marshal back itself.
            ThreadPool.QueueUserWorkItem(o =>
            {
                UpdatePack updatePack;
                // The framed transport must match the server's framing, or the call fails.
                TTransport transport = new TFramedTransport(new TSocket(Host, Port));
                try
                {
                    transport.Open();
                    var client = new SafeUpdateService.Client(new TBinaryProtocol(transport));
                    updatePack = client.QueryUpdateFiles(version, dotNetVersion);
                }
                catch (Exception e)
                {
                    // onError runs before finally closes the transport, and the return skips
                    // onPack, so onPack runs only after a successful query.
                    onError(e);
                    return;
                }
                finally
                {
                    transport.Close();
                }
                // Runs after the connection has been closed, so slow work here holds no socket.
                onPack(updatePack);
            });
        }
    }
}
