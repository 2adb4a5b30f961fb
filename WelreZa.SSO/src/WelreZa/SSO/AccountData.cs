/*
 * Holds one account's saved profile plus its in-memory login state, and fetches the account's head
 * image and user-center page URL from the account service. Only members tagged JsonProperty are
 * serialized, so the login flag, auth code and cached URL are never written out. Identifier is
 * rebuilt from UserID and AuthCode on every read, so both should be set before either fetch runs.
 * Both fetch methods check IsLogin first.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using WelreZa.Configuration;
using WelreZa.SSO.Communication.Thrift;
using WelreZa.Utilities;
using WelreZa.Versioning;
using IxbeVo.Api.Thrift.Account;
using Newtonsoft.Json;

namespace WelreZa.SSO
{
    /// <summary>
    /// Opt-in serialization limits saved data to the JsonProperty members; ClassVersion ties the
    /// class to a version string and to AccountDataVersionConvertor.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ClassVersion("2.2.0.0", typeof(AccountDataVersionConvertor))]
    public class AccountData
    {
        private bool isLogin = false;

        private string authCode = string.Empty;
        /// <summary>
        /// Empty means not fetched yet; FetchUserCenterPageUrlAsync fills it from the first reply
        /// and nothing here clears it.
        /// </summary>
        private string userCenterUrl = string.Empty;

        [JsonProperty]
        public int UserID { get; set; }
        [JsonProperty]
        public string NickName { get; set; }
        [JsonProperty]
        public string UserName { get; set; }
        [JsonProperty]
        public bool EnableAutoLogin { get; set; }
        [JsonProperty]
        public bool RememberPassword { get; set; }
        [JsonProperty]
        public string Password { get; set; }

        [JsonProperty]
        public long UpdateTime { get; set; }

        public bool IsLogin
        {
            get { return isLogin; }
            set { isLogin = value; }
        }

        public string AuthCode
        {
            get { return authCode; }
            set { authCode = value; }
        }

        private PersonalMessage PersonalMessage
        {
            get;
            set;
        }

        public Identifier Identifier
        {
            get
            {
                // Each read returns a new object, so changing its fields does not change UserID or
                // AuthCode.
                return new Identifier { ClientType = ClientType.WinPc, UserId = UserID, AuthCode = AuthCode };
            }
        }

        public bool IsActivity
        {
            get;
            // Only code in the same assembly can set this flag.
            internal set;
        }

        public void FetchHeaderImageAsync(Action<string> callback)
        {
            if (!isLogin)
                return;

            // Images are kept per user: UserID 42 gives data\act\42\42.jpg under the app data
            // folder, and the folder is created when it is missing.
            string headPortraitFolder = Path.Combine(Config.AppDataFolder, @"data\act\" + UserID);
            if (!Directory.Exists(headPortraitFolder))
            {
                Directory.CreateDirectory(headPortraitFolder);
            }
            string localPath = Path.Combine(headPortraitFolder , string.Format("{0}.jpg", UserID));

            // The callback gets the local path, and only after the download completes; a reply
            // without an image URL marks the account inactive and gives no callback.
            AccountClient.Instance.FetchHeaderImageAsync(Identifier, localPath, (path) => callback.Invoke(path));
        }

        public void FetchUserCenterPageUrlAsync(Action<string> callback)
        {
            if (!isLogin)
            {
                // A logged-out caller still gets a callback, with an empty string, whereas the
                // head-image fetch just returns.
                callback.Invoke(string.Empty);
                return;
            }

            if (!string.IsNullOrEmpty(userCenterUrl))
            {
                callback.Invoke(userCenterUrl);
                return;
            }

            // A reply with no URL leaves the cache empty, skips the callback and marks the account
            // inactive.
            AccountClient.Instance.FetchUserCenterPageUrl(Identifier, (url) =>
            {
                // Caching lets later calls answer at once without querying the service again.
                userCenterUrl = url;
                callback.Invoke(userCenterUrl);
            });
        }
    }
}
