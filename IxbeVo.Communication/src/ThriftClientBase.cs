/*
 * Runs calls through Thrift clients that use framed binary transport to the host at Ip and Port.
 * Query shares one transport and client under _locker, and Open and Close count callers so that
 * only the last caller closes the connection. An IOException or SocketException rebuilds the
 * transport through InitClient and retries up to RetryTimes times before reporting "Retry Out".
 * QueryImmediately instead opens a private transport for each call and does not retry. Failures go
 * to the error callback rather than to the caller, and the Async variants run the same work on the
 * thread pool.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;

using Thrift.Transport;
using Thrift.Protocol;

namespace IxbeVo.Communication
{
	/// <summary>
	/// Thrift多线程网络库的客户端基类
	/// </summary>
	public abstract class ThriftClientBase<T> : IClientQueryable<T>, IDisposable
	{
		/// <summary>
		/// Guards _client, _transport and _openCallerCount; Query and RetryThreadSafeProcess hold
		/// it through Monitor while the action runs, and Open and Close re-enter it.
		/// </summary>
		private readonly object _locker = new object();
		private T _client;
		private Thrift.Transport.TTransport _transport;
		/// <summary>
		/// 最大异常重试次数
		/// </summary>
		private const int RetryTimes = 3;

		/// <summary>
		/// Incremented by Open and decremented by Close, so while calls overlap the transport stays
		/// open until the last of them closes.
		/// </summary>
		private long _openCallerCount;
		/// <summary>
		/// 当前线程尝试获取线程锁的等待时间
		/// </summary>
		private const int Timeout = 100000;

		/// <summary>
		/// Together with Port, read by InitClient and QueryImmediately each time a socket is built.
		/// </summary>
		protected abstract string Ip { get; }
		protected abstract int Port { get; }
		protected abstract T NewClient(TProtocol p);

		/// <summary>
		/// InitClient calls the abstract Ip, Port and NewClient before the derived constructor body
		/// has run, so overrides can rely only on field initializers.
		/// </summary>
		public ThriftClientBase()
		{
			this.InitClient();
		}

		/// <summary>
		/// The action gets the shared client, opened if needed; waiting for the lock is measured in
		/// milliseconds, so Timeout allows 100 seconds.
		/// </summary>
		public void Query(Action<T> action, Action<Exception> error = null)
		{
			if (action == null) { return; }

			if (Monitor.TryEnter(this._locker, Timeout))
			{
				try
				{
					this.Open();
					action.Invoke(this._client);
					// The lock is released on every path before retrying, so each Monitor entry is
					// matched by exactly one Exit and the retry takes the lock afresh.
					Monitor.Exit(this._locker);
				}
				catch (IOException)
				{
					Monitor.Exit(this._locker);
					// I/O and socket errors are treated as a lost connection and retried with a
					// rebuilt client; other exceptions go to error once, without a retry.
					RetryThreadSafeProcess(action, error, RetryTimes);
				}
				catch (SocketException)
				{
					Monitor.Exit(this._locker);
					RetryThreadSafeProcess(action, error, RetryTimes);
				}
				catch (Exception e)
				{
					Monitor.Exit(this._locker);
					if (error != null)
					{
						error.Invoke(e);
					}
				}
				finally
				{
					// Close runs after any retry has finished and drops this call's count; the
					// transport is closed only if no other caller still counts.
					this.Close();
				}
			}
			else
			{
				// Failing to get the lock within 100 seconds counts as a failed attempt, and the
				// retry also rebuilds the client.
				RetryThreadSafeProcess(action, error, RetryTimes);
			}
		}
        public void Query(Action<T> action, Action @finally, Action<Exception> error = null)
        {
            if (action == null) { return; }

            if (Monitor.TryEnter(this._locker, Timeout))
            {
                try
                {
                    this.Open();
                    action.Invoke(this._client);
                    Monitor.Exit(this._locker);
                }
                catch (IOException)
                {
                    Monitor.Exit(this._locker);
                    RetryThreadSafeProcess(action, error, RetryTimes);
                }
                catch (SocketException)
                {
                    Monitor.Exit(this._locker);
                    RetryThreadSafeProcess(action, error, RetryTimes);
                }
                catch (Exception e)
                {
                    Monitor.Exit(this._locker);
                    if (error != null)
                    {
                        error.Invoke(e);
                    }
                }
                finally
                {
                    // @finally runs after the action, retry or error, but before the shared
                    // transport is closed.
                    if (@finally != null)
                    {
                        @finally.Invoke();
                    }
                    this.Close();
                }
            }
            else
            {
                RetryThreadSafeProcess(action, error, RetryTimes);
            }
        }
		public void QueryAsync(Action<T> action, Action<Exception> error = null)
		{
			if (action == null) { return; }
			// The caller returns at once; results and failures come back only through the action
			// and error callbacks on a pool thread.
			ThreadPool.QueueUserWorkItem(o =>
			{
				this.Query(action, error);
			});
		}
        public void QueryAsync(Action<T> action, Action @finally, Action<Exception> error = null)
        {
            if (action == null) { return; }
            ThreadPool.QueueUserWorkItem(o =>
            {
                this.Query(action, @finally, error);
            });
        }
		/// <summary>
		/// A new socket and client are made for this call alone, so it never waits on _locker and
		/// can run beside Query; every exception goes to error once.
		/// </summary>
		public void QueryImmediately(Action<T> action, Action<Exception> error = null)
		{
			if (action == null) { return; }
			TTransport transport = null;
			try
			{
				TFramedTransport.Factory f = new TFramedTransport.Factory();
				transport = f.GetTransport(new TSocket(this.Ip, this.Port));
				transport.Open();
				// If Open returns without the transport being open, the action is skipped and
				// error is not called.
				if (transport.IsOpen)
				{
					TBinaryProtocol protocol = new TBinaryProtocol(transport);
					var client = this.NewClient(protocol);
					action.Invoke(client);
				}
			}
			catch (Exception e)
			{
				if (error != null)
				{
					error.Invoke(e);
				}
			}
			finally
			{
				// Flush failures are swallowed, as in Close, so the transport is always closed and
				// nothing escapes to the caller's thread.
				if (transport != null && transport.IsOpen)
				{
					try
					{
						transport.Flush();
					}
					catch (Exception)
					{ }
					finally
					{
						transport.Close();
					}
				}
			}
		}
        public void QueryImmediately(Action<T> action, Action @finally, Action<Exception> error = null)
        {
            if (action == null) { return; }
            TTransport transport = null;
            try
            {
                TFramedTransport.Factory f = new TFramedTransport.Factory();
                transport = f.GetTransport(new TSocket(this.Ip, this.Port));
                transport.Open();
                if (transport.IsOpen)
                {
                    TBinaryProtocol protocol = new TBinaryProtocol(transport);
                    var client = this.NewClient(protocol);
                    action.Invoke(client);
                }
            }
            catch (Exception e)
            {
                if (error != null)
                {
                    error.Invoke(e);
                }
            }
            finally
            {
                if (transport != null && transport.IsOpen)
                {
                    try
                    {
                        transport.Flush();
                    }
                    catch (Exception)
                    { }
                    finally
                    {
                        transport.Close();
                    }
                }
                // Unlike Query, @finally runs after the transport is closed.
                if (@finally != null)
                {
                    @finally.Invoke();
                }
            }
        }
		public void QueryImmediatelyAsync(Action<T> action, Action<Exception> error = null)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				this.QueryImmediately(action, error);
			});
		}
        public void QueryImmediatelyAsync(Action<T> action, Action @finally, Action<Exception> error = null)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                this.QueryImmediately(action, @finally, error);
            });
        }
		/// <summary>
		/// Builds the framed socket transport and the binary-protocol client; the connection itself
		/// is opened later by Open.
		/// </summary>
		private void InitClient()
		{
			// A retry replaces the shared transport, so the one it had is closed first.
			if (this._transport != null)
			{
				this._transport.Close();
			}
			TFramedTransport.Factory f = new TFramedTransport.Factory();
			this._transport = f.GetTransport(new TSocket(this.Ip, this.Port));
			TBinaryProtocol protocol = new TBinaryProtocol(this._transport);
			this._client = this.NewClient(protocol);
		}
		private void Open()
		{
			lock (this._locker)
			{
				Interlocked.Increment(ref this._openCallerCount);
				// Nested or repeated calls reuse a connection that is already open instead of
				// reopening it.
				if (!this._transport.IsOpen)
				{
					this._transport.Open();
				}
			}
		}
		private void Close()
		{
			lock (this._locker)
			{
				// For example, with two callers counted the transport stays open and the count
				// drops to 1; with one it is flushed and closed.
				if (this._transport.IsOpen && Interlocked.Read(ref this._openCallerCount) <= 1)
				{
					try
					{
						try
						{
							this._transport.Flush();
						}
						catch (Exception)
						{ }
					}
					finally
					{
						this._transport.Close();
					}
				}
				Interlocked.Decrement(ref this._openCallerCount);
			}
		}
		/// <summary>
		/// Each failed attempt recurses with one less retry, so from 3 the attempts run with 3, 2
		/// and 1, and the call with 0 reports "Retry Out".
		/// </summary>
		private void RetryThreadSafeProcess(Action<T> action, Action<Exception> error, int retryTimes)
		{
			if (action == null) { return; }
			if (retryTimes <= 0)
			{
				if (error != null)
				{
					error.Invoke(new Exception("Retry Out"));
				}
				return;
			}

			if (Monitor.TryEnter(this._locker, Timeout))
			{
				try
				{
					// 重新进行连接
					this.InitClient();
					this.Open();
					action.Invoke(this._client);
					Monitor.Exit(this._locker);
				}
				catch (IOException)
				{
					Monitor.Exit(this._locker);
					RetryThreadSafeProcess(action, error, --retryTimes);
				}
				catch (SocketException)
				{
					Monitor.Exit(this._locker);
					RetryThreadSafeProcess(action, error, --retryTimes);
				}
				catch (Exception e)
				{
					Monitor.Exit(this._locker);
					if (error != null)
					{
						error.Invoke(e);
					}
				}
				finally
				{
					this.Close();
				}
			}
			else
			{
				RetryThreadSafeProcess(action, error, --retryTimes);
			}
		}
		/// <summary>
		/// Closes the shared transport if it is open, without touching _openCallerCount; a Flush
		/// exception here is not caught.
		/// </summary>
		public void Dispose()
		{
			if (!this._transport.IsOpen) { return; }
			this._transport.Flush();
			this._transport.Close();
		}
	}
}
