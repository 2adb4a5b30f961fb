using System;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Channels;

namespace IxbeVo.Communication
{
	public abstract class WCFServiceBase<IChannel, Channel, TDependency> : IDisposable
		where Channel : IWCFService<TDependency>, new()
	{
		private readonly AutoResetEvent _waiter = new AutoResetEvent(false);
		private readonly object _locker = new object();

		#region Abstract
		protected abstract string Url { get; }
		protected abstract TDependency Dependency { get; }
		protected virtual void OnOpen() { }
		#endregion

		#region Fields
		private bool _isOpen;
		private ServiceHost _host;
		private bool disposed;
		#endregion

		#region Accessor
		/// <summary>
		/// Whether or not this service has opened.
		/// </summary>
		/// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
		public bool IsOpen
		{
			get
			{
				lock (this._locker) { return this._isOpen; }
			}
			private set
			{
				lock (this._locker) { this._isOpen = value; }
			}
		}
		#endregion

		#region WCF Service Life Cycle
		/// <summary>
		/// Open this WCF service.
		/// </summary>
		public void Open()
		{
			// The host lives on a pool thread that blocks until Dispose signals. Open returns
			// before the host is open, so use IsOpen or OnOpen to know when it is ready.
			ThreadPool.QueueUserWorkItem(o =>
			    {
				try
				{
					Uri uri = new Uri(Url);
					Type t = typeof(Channel);
					using (_host = new WCFServiceHost<Channel, TDependency>(Dependency, t, uri))
					{
						Type type = typeof(IChannel);
						NetNamedPipeBinding binding = new NetNamedPipeBinding();

						// An empty relative address puts the endpoint at Url itself.
						_host.AddServiceEndpoint(type, binding, "");

						_host.Open();
						IsOpen = true;
						// Runs on the pool thread, after the host is open.
						OnOpen();
						_waiter.WaitOne();
						_host.Close();
						IsOpen = false;
					}
				}
				catch (Exception)
				{
					// The host failed to open or to close, for example on an address in use: IsOpen
					// stays false and the process goes on.
					IsOpen = false;
				}
			});
		}
		/// <summary>
		/// Close this WCF service.
		/// </summary>
		public void Close()
		{
			this.Dispose();
		}
		#endregion

		/// <summary>
		/// Get the current dependency injection implementation.
		/// </summary>
		/// <param name="with"></param>
		public void WithDependency(Action<TDependency> with)
		{
			if (with != null) { with(Dependency); }
		}

		#region Dispose Utils
		~WCFServiceBase()
		{
			// The finalizer also signals the host thread to close.
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (disposed) { return; }
			// Wakes the host thread so it closes the host. If this runs before Open, the
			// AutoResetEvent stays signaled and a later Open closes at once.
			this._waiter.Set();
			disposed = true;
		}
		#endregion
	}
}
