/*
 * Runs a call on a WCF proxy. On a communication or timeout error it aborts the proxy, and on any
 * other error it closes the proxy, then rethrows the exception. On success the proxy is left open.
 * A proxy that is not an ICommunicationObject is neither aborted nor closed.
 */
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
			ICommunicationObject communication = proxy as ICommunicationObject;
			try
			{
				action(proxy);
			}
			catch (CommunicationException)			 	// 通讯异常
			{
				if (communication != null)
				{
					// Abort is used because a faulted channel cannot be closed gracefully.
					communication.Abort();
				}
				throw;
			}
			catch (TimeoutException)					// 时间超时异常
			{
				if (communication != null)
				{
					communication.Abort();
				}
				throw;
			}
			catch (Exception)
			{
				if (communication != null)
				{
					communication.Close();
				}
				throw;
			}
		}
		/// <summary>
		/// 调用一个WCF的服务代理，返回指定值
		/// </summary>
		public static TReturn Invoke<TContract, TReturn>(TContract proxy, Func<TContract, TReturn> func)
		{
			// A failure is thrown on to the caller once the proxy is aborted or closed.
			TReturn result = default(TReturn);
			// Same handling as the void overload, returning the function's result on success.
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
				throw;
			}
			catch (TimeoutException)					// 时间超时异常
			{
				if (communication != null)
				{
					communication.Abort();
				}
				throw;
			}
			catch (Exception)
			{
				// 优雅关闭服务器连接
				if (communication != null)
				{
					communication.Close();
				}				
				throw;
			}
			return result;
		}

	}
}
