/*
 * Runs the update checks for the updater itself, the main application and site packs, using the
 * local facts passed in and one UpdateThriftClient. Each query stores the raw reply. Only when the
 * reply reports something to do does it build the matching update group and expose it through a
 * property, and the caller then works with that group. A remote failure becomes a message passed
 * to the error callback and a false result.
 */
using IxbeVo.Update.Communication.Thrift;
using System;
using System.Collections.Generic;
using IxbeVo.Api.Thrift.Updator;
using IxbeVo.Communication;

namespace IxbeVo.Update
{
    public sealed class UpdateClient
    {

        private readonly LocalInfo _localInfo;
        private readonly UpdateThriftClient _thriftClient;


        private ApplicationUpdateGroup _applicationUpdateGroup;
        private UpdatorUpdateGroup _updatorUpdateGroup;
        private SitePackUpdateGroup _sitePackUpdateGroup;

        private FileUpdateResult _updatorUpdateResult;
        private FileUpdateResult _applicationUpdateResult;
        private List<SitePackInfoResult> _sitePackInfoResult;

        public UpdateClient(LocalInfo localInfo)
        {
            _localInfo = localInfo;
            _thriftClient = new UpdateThriftClient();

            // The Thrift client reads Config.IP and Config.Port when it connects, so these shared
            // values must be set before any query; creating a second UpdateClient overwrites them.
            Config.IP = this.LocalInfo.ServerInfo.IP;
            Config.Port = this.LocalInfo.ServerInfo.Port;
        }

        public LocalInfo LocalInfo
        {
            get { return _localInfo; }
        }

        /// <summary>
        /// Stays null until QueryApplicationUpdate returns true.
        /// </summary>
        public ApplicationUpdateGroup ApplicationUpdateGroup
        {
            get { return _applicationUpdateGroup; }
        }

        public UpdatorUpdateGroup UpdatorUpdateGroup
        {
            get { return _updatorUpdateGroup; }
        }

        public SitePackUpdateGroup SitePackUpdateGroup
        {
            get { return _sitePackUpdateGroup; }
        }

        #region <核心功能>

        /// <summary>
        /// 检查Updator更新
        /// </summary>
        /// <returns>Result.</returns>
        public Boolean QueryUpdatorUpdate(Action<String> error)
        {

            try
            {
                _updatorUpdateResult = _thriftClient.IsUpdatorLatest(_localInfo.UpdatorInfo.Version);

            }
            catch (Exception ex)
            {
                // error is called without a null check, so callers must pass a non-null callback.
                error(ex.Message);
                return false;
            }

            // A missing reply, or one without a new version, returns false and leaves any group
            // built by an earlier call in place.
            if (_updatorUpdateResult == null || !_updatorUpdateResult.HasNewVersion)
            {
                return false;
            }

            // The updater group receives the process IDs of both the updater and the application,
            // plus the application path.
            _updatorUpdateGroup = new UpdatorUpdateGroup(
                 _updatorUpdateResult,
                _localInfo.UpdatorInfo.PID,
                _localInfo.ApplicationInfo.PID,
                _localInfo.ApplicationInfo.Path
                );

            return true;
        }

        /// <summary>
        /// 检查Application更新
        /// </summary>
        /// <param name="error"></param>
        /// <returns>Result.</returns>
        public Boolean QueryApplicationUpdate(Action<String> error)
        {
            try
            {
                _applicationUpdateResult = _thriftClient.IsMainLatest(_localInfo.ApplicationInfo.Version, _localInfo.ApplicationInfo.DOTNETVersion);
            }
            catch (Exception ex)
            {
                error(ex.Message);
                return false;
            }

            if (_applicationUpdateResult == null || !_applicationUpdateResult.HasNewVersion)
            {
                return false;
            }

            _applicationUpdateGroup = new ApplicationUpdateGroup(
                _applicationUpdateResult,
                _localInfo.ApplicationInfo.PID,
                _localInfo.ApplicationInfo.Path
                );

            return true;
        }
        /// <summary>
        /// 获取站点包更新信息
        /// </summary>
        /// <param name="error"></param>
        /// <returns>Result.</returns>
        public Boolean QuerySitePackUpdate(List<SiteHash> sitePackHashes, Action<String> error)
        {
            // Cleared before the query so that a false result leaves no site pack group behind,
            // unlike QueryUpdatorUpdate and QueryApplicationUpdate.
            _sitePackInfoResult = null;
            _sitePackUpdateGroup = null;
            try
            {
                _sitePackInfoResult = _thriftClient.GetSitePackUpdateInfos(sitePackHashes, _localInfo.ApplicationInfo.Version, _localInfo.ApplicationInfo.DOTNETVersion);

            }
            catch (Exception ex)
            {
                error(ex.Message);
                return false;
            }
            // An empty list counts as nothing to update.
            if (_sitePackInfoResult == null || _sitePackInfoResult.Count == 0)
            {
                return false;
            }
            _sitePackUpdateGroup = new SitePackUpdateGroup(_sitePackInfoResult);

            return true;
        }

        /// <summary>
        /// Shares its result and group fields with QuerySitePackUpdate, so whichever of the two ran
        /// last decides SitePackUpdateGroup.
        /// </summary>
        public Boolean QueryNewSitePack(List<SiteHash> sitePackHashes, Action<String> error)
        {
            _sitePackInfoResult = null;
            _sitePackUpdateGroup = null;
            try
            {
                _sitePackInfoResult = _thriftClient.GetNewSitePackInfos(sitePackHashes,
                    _localInfo.ApplicationInfo.Version, _localInfo.ApplicationInfo.DOTNETVersion);

            }
            catch (Exception ex)
            {
                error(ex.Message);
                return false;
            }
            if (_sitePackInfoResult == null || _sitePackInfoResult.Count == 0)
            {
                return false;
            }
            _sitePackUpdateGroup = new SitePackUpdateGroup(_sitePackInfoResult);

            return true;
        }

        #endregion

    }
}
