/*
 * Client for the application's named-pipe endpoint. Application info and site pack hashes are read
 * synchronously through Query, with results captured by the callbacks. Update notices are sent
 * through QueryAsync.
 */
using IxbeVo.Communication;
using IxbeVo.Update;
using IxbeVo.Api.WCF;

using PID = System.Int32;
using PROCESS_NAME = System.String;
using PROCESS_INFO = System.String;
using PROCESS_TITLE = System.String;
using PROCESS_VERSION = System.String;
using PROCESS_WORKING_PATH = System.String;
using SITE_PACK_NAME = System.String;

using BOOL = System.Boolean;
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeVo.Api.Thrift.Updator;

namespace LanlaVel.Communication.WCF
{
	/// <summary>
	/// Application 客户端
	/// </summary>
	public sealed class ApplicationChannelClient : WCFClientBase<IApplicationChannel>
	{
		#region Properties
		protected sealed override string Url
		{
			get
			{
                // Must match the address the application listens on, or no call reaches it.
                return "net.pipe://localhost/ixbevo.channel.application";
			}
		}
		#endregion
		#region Operations
		public ApplicationInfo GetApplicationInfo()
		{
			// If Query does not run the callback, null is returned.
			ApplicationInfo appInfo = null;
			Query(app =>
				  {
					  // Six separate pipe calls gather the fields, and their order must match the
					  // ApplicationInfo constructor.
					  appInfo = new ApplicationInfo(app.GetApplicationPath(),
						  app.GetApplicationTemp(),
						  app.GetApplicationRoot(),
						  app.GetApplicaitonPID(),
						  app.GetApplicationVersion(),
						  app.GetDotNetVersion());
				  });
			return appInfo;
		}

        public List<SiteHash> GetSitePackHashes()
        {
            // Starts as an empty list, so callers get an empty list rather than null if the
            // callback never runs.
            List<SiteHash> sitePackHashes = new List<SiteHash>();
            Query(app =>
                  {
                      // Each dictionary entry becomes one SiteHash: an entry with key "a" and
                      // value "h1" gives Name a and LocalHash h1.
                      sitePackHashes = app.GetSitePackInfos().Select(pair => new SiteHash
                      {
                          Name = pair.Key,
                          LocalHash = pair.Value
                      }).ToList();
                  });

	        return sitePackHashes;
        }

	   #region Notify
	   public void NotifyUpdateSitePacksAsync(List<SitePackInfo> sitePackInfos)
	   {
		   QueryAsync(app => app.NotifyUpdateSitePacks(sitePackInfos));
	   }

	   public void NotifyNewSitePacksAsync(List<SitePackInfo> sitePackInfos)
	   {
		   QueryAsync(app => app.NotifyNewSitePacks(sitePackInfos));
	   }

	   public void NotifyNewApplicationVersionAsync(ApplicationUpdateInfo updateInfo)
	   {
		   QueryAsync(app => app.NotifyNewApplicationVersion(updateInfo));
	   }
	   #endregion
	   #endregion
    }
}
