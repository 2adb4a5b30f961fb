/*
 * Keeps one shared instance that tracks the signed-in account and a history of known accounts
 * saved under the app data folder. Load has to run before the other members, because they read
 * AccountHistory and Save writes to the file name that Load sets. Sign-in calls go to
 * AccountClient asynchronously and race a one-shot 30-second timer. A lock and two flags, created
 * fresh for each call, let only one of the reply handler and the timer report a result, unless the
 * attempt was cancelled. Results reach the caller's callback and, when fireEvent is set, OnPreSign
 * and then OnSignin.
 */
using System;
using System.Linq;
using System.Text;
using IxbeVo.Api.Thrift.Account;
using WelreZa.SSO.Communication.Thrift;
using WelreZa.Utilities;
using IxbeVo.IO;
using System.IO;
using WelreZa.Configuration;
using System.Threading;

namespace WelreZa.SSO
{
    /// <summary>
    /// Account Manager
    /// </summary>
    public sealed class AccountManager
    {
        /// <summary>
        /// The constructor is private, so every caller shares this instance's CurrentAccount and
        /// AccountHistory.
        /// </summary>
        public static readonly AccountManager Instance = new AccountManager();

        /// <summary>
        /// Submit Login event
        /// </summary>
        public event Action<bool, string, Action> OnSignin;

        /// <summary>
        /// Submit Logout event
        /// </summary>
        public event Action<bool, string> OnSignout;

        /// <summary>
        /// Pre Login Event
        /// bool: Signin succeeded or not.
        /// string: User name.
        /// </summary>
        public event Action<bool, string> OnPreSign;

        // Pre sign out
        public event Action<bool, string> OnPreSinout;

        // 账号的存在状态发生变化
        public event Action<bool, string> OnAccountActivityChange;

        /// <summary>
        /// Gets current logged in account.
        /// </summary>
        public AccountData CurrentAccount { get; private set; }

        /// <summary>
        /// map of local account histories.
        /// </summary>
        public AccountHistory AccountHistory { get; private set; }
        
        /// <summary>
        /// Account manager implement.
        /// </summary>
        private AccountManager()
        {
        }

        #region Public methods

        /// <summary>
        /// Loads data from file and fill in account histories
        /// </summary>
        public void Load()
        {
            var filePath = Path.Combine(Config.AppDataFolder, "data\\act");
            var authFilePath = Path.Combine(Config.AppDataFolder, "data\\act\\tnuocca");

            // Creates the directory before loading, so a later Save to authFilePath has a folder
            // to write into.
            DirectoryEx.GetOrCreate(filePath);
            AccountHistoryLoader loader = new AccountHistoryLoader();
            // When the loader returns null, an empty history is used, so later reads of
            // AccountHistory.Users do not hit a null reference.
            AccountHistory = loader.Load(authFilePath) ?? new AccountHistory();
            // Save writes to this FileName, which is why Load must come first.
            AccountHistory.FileName = authFilePath;
        }

        /// <summary>
        /// Save data into file.
        /// </summary>
        public void Save()
        {
            AccountHistoryLoader loader = new AccountHistoryLoader();
            loader.Save(AccountHistory, AccountHistory.FileName);
        }

        /// <summary>
        /// Check whether the recently login account is auto signin.
        /// </summary>
        public void CheckShouldAutoLoginAsync(Action<bool, string> callback)
        {
            // With an empty history this reports false and an empty name instead of letting First
            // throw.
            if (!AccountHistory.Users.Any())
            {
                callback(false, string.Empty);

                return;
            }
            // Picks the most recently updated entry: with UpdateTime ticks of 100 and 250, the 250
            // entry wins.
            var users = AccountHistory.Users.OrderByDescending(pair => pair.Value.UpdateTime);
            var user = users.ToList().First();
            var account = user.Value;

            // Only the newest entry's flag decides the result; older entries with auto login
            // enabled are never considered.
            if (account.EnableAutoLogin)
            {
                callback(true, account.UserName);
            }
            else
            {
                callback(false, string.Empty);
            }
        }

        /// <summary>
        /// 检查账号是否需要自动登陆
        /// 或需要登陆时，在本方法内调用登录
        /// </summary>
        public void AutoLoginAsync(Action<string> callback)
        {
            // With an empty history the callback is never invoked.
            if (!AccountHistory.Users.Any())
            {
                return;
            }
            var users = AccountHistory.Users.OrderByDescending(pair => pair.Value.UpdateTime);
            var user = users.ToList().First();
            var account = user.Value;
            
            // Signs in again using the stored password and always fires the sign-in events.
            SubmitSigninAsync(account.UserName, account.RememberPassword, account.EnableAutoLogin, true, (timeout, availableAccount) =>
            {
                callback.Call(availableAccount.NickName);
            });
        }

