// Stand-in for the application (the reader) side of the application channel that LanlaVel.exe
// talks to: the IApplicationChannel service at net.pipe://localhost/ixbevo.channel.application.
// It answers from its own process and its root folder, and prints each notification it receives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using IxbeVo.Api.WCF;
using IxbeVo.Communication;

namespace ApplicationStandIn
{
	/// <summary>
	/// One instance per call, made by WCFInstanceProvider with the StandInApplication as Dependency.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class ApplicationChannel : IApplicationChannel, IWCFService<StandInApplication>
	{
		public StandInApplication Dependency { get; set; }

		public int GetApplicaitonPID()
		{
			return Process.GetCurrentProcess().Id;
		}

		public string GetApplicationPath()
		{
			return typeof(ApplicationChannel).Assembly.Location;
		}

		public string GetApplicationRoot()
		{
			return Dependency.Root;
		}

		public string GetApplicationVersion()
		{
			return Dependency.Version;
		}

		public string GetApplicationTemp()
		{
			return Dependency.TempDirectory;
		}

		public string GetDotNetVersion()
		{
			return Environment.Version.ToString();
		}

		/// <summary>
		/// Each file in root\data\site, by pack name (the file name without its extension), with the
		/// MD5 of its content in lower-case hex.
		/// </summary>
		public Dictionary<string, string> GetSitePackInfos()
		{
			var sitePackInfos = new Dictionary<string, string>();
			if (!Directory.Exists(Dependency.SiteDirectory))
			{
				return sitePackInfos;
			}
			foreach (var file in Directory.GetFiles(Dependency.SiteDirectory))
			{
				using (var md5 = MD5.Create())
				using (var stream = File.OpenRead(file))
				{
					sitePackInfos[Path.GetFileNameWithoutExtension(file)] = string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
				}
			}
			return sitePackInfos;
		}

		public void NotifyNewApplicationVersion(ApplicationUpdateInfo updateInfo)
		{
			Dependency.Print(string.Format("NotifyNewApplicationVersion: {0} {1} {2}", updateInfo.HasNewVersion, updateInfo.Version, updateInfo.Description));
		}

		public void NotifyNewSitePacks(List<SitePackInfo> sitePackInfos)
		{
			PrintSitePacks("NotifyNewSitePacks", sitePackInfos);
		}

		public void NotifyUpdateSitePacks(List<SitePackInfo> sitePackInfos)
		{
			PrintSitePacks("NotifyUpdateSitePacks", sitePackInfos);
		}

		public void Show()
		{
			Dependency.Print("Show");
		}

		/// <summary>
		/// One line per pack: name, update time, comic count, URL.
		/// </summary>
		private void PrintSitePacks(string notification, List<SitePackInfo> sitePackInfos)
		{
			foreach (var info in sitePackInfos)
			{
				Dependency.Print(string.Format("{0}: {1} {2} {3} {4}", notification, info.Name, info.UpdateTime, info.Count, info.URL));
			}
		}
	}

	/// <summary>
	/// Hosts ApplicationChannel at the address ApplicationChannelClient calls.
	/// </summary>
	public sealed class ApplicationChannelService : WCFServiceBase<IApplicationChannel, ApplicationChannel, StandInApplication>
	{
		private readonly StandInApplication _application;

		public ApplicationChannelService(StandInApplication application)
		{
			_application = application;
		}

		protected override string Url
		{
			get { return "net.pipe://localhost/ixbevo.channel.application"; }
		}

		protected override StandInApplication Dependency
		{
			get { return _application; }
		}
	}

	/// <summary>
	/// Client of the updater's channel, hosted by LanlaVel's UpdatorChannelService.
	/// </summary>
	public sealed class UpdatorChannelClient : WCFClientBase<IUpdatorChannel>
	{
		protected override string Url
		{
			get { return "net.pipe://localhost/ixbevo.channel.updator"; }
		}
	}
}
