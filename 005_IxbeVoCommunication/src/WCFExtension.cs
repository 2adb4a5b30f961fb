using System;
using System.ServiceModel;

namespace IxbeVo.Communication
{
	/// <summary>
	/// WCF通讯扩展库类
	/// </summary>
	public static class WCFExtension
	{
		/// <summary>
		/// 调用一个WCF的服务代理，不返回任何值
		/// </summary>
		public static void Invoke<TContract>(TContract proxy, Action<TContract> action)
		{
			// Proxies that are not ICommunicationObject get no cleanup on failure.
			ICommunicationObject communication = proxy as ICommunicationObject;
			try
			{
				action(proxy);
			}
			catch (CommunicationException)			 	// 通讯异常
			{
				if (communication != null)
				{
					communication.Abort();
				}
				
			}
			catch (TimeoutException)					// 时间超时异常
			{
				if (communication != null)
				{
					communication.Abort();
				}

			}
			catch (Exception)
			{
				if (communication != null)
				{
					communication.Close();
				}

			}
		}
		/// <summary>
		/// 调用一个WCF的服务代理，返回指定值
		/// </summary>
		public static TReturn Invoke<TContract, TReturn>(TContract proxy, Func<TContract, TReturn> func)
		{
			// Any failure returns default(TReturn), which callers cannot tell apart from a real
			// default result.
			TReturn result = default(TReturn);
			ICommunicationObject communication = proxy as ICommunicationObject;
			try
			{
				result = func(proxy);
			}
			catch (CommunicationException)				// 通讯异常
			{
				if (communication != null)
				{
					communication.Abort();
				}
			}
			catch (TimeoutException)					// 时间超时异常
			{
				if (communication != null)
				{
					communication.Abort();
				}
			}
			catch (Exception)
			{
				// 优雅关闭服务器连接
				if (communication != null)
				{
					communication.Close();
				}				
			}
			return result;
		}

	}
}
