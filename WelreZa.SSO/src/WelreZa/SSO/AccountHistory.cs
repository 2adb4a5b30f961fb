using System.Collections.Generic;

using WelreZa.Versioning;
using Newtonsoft.Json;

namespace WelreZa.SSO
{
    /// <summary>
    /// 本地账号历史，以用户名为键
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ClassVersion("2.2.0.0", typeof(AccountHistoryVersionConvertor))]
    public sealed class AccountHistory
    {
        public AccountHistory()
        {
            Users = new Dictionary<string, AccountData>();
        }

        [JsonProperty]
        public Dictionary<string, AccountData> Users { get; private set; }

        public IEnumerable<AccountData> Accounts
        {
            get { return Users.Values; }
        }

        /// <summary>
        /// 保存的文件路径
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 添加账号，同名账号被替换
        /// </summary>
        public void AddAccount(AccountData account)
        {
            Users[account.UserName] = account;
        }
    }
}