        /// <summary>
        /// Submit signin request with exist user in history.
        /// </summary>
        public void SubmitSigninAsync(string userName, bool rememberPassword, bool enableAutoLogin, bool fireEvent, Action<bool, AccountData> callback)
        {
            // Clears the static cancel flag, so a cancel made before this call does not suppress
            // this attempt.
            _isCancelLogin = false;

            // Try to check exist login
            AccountData account = null;
            // The history is keyed by user name; a missing key leaves account null.
            AccountHistory.Users.TryGetValue(userName, out account);

            // Account not found
            if (account == null)
            {
                callback.Call(false, null);

                if (fireEvent)
                {
                    FireSignin(false, string.Empty);
                }

                return;
            }

            // These flags are written to the history entry before the attempt, so they are kept
            // whatever the outcome is.
            account.IsLogin      = false;
            account.EnableAutoLogin = enableAutoLogin;
            account.RememberPassword = rememberPassword;

            // The password is captured before it is blanked, so this attempt still sends it even
            // when remember is off; only the history entry loses it.
            var password = account.Password;

            if (!account.RememberPassword)
            {
                account.Password = "";
            }

            // No stored password.
            if (password.IsNullOrEmpty())
            {
                callback.Call(false, account);

                if(fireEvent)
                {
                    FireSignin(false, string.Empty);
                }

                return;
            }

            // These flags and the lock are local to this call and captured by both the reply
            // handler and the timer.
            bool timeout    = false;
            bool success    = false;
            var locker      = new object();

            AccountClient.Instance.SubmitSigninAsync(userName, password, (r) =>
            {
                // A cancelled attempt drops the reply without invoking the callback or raising
                // events.
                if (_isCancelLogin)
                {
                    return;
                }

                // Answered: unless the timer has reported a timeout, it must not report one as
                // well. Both are decided under the timer's lock.
                lock (locker)
                {
                    if(timeout)
                    {
                        return;
                    }
                    success = true;
                }

                // A null reply counts as a rejected sign-in.
                if (r == null)
                {
                    callback.Call(false, account);

                    if (fireEvent)
                    {
                        FireSignin(false, userName);
                    }

                    return;
                }

                // Successful signin.
                // Update signin status.
                account.IsLogin = true;
                account.IsActivity = true;
                account.AuthCode = r.AuthCode;
                // Fresh ticks make this the newest entry, so auto login picks it next time.
                account.UpdateTime = DateTime.Now.Ticks;

                CurrentAccount = account;

                if (fireEvent)
                {
                    FireSignin(true, userName);
                }

                // The first argument is the timeout flag, so false here means the reply arrived in
                // time.
                callback.Call(false, account);
            });

            // Held in a field: an unreferenced timer can be collected before it fires.
            _signinTimer = new Timer((o) =>
            {
                // Runs once on a pool thread after 30000 ms; a period of -1 disables repeating.
                lock (locker)
                {
                    if (_isCancelLogin)
                    {
                        return;
                    }

                    if (success)
                    {
                        return;
                    }
                    // Reports a timeout with the account entry. The flag is set inside the lock,
                    // so a reply handler waiting on that lock then sees it and returns.
                    callback.Call(true, account);

                    if (fireEvent)
                    {
                        FireSignin(false, userName);
                    }

                    // Timeout
                    timeout = true;
                }
            },
            null /* State */,
            30 * 1000 /* Timeout */,
            -1 /* Cancel after timeout */);
        }

        /// <summary>
        /// Signs in with a typed password and, on success, builds a new history entry instead of
        /// reusing an existing one.
        /// </summary>
        public void SubmitSigninAsync(string userName, string password, bool rememberPassword, bool enableAutoLogin, bool fireEvent, Action<bool, AccountData> callback)
        {
            // The server receives the lowercase hex MD5 of the password. When the password is
            // remembered, this same hash is stored, so the other overload can send the stored
            // value unchanged.
            password = md5(password).ToLower();

            _isCancelLogin = false;

            bool timeout = false;
            bool success = false;

            var locker = new object();

            AccountClient.Instance.SubmitSigninAsync(userName, password, (r) =>
            {
                if (_isCancelLogin)
                {
                    return;
                }

                // Answered: unless the timer has reported a timeout, it must not report one as
                // well. Both are decided under the timer's lock.
                lock (locker)
                {
                    if (timeout)
                    {
                        return;
                    }
                    success = true;
                }

                if (r == null)
                {
                    callback.Call(false, null);

                    if (fireEvent)
                    {
                        FireSignin(false, userName);
                    }

                    return;
                }

                // Successful signin.
                if (string.IsNullOrEmpty(r.AuthCode))
                {
                    // An empty AuthCode is reported as failure without raising OnSignin.
                    callback.Call(false, null);
                    return;
                }

                CurrentAccount = new AccountData
                {
                    UserID              = r.UserId,
                    UserName            = userName,
                    EnableAutoLogin     = enableAutoLogin,
                    NickName            = r.NickName,                    
                    IsLogin             = true,
                    IsActivity          = true,
                    RememberPassword    = rememberPassword,
                    UpdateTime          = DateTime.Now.Ticks,
                    AuthCode            = r.AuthCode,
                    Password            = rememberPassword ? password : "",
                };
                // CurrentAccount and the history refer to the same object, so later flag changes
                // apply to both.
                AccountHistory.AddAccount(CurrentAccount);

                if (fireEvent)
                {
                    FireSignin(true, userName);
                }

                // timeout is false here, because success was set only while timeout was false, and
                // once success is set the timer does nothing.
                callback.Call(timeout, CurrentAccount);
            });

            _signinTimer = new Timer((o) =>
            {
                lock (locker)
                {
                    if (_isCancelLogin)
                    {
                        return;
                    }

                    if (success)
                    {
                        return;
                    }

                    // Timeout
                    timeout = true;

                    // The callback receives true and null, since no account entry exists yet for a
                    // typed-password attempt.
                    callback.Call(true, null);

                    if (fireEvent)
                    {
                        FireSignin(false, userName);
                    }
                }
            }, 
            null /* State */, 
            30 * 1000 /* Timeout */, 
            -1 /* Cancel after timeout */);
        }

