/*
 * Declares the query interface that this WCF client shares with the Thrift client. The WCF base
 * builds a new named-pipe channel factory for Url on each call, hands the channel to the query and
 * then disposes the factory. Any exception goes to error instead of the caller. The Async variants
 * run this on the thread pool and count their work in ThreadCount.
 */
using System;
using System.ServiceModel;
using System.Threading;

	namespace IxbeVo.Communication
{
	/// <summary>
	/// WCF Client management object.
	/// </summary>
	public interface IClientQueryable<T>
	{
		void QueryAsync(Action<T> query, Action<Exception> error);
		void QueryAsync(Action<T> query, Action @finally, Action<Exception> error);
		void Query(Action<T> query, Action<Exception> error);
		void Query(Action<T> query, Action @finally, Action<Exception> error);
	}
	/// <summary>
	/// WCF连接客户端基类
	/// </summary>
	public abstract class WCFClientBase<IChannel> : IClientQueryable<IChannel>
	{
		private object locker = new object();
		/// <summary>
		/// Counts QueryAsync calls that are queued or running; the synchronous Query leaves it
		/// alone.
		/// </summary>
		private int threadCount;

		/// <summary>
		/// Must be a net.pipe address to suit NetNamedPipeBinding; a bad address surfaces through
		/// error.
		/// </summary>
		protected abstract string Url { get; }

		public int ThreadCount
		{
			get
			{
				lock (this.locker) { return this.threadCount; }
			}
			set
			{
				lock (this.locker) { this.threadCount = value; }
			}
		}

		public void QueryAsync(Action<IChannel> query, Action<Exception> error = null)
		{
			if (query == null) { return; }
			// Incremented before queueing, so work items that are still waiting for a thread are
			// counted too.
			lock (this.locker) { this.threadCount++; }
			ThreadPool.QueueUserWorkItem(o =>
			    {
				try
				{
					NetNamedPipeBinding binding = new NetNamedPipeBinding();
					EndpointAddress address = new EndpointAddress(this.Url);
					// Disposing the factory closes the channel it created, so the channel must not
					// be kept after the query returns.
					using (var factory = new ChannelFactory<IChannel>(binding, address))
					{
						var ch = factory.CreateChannel();
						query(ch);
					}
				}
				catch (Exception e)
				{
					if (error != null)
					{
						error(e);
					}
				}
				// Runs after the error callback, so a failed query is still uncounted.
				lock (this.locker) { this.threadCount--; }
			});
		}
		public void QueryAsync(Action<IChannel> query, Action @finally, Action<Exception> error = null)
		{
			if (query == null) { return; }
			lock (this.locker) { this.threadCount++; }
			ThreadPool.QueueUserWorkItem(o =>
			    {
				try
				{
					NetNamedPipeBinding binding = new NetNamedPipeBinding();
					EndpointAddress address = new EndpointAddress(this.Url);
					using (var factory = new ChannelFactory<IChannel>(binding, address))
					{
						var ch = factory.CreateChannel();
						query(ch);
					}
				}
				catch (Exception e)
				{
					if (error != null)
					{
						error(e);
					}
				}
				finally
				{
					// @finally runs after either success or error and before the count is lowered.
					if (@finally != null)
					{
						@finally();
					}
				}
				lock (this.locker) { this.threadCount--; }
			});
		}
		/// <summary>
		/// Runs on the caller's thread and returns only after the factory has been disposed.
		/// </summary>
		public void Query(Action<IChannel> query, Action<Exception> error = null)
		{
			if (query == null) { return; }
			try
			{
				NetNamedPipeBinding binding = new NetNamedPipeBinding();
				EndpointAddress address = new EndpointAddress(this.Url);
				using (var factory = new ChannelFactory<IChannel>(binding, address))
				{
					var ch = factory.CreateChannel();
					query(ch);
				}
			}
			catch (Exception e)
			{
				if (error != null)
				{
					error(e);
				}
			}
		}
		public void Query(Action<IChannel> query, Action @finally, Action<Exception> error = null)
		{
			if (query == null) { return; }
			try
			{
				NetNamedPipeBinding binding = new NetNamedPipeBinding();
				EndpointAddress address = new EndpointAddress(this.Url);
				using (var factory = new ChannelFactory<IChannel>(binding, address))
				{
					var ch = factory.CreateChannel();
					query(ch);
				}
			}
			catch (Exception e)
			{
				if (error != null)
				{
					error(e);
				}
			}
			finally
			{
				if (@finally != null)
				{
					@finally();
				}
			}
		}
	}
}
