/*
 * Entry point that runs the updater only with exactly one expected argument and only while no
 * other instance holds the global mutex. It then blocks in Updator.Run, and process exit closes
 * the channels.
 */
using System;
using System.Threading;
using IxbeVo.Api.WCF;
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
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				return 0;
			}
			if (args[0] != "privatia.welreza")
			{
				return 0;
			}
			// The Global prefix makes the mutex visible across sessions, so only one updater runs
			// per machine.
			using (var mutex = new Mutex(false, "Global\\107bfcbe-84d3-4c4e-a247-0a2022dc46c3"))
			{
				// With a zero timeout, a second instance returns 0 at once instead of waiting.
				if (!mutex.WaitOne(0, false))
				{
					return 0;
				}
				try
				{
                    AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

					Updator.Instance.Run();
				}
				catch (Exception)
				{
					// Any exception from Run lands here; the process waits for one console read,
					// then returns -1.
					Console.Read();
					return -1;
				}
			}

			return 0;
		}


        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Updator.Instance.Stop(() =>
            {
                // The process is already exiting here: a second Environment.Exit never returns.
            });
        }

	}
}
