/*
 * Creates a WebClient for downloads that sends a fixed browser-style User-Agent.
 */
using System.Net;

namespace IxbeVo.Update
{
    /// <summary>
    /// 下载扩展
    /// </summary>
    public static class DownloadExtension
    {
        /// <summary>
        /// 获取下载用的WebClient
        /// </summary>
        public static WebClient GetWebClient()
        {
            // A null proxy sends requests directly, bypassing any system proxy setting.
            var client = new WebClient { Proxy = null };
            client.Headers["User-Agent"] =
                "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

            return client;
        }
    }
}
