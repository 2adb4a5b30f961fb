/*
 * Singleton that drives the updater. Run fetches application info over the pipe into LocalInfo,
 * creates the wrapper and wait handle, opens the updater service, starts two thread-pool loops,
 * then blocks on the wait handle. One loop exits the process once the application's process id can
 * no longer be found; the other checks for application and site pack updates every hour. This
 * order matters, because the service and the loops use what the earlier steps create.
 */
using System;
using System.Diagnostics;
using System.Threading;
using IxbeVo.Update;
using LanlaVel.Communication.WCF;
using LanlaVel.Manager;

using PID = System.Int32;
using PROCESS_NAME = System.String;
using PROCESS_INFO = System.String;
using PROCESS_TITLE = System.String;
using PROCESS_VERSION = System.String;
using PROCESS_WORKING_PATH = System.String;
using SITE_PACK_NAME = System.String;

using BOOL = System.Boolean;

namespace LanlaVel
{
    public sealed class Updator
    {
        #region Field
        /// <summary>
        /// Counts check rounds; only the check loop thread increments it.
        /// </summary>
        private static int _queryCount;
        private readonly object _locker = new object();

        // Updator更新模块
        private UpdateClientWrapper _updateClientWrapper;
        // 如果APP端退出，那么Updator也应该退出
        private AutoResetEvent _waiter;

		// 程序更新检查，是否已经CheckUpdate
		private BOOL _isApplicationCheckStopped;
		public static Updator Instance;
		/// <summary>
		/// Access is locked because the check loop reads this value on a pool thread.
		/// </summary>
		private bool IsApplicationCheckStopped
		{
			get
			{
				lock (_locker)
				{
					return _isApplicationCheckStopped;
				}
			}
			set
			{
				lock (_locker)
				{
					_isApplicationCheckStopped = value;

				}
			}
		}
		public UpdateClientWrapper UpdateClientWrapper
		{
			get
			{
				return _updateClientWrapper;
			}
		}
		#endregion

		#region Construct
		static Updator()
		{
			Instance = new Updator();
		}

		private Updator()
		{
		}

		/// <summary>
		/// 初始化，创建相关服务
		/// </summary>
		private void Init()
		{
			// 启动Updator模块
			_updateClientWrapper = new UpdateClientWrapper();

			_waiter = new AutoResetEvent(false);
		}
		#endregion
		#region Operations

		/// <summary>
		/// 启动Updator
		/// </summary>
		public void Run()
		{
			LoadConfig();

			Init();
			// 启动更新管道
			RunUpdatorChannelServer();

			// 监视应用程序，如果应用程序退出了，那么Updator也退出
			RunAppCheckLoop();

			// 启动检查线程
			RunCheckLoop();

			// 阻塞当前线程
			_waiter.WaitOne();
		}

		public void Stop(Action done)
		{
			// Only closes the channels; it neither signals _waiter nor stops the loops.
			WCFCommunicationManager.Instance.Close(done);
		}

		private void LoadConfig()
		{
			var appInfo = WCFCommunicationManager.ApplicationChannelClient.GetApplicationInfo();
			var serverInfo = new ServerInfo("api.updates.example", 9093);
			var pid = Process.GetCurrentProcess().Id;
			// The updater's own process id and assembly version are stored in LocalInfo next to
			// the application info.
			UpdatorInfo updatorInfo = new UpdatorInfo(pid, typeof(Program).Assembly.GetName().Version.ToString());
			UpdatorConfig.LocalInfo = new LocalInfo(appInfo, updatorInfo, serverInfo);
		}

		private void RunUpdatorChannelServer()
		{
			// 启动通道，IPC通道
			WCFCommunicationManager.Instance.Open();
		}
		/// <summary>
		/// 循环，定时检测更新
		/// </summary>
		private void RunCheckLoop()
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				while (true)
				{
					// Checked once per round, so a stop takes effect only after the current sleep
					// ends.
					if (IsApplicationCheckStopped)
					{
						return;
					}
					CheckUpdate();
					// The first round runs at once, then one round per hour.
					Thread.Sleep(UpdatorConfig.CheckC4MServerPeriod);
				}
			});
		}
		
		private void RunAppCheckLoop()
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				while (true)
				{
					try
					{
						PID pid = UpdatorConfig.LocalInfo.ApplicationInfo.PID;
						try
						{
							// Disposed at once: under Mono a Process left open keeps its handle, and
							// GetProcessById then finds the id even after that process has exited.
							Process.GetProcessById(pid).Dispose();
						}
						catch
						{
							// GetProcessById throws when no process has that id, meaning the
							// application is gone, so the updater exits with code 0.
							Environment.Exit(0);
						}
						Thread.Sleep(UpdatorConfig.CheckAppPeriod);
					}
					catch (Exception)
					{
					}
				}
			});
		}

		#endregion

		/// <summary>
		/// 检查各种更新（应用程序本身的、软件包的）
		/// </summary>
		private void CheckUpdate()
		{
            _queryCount++;
            _updateClientWrapper.CheckApplication();
            _updateClientWrapper.CheckLocalSitePacks();
            _updateClientWrapper.CheckNewSitePacks();
		}
    }
}
