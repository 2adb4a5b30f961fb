/*
 * Holds the delegate that UpdatorChannel invokes for each CheckAppUpdate request, so the service
 * class needs no direct link to the update code.
 */
using System;

using PID = System.Int32;
using PROCESS_NAME = System.String;
using PROCESS_INFO = System.String;
using PROCESS_TITLE = System.String;
using PROCESS_VERSION = System.String;
using PROCESS_WORKING_PATH = System.String;
using SITE_PACK_NAME = System.String;

using BOOL = System.Boolean;

namespace IxbeVo.Api.WCF
{
	public class UpdatorChannelProvider
	{
		public Func<ApplicationUpdateInfo> CheckAppUpdate;
	}
}