        /// <summary>
        /// Submit signout request and mark the account stored in AccountHistory as signed out
        /// </summary>
        public void SubmitSignoutAsync(string userName, Action<bool> callback)
        {
            // Sign-out only changes local state: it clears the entry's flags and clears
            // CurrentAccount only when the names match. An unknown name gives false and raises no
            // event.
            if (!AccountHistory.Users.ContainsKey(userName))
            {
                callback(false);
            }
            else
            {
                AccountHistory.Users[userName].IsLogin = false;
                AccountHistory.Users[userName].IsActivity = false;
                if (CurrentAccount != null && CurrentAccount.UserName == userName)
                    CurrentAccount = null;
                callback.Call(true);
                OnSignout.Call(true, userName);
            }
        }

        public void SubmitCancelSignin()
        {
            // Sets the flag that the reply handler and the timer check, so a pending attempt then
            // reports nothing at all.
            _isCancelLogin = true;
        }

        public void OfflineCurrentAccount(Action<bool> callback)
        {
            // With no current account the callback is not invoked.
            if (CurrentAccount == null)
                return;
            // CurrentAccount stays assigned, so IsCurrentUserLogin turns false while
            // CurrentAccount still returns the account, unlike SubmitSignoutAsync, which clears
            // it.
            CurrentAccount.IsLogin = false;
            CurrentAccount.IsActivity = false;
            callback(true);
            OnSignout.Call(true, CurrentAccount.UserName);
        }

        /// <summary>
        /// Fetches the url of server side Forget page.
        /// </summary>
        public static void FetchForgotPageUrlAsync(Action<string> callback)
        {
            // With a null callback nothing is queued.
            if (callback == null)
                return;

            // The client call runs on a pool thread, not on the caller's thread.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                AccountClient.Instance.FetchForgotPageUrlAsync(callback);
            });
        }

        /// <summary>
        /// Fetch signup page url async.
        /// </summary>
        public static void FetchSignupPageUrl(Action<string> callback)
        {
            if (callback == null)
                return;

            ThreadPool.QueueUserWorkItem((o) =>
            {
                AccountClient.Instance.FetchSignupPageUrlAsync(callback);
            });
        }

        /// <summary>
        /// Determines whether the current user is logined.
        /// </summary>
        public bool IsCurrentUserLogin
        {
            get
            {
                // This needs both a current account and its IsLogin flag; after
                // OfflineCurrentAccount it is false.
                return CurrentAccount != null && CurrentAccount.IsLogin;
            }
        }

        /// <summary>
        /// 设置账号存在状态的变化，当远端推送账号状态时
        /// </summary>
        public void SetAccountActivityChange(Identifier uid, bool activity)
        {
            if (AccountHistory.Accounts.IsNullOrEmpty())
            {
                return;
            }

            // Matches the pushed identifier's UserId against stored UserIDs and takes the first
            // match.
            AccountData account = AccountHistory.Accounts.FirstOrDefault(
                    a => a.UserID == uid.UserId
                );

            if (account == null)
            {
                return;
            }
            account.IsActivity = activity;
            // The matching entry's flag is always updated, but the event fires only when that
            // entry is the current account.
            if (CurrentAccount != null && account.UserID == CurrentAccount.UserID)
            {
                OnAccountActivityChange.Call(activity, account.UserName);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// BitConverter yields dash-separated uppercase pairs such as "AB-CD-…". Removing the
        /// dashes leaves 32 hex characters for the 16-byte hash.
        /// </summary>
        public string md5(string str)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] b = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
            return System.BitConverter.ToString(b).Replace("-", "");
        }

        /// <summary>
        /// Fires the signin.
        /// </summary>        
        private void FireSignin(bool success, string userName, Action callback = null)
        {
            // OnPreSign is always raised before OnSignin. Every call in this class omits the
            // callback, so OnSignin receives null.
            OnPreSign.Call(success, userName);
            OnSignin.Call(success, userName, callback);
        }
        #endregion

        /// <summary>
        /// Static, so one flag is shared by whichever sign-in attempt is in flight.
        /// </summary>
        private static bool _isCancelLogin = false;

        /// <summary>
        /// A field keeps the latest attempt's timer referenced; each new attempt replaces it.
        /// </summary>
        private Timer _signinTimer;
    }
}
