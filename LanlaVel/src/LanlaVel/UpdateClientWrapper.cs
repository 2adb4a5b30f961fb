/*
 * Runs update work through one UpdateClient built from UpdatorConfig.LocalInfo. Each check queries
 * the server first; application and updater updates are then downloaded and installed in order,
 * and a step is skipped once an earlier one fails. Site pack checks send the application's local
 * hashes to the server and forward the returned items to the application as SitePackInfo notices.
 * New application versions are reported through NotifyNewApplicationVersionAsync.
 */
using System;
using System.Linq;
using IxbeVo.Api.WCF;
using IxbeVo.Update;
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
    public class UpdateClientWrapper
    {
        private readonly UpdateClient _updateClient;

        public UpdateClientWrapper()
        {
            // LocalInfo must already hold the application, updater and server info, which is why
            // Updator.Init runs after LoadConfig.
            _updateClient = new UpdateClient(UpdatorConfig.LocalInfo);
        }

        public void UpdateUpdator()
        {
            // 1, 查询服务器
            bool success = _updateClient.QueryUpdatorUpdate(error =>
            {
            });
            // Query errors go to an empty callback, so a failed query shows only in this flag.
            if (success == false)
            {
                return;
            }

            // 下载
            _updateClient.UpdatorUpdateGroup.DownloadItems((item, index, Count) =>
            {

            }, error =>
            {
                // Clearing the flag keeps installation from running.
                success = false;
            });

            // 安装
            if (success)
            {
                _updateClient.UpdatorUpdateGroup.InstallItems((item, index, Count) =>
                {
                }, error =>
                {
                    // A failed install only clears the local flag; nothing is returned or
                    // reported.
                    success = false;
                });

            }
        }


        /// <summary>
        /// 查询Comics软件更新
        /// </summary>
        public void CheckApplication()
        {
            // This runs the full query, download and install; if any step fails, nothing is sent
            // to the application.
            var hasNewVersion = IsApplicationHasNewVersion().HasNewVersion;
            if (hasNewVersion == false)
            {
                return;
            }

            // Read from the update group again rather than from the returned info, which holds the
            // same values.
            var version = _updateClient.ApplicationUpdateGroup.NewVersion;
            var description = _updateClient.ApplicationUpdateGroup.Description;

            ApplicationUpdateInfo updateInfo = new ApplicationUpdateInfo(true, version, description);
            // 通知Comics.exe客户端
            WCFCommunicationManager.ApplicationChannelClient.NotifyNewApplicationVersionAsync(updateInfo);
        }

        /// <summary>
        /// Also called over the pipe through CheckAppUpdate. Returns true only when the server
        /// offers a new version and its download and install succeeded.
        /// </summary>
        public ApplicationUpdateInfo IsApplicationHasNewVersion()
        {
            // 1, 查询服务器
            bool success = _updateClient.QueryApplicationUpdate(error =>
            {
            });
            if (success)
            {
                // 下载
                _updateClient.ApplicationUpdateGroup.DownloadItems((item, progress, totalCount) =>
                {

                }, e =>
                {
                    // Clearing the flag skips the install below and makes HasNewVersion false.
                    success = false;
                });

                // 安装
                if (success)
                {
                    _updateClient.ApplicationUpdateGroup.InstallItems((item, progress, totalCount) =>
                     {

                     }, e =>
                     {
                         success = false;
                     });
                }

                // Version and description are read even when the download or install failed, so
                // they come back alongside HasNewVersion false.
                var version = _updateClient.ApplicationUpdateGroup.NewVersion;
                var description = _updateClient.ApplicationUpdateGroup.Description;

                return new ApplicationUpdateInfo(success, version, description);
            }
            else
            {
                // A failed query yields empty strings, not null.
                return new ApplicationUpdateInfo(false, "", "");
            }

        }


        public void CheckLocalSitePacks()
        {
            // The hash list is fetched over the pipe first; it is empty if the application gave no
            // answer.
            var success = _updateClient.QuerySitePackUpdate(WCFCommunicationManager.ApplicationChannelClient.GetSitePackHashes(), error =>
            {
            });
            if (success == false)
            {
                return;
            }

            // Each server item maps field for field, with ComicCount becoming Count; the
            // projection runs when ToList is called below.
            var sitePackInfos = _updateClient
                                .SitePackUpdateGroup.Items
                                .Select(item =>
                                        new SitePackInfo
                                        {
                                            Name = item.Name,
                                            UpdateTime = item.UpdateTime,
                                            Count = item.ComicCount,
                                            URL = item.Url
                                        });

            // Sent whenever the query succeeded, even if the list is empty.
            WCFCommunicationManager.ApplicationChannelClient.NotifyUpdateSitePacksAsync(sitePackInfos.ToList());
        }

        public void CheckNewSitePacks()
        {
            // Same flow as CheckLocalSitePacks, with a different server query, but the results are
            // still read from SitePackUpdateGroup.
            var success = _updateClient.QueryNewSitePack(WCFCommunicationManager.ApplicationChannelClient.GetSitePackHashes(), error =>
            {
            });
            if (success == false)
            {
                return;
            }

            var sitePackInfos = _updateClient
                                .SitePackUpdateGroup.Items
                                .Select(item =>
                                        new SitePackInfo
                                        {
                                            Name = item.Name,
                                            UpdateTime = item.UpdateTime,
                                            Count = item.ComicCount,
                                            URL = item.Url
                                        });

            WCFCommunicationManager.ApplicationChannelClient.NotifyNewSitePacksAsync(sitePackInfos.ToList());

        }
    }
}
