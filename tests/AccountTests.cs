using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using IxbeVo.Api.Thrift.Account;
using Thrift.Protocol;
using Thrift.Transport;
using WelreZa.Configuration;
using WelreZa.Versioning;
using Xunit;

namespace WelreZa.SSO.Tests
{
    /// <summary>
    /// The stand-in sign-in service (ports 9544 and 9545) with two users, and Config.AppDataFolder
    /// moved into a temp folder through XDG_CONFIG_HOME.
    /// </summary>
    public sealed class AccountServerFixture : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every fixture gets a folder of its
        /// own.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sso-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the value from before
        /// the fixture changed it, and Dispose puts it back.
        /// </summary>
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly AccountServerStandIn.AccountServer Server;

        public AccountServerFixture()
        {
            Directory.CreateDirectory(Folder);
            var users = Path.Combine(Folder, "users.txt");
            // Each line holds user name, password MD5, user ID and nick name; the tests later
            // expect 1001 and "Alice" for alice.
            File.WriteAllLines(users, new[] { "alice " + Md5("secret") + " 1001 Alice", "bob " + Md5("hunter2") + " 1002 Bob" });
            // Set before the first test constructor reads Config.AppDataFolder, so every path
            // under it lands in Folder/config.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Server = new AccountServerStandIn.AccountServer(users);
            Server.Start();
        }

