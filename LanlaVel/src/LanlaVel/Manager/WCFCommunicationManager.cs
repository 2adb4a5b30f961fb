/*
 * Process-wide singleton, created in the static constructor, that owns the updater service host
 * and the application client. Open starts only the service; Close stops it and then calls done.
 */
using System;
using IxbeVo.Communication;
using LanlaVel.Communication.WCF;

namespace LanlaVel.Manager
{
	public sealed class WCFCommunicationManager : ICommunicationManager
	{
		static WCFCommunicationManager()
		{
			Instance = new WCFCommunicationManager();
		}

		private WCFCommunicationManager()
		{
			_updatorChannelService = new UpdatorChannelService();
			_applicationChannelClient = new ApplicationChannelClient();
		}

		public static WCFCommunicationManager Instance;

		private readonly ApplicationChannelClient _applicationChannelClient;
		private readonly UpdatorChannelService _updatorChannelService;

		// About Application
		public static ApplicationChannelClient ApplicationChannelClient
		{
			get
			{
				// The static accessors go through Instance, which the static constructor sets
				// before first use.
				return Instance._applicationChannelClient;
			}
		}

		// About Updator
		public static UpdatorChannelService UpdatorChannelService
		{
			get
			{
				return Instance._updatorChannelService;
			}
		}

		// Manage
		public void Open()
		{
			_updatorChannelService.Open();
		}
		public void Close(Action done)
		{
			_updatorChannelService.Close();
			// done may be null; it runs only after the service has closed.
			if (done != null)
			{
				done();
			}
		}
	}
}
