/*
 * Declares the two contracts used over local named pipes. IApplicationChannel is implemented at
 * the application's end: the updater calls it to read the application's paths, process id,
 * versions and site pack hashes, to push update notices and to ask it to show itself.
 * IUpdatorChannel lets the application request an update check.
 */
using System.Collections.Generic;
using System.ServiceModel;


namespace IxbeVo.Api.WCF
{
	/// <summary>
	/// Comic首页接口
	/// </summary>
	[ServiceContract(Namespace = "WelreZa.Channel")]
	public interface IApplicationChannel
	{
        #region GetInfo
        [OperationContract]
		int GetApplicaitonPID();

		[OperationContract]
		string GetApplicationPath();

        [OperationContract]
        string GetApplicationRoot();

		[OperationContract]
		string GetApplicationVersion();

        [OperationContract]
        string GetApplicationTemp();

		[OperationContract]
        string GetDotNetVersion();

        /// <summary>
        /// Keys are site pack names and values are their local hashes, as GetSitePackHashes reads
        /// them.
        /// </summary>
        [OperationContract]
        Dictionary<string, string> GetSitePackInfos();

		#endregion

        #region Notify
        [OperationContract]
		void NotifyNewApplicationVersion(ApplicationUpdateInfo updateInfo);

		[OperationContract]
		void NotifyNewSitePacks(List<SitePackInfo> sitePackInfos);

		[OperationContract]
		void NotifyUpdateSitePacks(List<SitePackInfo> sitePackInfos);
        #endregion

        #region Application Operation
        [OperationContract]
        void Show();
        #endregion
    }


	/// <summary>
	/// Updator 的首页接口
	/// </summary>
	[ServiceContract(Namespace = "WelreZa.Channel")]
	public interface IUpdatorChannel
	{
		[OperationContract]
		ApplicationUpdateInfo CheckAppUpdate();
	}
}