        /// <summary>
        /// Lowercase hex, two digits per byte, 32 characters in all; SaveThenLoad compares the
        /// stored password with this form.
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Stops the server first, then restores the variable and deletes the whole temp folder
        /// with everything saved in it.
        /// </summary>
        public void Dispose()
        {
            Server.Stop();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Directory.Delete(Folder, true);
        }
    }

    public sealed class AccountTests : IClassFixture<AccountServerFixture>, IDisposable
    {
        /// <summary>
        /// Upper bound for every wait below; a callback that has not come by then fails its assert.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// One instance for the whole process, so CurrentAccount and the history carry over between
        /// tests unless the constructor resets them.
        /// </summary>
        private readonly AccountManager _manager = AccountManager.Instance;
        private readonly List<string> _events = new List<string>();
        private readonly AccountServerFixture _fixture;

        public AccountTests(AccountServerFixture fixture)
        {
            _fixture = fixture;
            // Removes what an earlier test saved, so Load does not read back its accounts.
            if (Directory.Exists(Config.AppDataFolder))
                Directory.Delete(Config.AppDataFolder, true);
            _manager.Load();
            // Handlers are removed in Dispose; otherwise the singleton would keep calling Record
            // on earlier test instances.
            _manager.OnPreSign += OnPreSign;
            _manager.OnSignin += OnSignin;
            _manager.OnSignout += OnSignout;
            _manager.OnAccountActivityChange += OnActivity;
        }

        public void Dispose()
        {
            _manager.OnPreSign -= OnPreSign;
            _manager.OnSignin -= OnSignin;
            _manager.OnSignout -= OnSignout;
            _manager.OnAccountActivityChange -= OnActivity;
        }

        private void OnPreSign(bool success, string userName) { Record("PreSign", success, userName); }
        private void OnSignin(bool success, string userName, Action callback) { Record("Signin", success, userName); }
        private void OnSignout(bool success, string userName) { Record("Signout", success, userName); }
        private void OnActivity(bool activity, string userName) { Record("Activity", activity, userName); }

        private void Record(string name, bool value, string userName)
        {
            // Events can come from the manager's worker threads, so adding and reading both take
            // the lock.
            lock (_events) _events.Add(name + " " + value + " " + userName);
        }

        private string[] Events
        {
            // A copy taken under the lock, so an assert sees one consistent list.
            get { lock (_events) return _events.ToArray(); }
        }

        /// <summary>
        /// Polls every 10 ms until the condition holds or Wait passes. It then asserts once more,
        /// so a condition met right at the deadline still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now + Wait;
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>Runs a SubmitSigninAsync overload and returns what its callback got.</summary>
        private static Tuple<bool, AccountData> Submit(Action<Action<bool, AccountData>> submit)
        {
            // The callback's first argument is the timeout flag and the second is the account. The
            // result is set before the event, so once WaitOne returns it can be read.
            Tuple<bool, AccountData> result = null;
            var done = new ManualResetEvent(false);
            submit((timeout, account) =>
            {
                result = Tuple.Create(timeout, account);
                done.Set();
            });
            Assert.True(done.WaitOne(Wait));
            return result;
        }

        private AccountData SignIn(string userName, string password, bool remember = true, bool autoLogin = false)
        {
            // A non-null account is the sign of a successful sign-in; the failed case gets null.
            var result = Submit(cb => _manager.SubmitSigninAsync(userName, password, remember, autoLogin, true, cb));
            Assert.NotNull(result.Item2);
            return result.Item2;
        }

        /// <summary>
        /// Same pattern as Submit for callbacks with a single argument.
        /// </summary>
        private static T Answer<T>(Action<Action<T>> call)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            call(value =>
            {
                result = value;
                done.Set();
            });
            Assert.True(done.WaitOne(Wait));
            return result;
        }

        [Fact]
        public void SignInWithPassword_SetsCurrentAccount_AndWrongPasswordFails()
        {
            // Remember is false here, which is why the password asserted below is "" while the
            // account still enters the history.
            var result = Submit(cb => _manager.SubmitSigninAsync("alice", "secret", false, false, true, cb));
            var account = result.Item2;
            Assert.False(result.Item1);
            Assert.Equal(1001, account.UserID);
            Assert.Equal("Alice", account.NickName);
            Assert.True(account.IsLogin);
            Assert.False(string.IsNullOrEmpty(account.AuthCode));
            Assert.Same(account, _manager.CurrentAccount);
            Assert.Same(account, _manager.AccountHistory.Users["alice"]);
            Assert.Equal("", account.Password);
            Assert.Equal(new[] { "PreSign True alice", "Signin True alice" }, Events);

            // A wrong password gives (false, null): no timeout and no account.
            result = Submit(cb => _manager.SubmitSigninAsync("alice", "wrong", true, false, true, cb));
            Assert.False(result.Item1);
            Assert.Null(result.Item2);
            // The failed attempt's events may arrive after its callback, so this waits until all
            // four are logged.
            WaitFor(() => Events.Length == 4);
            Assert.Equal(new[] { "PreSign False alice", "Signin False alice" }, Events.Skip(2));
        }

        [Fact]
        public void SignInWithRememberedAccount_UsesStoredPassword()
        {
            var first = SignIn("alice", "secret");
            SignIn("bob", "hunter2", remember: false);

            // The overload without a password signs in from the history and hands back the same
            // AccountData object.
            var result = Submit(cb => _manager.SubmitSigninAsync("alice", true, false, true, cb));
            Assert.Same(first, result.Item2);
            Assert.True(first.IsLogin);
            Assert.Same(first, _manager.CurrentAccount);
            Assert.Equal("Signin True alice", Events.Last());

            // Unknown name, and an account without a stored password.
            Assert.Null(Submit(cb => _manager.SubmitSigninAsync("carol", true, false, true, cb)).Item2);
            // bob was signed in with remember false, so there is no stored password. He gets his
            // account back but is not signed in, and alice stays current.
            var bob = Submit(cb => _manager.SubmitSigninAsync("bob", true, false, true, cb)).Item2;
            Assert.Equal("bob", bob.UserName);
            Assert.False(bob.IsLogin);
            Assert.Same(first, _manager.CurrentAccount);
        }

        [Fact]
        public void AutoLogin_SignsInTheLatestAccountWithAutoLogin()
        {
            SignIn("bob", "hunter2");
            SignIn("alice", "secret", autoLogin: true);
            // The sign-out is not waited for. The asserts right after CheckShouldAutoLoginAsync
            // need its callback to have run before that call returns.
            _manager.SubmitSignoutAsync("alice", ok => { });

            bool should = false;
            string name = null;
            _manager.CheckShouldAutoLoginAsync((b, n) => { should = b; name = n; });
            Assert.True(should);
            Assert.Equal("alice", name);

            // AutoLoginAsync answers the nick name of the account it signed in.
            Assert.Equal("Alice", Answer<string>(cb => _manager.AutoLoginAsync(cb)));
            Assert.Equal("alice", _manager.CurrentAccount.UserName);
            Assert.True(_manager.IsCurrentUserLogin);

            // bob, now the latest sign-in, has auto-login off, so the check answers false even
            // though alice still has it on.
            SignIn("bob", "hunter2");
            _manager.CheckShouldAutoLoginAsync((b, n) => { should = b; name = n; });
            Assert.False(should);
        }

        [Fact]
        public void SaveThenLoad_GivesBackTheAccounts_OnlyWithTheSign()
        {
            SignIn("alice", "secret", autoLogin: true);
            _manager.Save();
            // The saved history lives at this path under AppDataFolder.
            var file = Path.Combine(Config.AppDataFolder, "data", "act", "tnuocca");
            Assert.True(File.Exists(file));

            _manager.Load();
            var alice = _manager.AccountHistory.Users["alice"];
            Assert.Equal(1001, alice.UserID);
            // The history stores the password as its MD5 hex, not as typed.
            Assert.Equal(AccountServerFixture.Md5("secret"), alice.Password);
            Assert.True(alice.EnableAutoLogin);
            // Load does not restore the signed-in state.
            Assert.False(alice.IsLogin);

            // Re-encodes the same history with another sign; Load then accepts none of it and the
            // history comes back empty.
            File.WriteAllBytes(file, new Serializer().Encode(_manager.AccountHistory, "other"));
            _manager.Load();
            Assert.Empty(_manager.AccountHistory.Users);
        }

        [Fact]
        public void SignOut_Offline_AndCancelledSignIn()
        {
            var alice = SignIn("alice", "secret");
            // Going offline answers true, ends alice's session and raises a successful Signout.
            Assert.True(Answer<bool>(cb => _manager.OfflineCurrentAccount(cb)));
            Assert.False(alice.IsLogin);
            Assert.Equal("Signout True alice", Events.Last());

            SignIn("alice", "secret");
            Assert.True(Answer<bool>(cb => _manager.SubmitSignoutAsync("alice", cb)));
            Assert.Null(_manager.CurrentAccount);
            Assert.Equal("Signout True alice", Events.Last());
            // Signing out a name that is not signed in answers false.
            Assert.False(Answer<bool>(cb => _manager.SubmitSignoutAsync("carol", cb)));

            // Cancel while the service holds the request: answered only after SubmitCancelSignin.
            var called = false;
            // The fixture server is stopped so a bare listener on its port can hold the request
            // until the cancel has been submitted.
            _fixture.Server.Stop();
            var listener = new TServerSocket(AccountServerStandIn.AccountServer.ThriftPort);
            listener.Listen();
            try
            {
                // Accept below blocks until this call connects; the flag must stay false because
                // the cancel comes first.
                _manager.SubmitSigninAsync("bob", "hunter2", true, false, true, (t, a) => called = true);
                var protocol = new TBinaryProtocol(new TFramedTransport(listener.Accept()));
                _manager.SubmitCancelSignin();
                var processor = new Account.Processor(new AccountServerStandIn.AccountHandler(_fixture.Server));
                // The real handler answers the held request only now, after the cancel; Process
                // returns true for one handled call.
                Assert.True(processor.Process(protocol, protocol));
                // The client closes its connection once its callback has run.
                Assert.Throws<TTransportException>(() => processor.Process(protocol, protocol));
            }
            finally
            {
                listener.Close();
                // Restarted even on failure, since later tests use the same server.
                _fixture.Server.Start();
            }
            Assert.False(called);
            Assert.Null(_manager.CurrentAccount);
            // The cancelled sign-in leaves neither a current account nor a history entry.
            Assert.False(_manager.AccountHistory.Users.ContainsKey("bob"));
        }

        [Fact]
        public void PageUrls_UserCenterCached_AndStaleAuthCodeMarksAccountInactive()
        {
            Assert.Equal("http://127.0.0.1:9545/forgot", Answer<string>(AccountManager.FetchForgotPageUrlAsync));
            Assert.Equal("http://127.0.0.1:9545/signup", Answer<string>(AccountManager.FetchSignupPageUrl));

            var alice = SignIn("alice", "secret");
            var authCode = alice.AuthCode;
            // With a stale code the service refuses the user-center request. The account then
            // turns inactive, and the callback never runs.
            alice.AuthCode = "stale";
            alice.FetchUserCenterPageUrlAsync(url => Record("Url", true, url));
            WaitFor(() => Events.Contains("Activity False alice"));
            Assert.False(alice.IsActivity);

            // Restoring the real code makes the fetch succeed. Spoiling it again still gives the
            // same URL, and the server is not asked again.
            alice.AuthCode = authCode;
            Assert.Equal("http://127.0.0.1:9545/user/1001", Answer<string>(alice.FetchUserCenterPageUrlAsync));
            alice.AuthCode = "stale";
            Assert.Equal("http://127.0.0.1:9545/user/1001", Answer<string>(alice.FetchUserCenterPageUrlAsync));
            // The Url handler belonged only to the refused fetch, so no Url event proves its
            // callback never ran.
            Assert.DoesNotContain(Events, e => e.StartsWith("Url"));
        }

        [Fact]
        public void FetchHeaderImage_DownloadsTheImageIntoTheAccountFolder()
        {
            var alice = SignIn("alice", "secret");
            var path = Answer<string>(alice.FetchHeaderImageAsync);
            // The answer is the path with '\' between data, act and the user ID. The file itself
            // is read below through Path.Combine of the separate names.
            Assert.Equal(Path.Combine(Config.AppDataFolder, @"data\act\1001", "1001.jpg"), path);
            var file = Path.Combine(Config.AppDataFolder, "data", "act", "1001", "1001.jpg");
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2));

            // A download that fails (a folder holds the image's path) hands on no path.
            File.Delete(file);
            // A folder at the image's path makes the write fail, and the callback is then expected
            // not to run within two seconds.
            Directory.CreateDirectory(file);
            var called = new ManualResetEvent(false);
            alice.FetchHeaderImageAsync(fetched => called.Set());
            Assert.False(called.WaitOne(2000));
        }
    }
}
