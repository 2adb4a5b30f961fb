using System;
using System.Diagnostics;
using System.Threading;

namespace IxbeVo.Communication
{
	/// <summary>
	/// Types of process.
	/// </summary>
	public abstract class SubProcessBase
	{
		#region Abstract
		/// <summary>
		/// Some unique string identification.
		/// </summary>
		/// <value>The GUID.</value>
		protected abstract string GUID { get; }
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		protected abstract string Name { get; }
		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		protected abstract string FileName { get; }
		/// <summary>
		/// Whether this process is always launched.
		/// </summary>
		/// <value><c>true</c> if this instance is background service; otherwise, <c>false</c>.</value>
		protected abstract bool IsBackgroundService { get; }
		#endregion

		#region Fields
		/// The process.
		protected Process _process;
		/// <summary>
		/// Define if need to restart the background service.
		/// </summary>
		protected bool _isForceKill;
		/// <summary>
		/// The is started.
		/// </summary>
		protected bool _isStarted;
		private readonly object _locker = new object();
		#endregion

		#region Accessor
		/// <summary>
		/// Whether or not this instance is started.
		/// </summary>
		/// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
		public bool IsStarted
		{
			get
			{
				lock (this._locker) { return this._isStarted; }
			}
			protected set
			{
				lock (this._locker) { this._isStarted = value; }
			}
		}
		/// <summary>
		/// Define if need to restart the background service.
		/// </summary>
		/// <value><c>true</c> if this instance is force kill; otherwise, <c>false</c>.</value>
		protected bool IsForceKill
		{
			get
			{
				lock (this._locker) { return this._isForceKill; }
			}
			set
			{
				lock (this._locker) { this._isForceKill = value; }
			}
		}
		#endregion

		#region Life Cycle
		/// <summary>
		/// Start the specified process.
		/// </summary>
		/// <param name="arguments">Arguments.</param>
		/// <param name="onHasStarted">The on has started.</param>
		/// <param name="onExited">On exited.</param>
		public void Start(string arguments, Action onHasStarted = null, Action onExited = null)
		{
			// This synchronization object will let this process only startup once on the local system:
			// its name exists from here until the process has exited.
			bool createdNew;
			var singleLock = new Mutex(false, this.GUID, out createdNew);
			// If the mutex named GUID already exists, the process is treated as already started
			// and only onHasStarted is called.
			if (!createdNew)
			{
				singleLock.Close();
				if (onHasStarted != null) { onHasStarted.Invoke(); }
				return;
			}

			Process process = new Process
			{
				EnableRaisingEvents = true,
				StartInfo =
				{
					FileName = FileName,
					Arguments = arguments,
				},
			};
			// Exited fires because EnableRaisingEvents is true, and it runs on a different
			// thread from Start.
			process.Exited += (s, e) =>
			    {
				// The name is freed once the process has exited, so Start can run it again.
				singleLock.Close();
				// A background service restarts itself with the same arguments and callbacks
				// unless Kill set IsForceKill. In that case IsStarted stays set and onExited
				// is not called, and the flag is cleared, so a service started again revives
				// itself again.
				if (IsBackgroundService)
				{
					// if not force kill the background service, reboot it by self.
					if(!IsForceKill)
					{
						this.Start(arguments, onHasStarted, onExited);
					}
					else
					{
						IsForceKill = false;
					}
					return ;
				}
				IsStarted = false;
				this._process = null;
				if (onExited != null) { onExited.Invoke(); }
			    };
			// Exited and Kill take the same lock, so an Exited that comes at once waits for these
			// fields to be set instead of being overwritten by them.
			lock (this._locker)
			{
				try
				{
					process.Start();
				}
				catch
				{
					singleLock.Close();
					throw;
				}
				this._process = process;
				IsStarted = true;
			}
		}
		/// <summary>
		/// Kill this instance.
		/// </summary>
		/// <param name="onKill">On kill.</param>
		public void Kill(Action onKill = null)
		{
			Process[] processes;
			lock (this._locker)
			{
				if (this._process != null)
				{
					try
					{
						// Set before Kill so the Exited handler does not restart the process.
						IsForceKill = true;
						this._process.Kill();
					}
					catch
					{
						// If killing the held process throws, every process named Name is killed
						// instead, waiting for each one to exit.
						processes = Process.GetProcessesByName(Name);
						if (processes.Length > 0)
						{
							foreach (var process in processes)
							{
								process.Kill();
								process.WaitForExit();
							}
						}
					}
					finally
					{
						// onKill runs whether the direct kill or the fallback was used. Kill does
						// nothing when no process is held.
						if (onKill != null) { onKill.Invoke(); }
						this._process = null;
					}
				}
			}
		}
		#endregion
	}
}
