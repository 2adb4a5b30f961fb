/*
 * Thrift client singleton for the account service, covering sign-in, head images and page URLs.
 * Each public method passes a lambda to one of the base-class helpers QueryImmediatelyAsync,
 * QueryAsync or Query, which supplies the generated Account.Client. Replies keyed by int carry the
 * result under key 1; when it is missing, sign-in passes null to the callback, while the
 * identity-based calls mark the account inactive through AccountManager and skip the callback.
 * Head images are saved to disk with WebClient, and their callback runs only after an error-free,
 * uncancelled download.
 */
using System;
using System.Collections.Generic;
using System.Net;

using WelreZa.Configuration;
using WelreZa.SSO;
using WelreZa.Utilities;
using IxbeVo.Api.Thrift.Account;
using IxbeVo.Communication;

namespace WelreZa.SSO.Communication.Thrift
{
    public sealed class AccountClient : ThriftClientBase<Account.Client>
    {
        /// <summary>
        /// 服务器地址
        /// </summary>
        protected override string Ip
        {
            get { return "api.account-server.example"; }
        }

        /// <summary>
        /// 服务器端口
        /// </summary>
        protected override int Port
        {
            get { return 9544; }
        }

        /// <summary>
        /// Supplies the generated Account.Client for a given protocol to the base class.
        /// </summary>
        protected override Account.Client NewClient(global::Thrift.Protocol.TProtocol p)
        {
            return new Account.Client(p);
        }


        /// <summary>
        /// 提交登录
        /// </summary>
        public void SubmitSigninAsync(string userName, string password, Action<SigninResult> callback)
        {
            QueryImmediatelyAsync(client =>
                {
                    // Key 1 holds the sign-in result; a reply without it goes to the callback as
                    // null, so the caller hears back either way.
                    Dictionary<int, SigninResult> reply = client.SubmitSignin(ClientType.WinPc, userName, password);
                    if (reply.ContainsKey(1))
                    {
                        callback.Call(reply[1]);
                        return;
                    }

                    callback.Call(null);
                }, null);
        }

        /// <summary>
        /// 获取用户头像的网络地址
        /// </summary>
        public void FetchHeaderImageUrlAsync(Identifier id, Action<string> callback)
        {
            QueryAsync(client =>
                {
                    Dictionary<int, string> reply = client.GetUserHeadImageUrl(id);
                    if (reply.ContainsKey(1))
                    {
                        string url= reply[1];
                        callback.Call(url);
                        return;
                    }

                    // A reply without key 1 marks this identity as no longer active, and the
                    // callback is never invoked.
                    AccountManager.Instance.SetAccountActivityChange(id, false);
                }, null);
        }

        /// <summary>
        /// 获取用户头像
        /// </summary>
        public void FetchHeaderImageAsync(Identifier id,string localPath, Action<string> callback)
        {
            QueryAsync(client =>
                {
                    Dictionary<int, string> reply = client.GetUserHeadImageUrl(id);
                    if (reply.ContainsKey(1))
                    {
                        string url = reply[1];
                        Uri uri = new Uri(url);

                        // Progress reports are ignored, and the callback receives the local file
                        // path rather than the remote URL.
                        DownloadAsync(uri, localPath, p => { }, () => callback.Call(localPath));
                        return;
                    }

                    AccountManager.Instance.SetAccountActivityChange(id, false);
                }, null);
        }

        /// <summary>
        /// 获取忘记密码页面的地址
        /// </summary>
        public void FetchForgotPageUrlAsync(Action<string> callback)
        {
            // With no callback there is nothing to deliver the URL to, so no query is sent.
            if (callback == null)
                return;

            Query(client =>
                {
                    string url = client.GetForgotPageUrl(ClientType.WinPc);
                    callback(url);
                }, null);
        }

        /// <summary>
        /// 获取用户中心
        /// </summary>
        public void FetchUserCenterPageUrl(Identifier id, Action<string> callback)
        {
            // Same early exit as the other page-URL methods; the account's active flag is cleared
            // only when a query runs.
            if (callback == null)
                return;

            Query(client =>
            {
                Dictionary<int, string> reply = client.GetUserCenterPageUrl(id);
                if (reply.ContainsKey(1))
                {
                    string url = reply[1];
                    callback(url);
                    return;
                }

                // Same handling as a missing head-image URL: the callback is skipped and the
                // account is marked inactive.
                AccountManager.Instance.SetAccountActivityChange(id, false);
            }, null);
        }

        /// <summary>
        /// 获取注册页面的地址
        /// </summary>
        public void FetchSignupPageUrlAsync(Action<string> callback)
        {
            if (callback == null)
                return;

            Query(client =>
                {
                    string url = client.GetSignupPageUrl(ClientType.WinPc);
                    callback(url);
                }, null);
        }

        private static void DownloadAsync(Uri url, string savePath, Action<int> progress, Action done)
        {
            try
            {
                WebClient webClient = GetWebClient(url, null);
                webClient.DownloadProgressChanged += (o, e) => progress(e.ProgressPercentage);
                webClient.DownloadFileCompleted += (o, e) =>
                {
                    // The client is disposed here rather than in a using block, because the method
                    // returns before the download finishes.
                    webClient.Dispose();
                    // Only a finished download leaves an image at the path.
                    if (e.Error == null && !e.Cancelled)
                        done();
                };

                // Starts the download and returns at once; an exception while starting is
                // swallowed, so done never runs.
                webClient.DownloadFileAsync(url, savePath);
            }
            catch (Exception)
            {
            }
        }

        private static WebClient GetWebClient(Uri targetUrl, Uri referUrl)
        {
            WebClient client = new WebClient();
            // A fixed browser-style User-Agent is sent, and Referer is added only when referUrl is
            // given, which DownloadAsync never does.
            client.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
            if (referUrl != null)
                client.Headers["Referer"] = referUrl.ToString();

            return client;
        }

        #region Singleton implementation

        /// <summary>
        /// A private constructor keeps Instance as the only AccountClient.
        /// </summary>
        private AccountClient()

        {
        }

        /// <summary>
        /// Created once, when the type is initialized.
        /// </summary>
        public static readonly AccountClient Instance = new AccountClient();

        #endregion
    }
}
