/*
 * Shared settings: LocalInfo is set by Updator.LoadConfig and read by the wrapper and the process
 * watch loop, and two fixed polling periods are given in milliseconds.
 */
using IxbeVo.Update;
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
	public static class UpdatorConfig
	{
		public static LocalInfo LocalInfo { get; set; }
		
		/// <summary>
		/// 检查服务器更新周期， 单位为ms
		/// </summary>
		public static int CheckC4MServerPeriod
		{
			// 60 × 60 × 1000 = 3,600,000 ms, which is one hour.
			get { return 60 * 60 * 1000; }
		}

		/// <summary>
		/// 检查Comic本身在不在运行， 单位为ms
		/// </summary>
		public static int CheckAppPeriod
		{
            get { return  5000; }
		}
	}
}
