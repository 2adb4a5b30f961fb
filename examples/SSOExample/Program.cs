/*
 * Signs in through AccountManager from the command line. It hooks the sign-in and sign-out events,
 * loads the saved accounts and signs in, then blocks until the callback delivers an account. After
 * that it saves the account history and starts sign-out. The calls are asynchronous and report
 * through callbacks, so a ManualResetEvent turns sign-in into a wait.
 */
using System;
using System.IO;
using System.Threading;
using WelreZa.Configuration;
using WelreZa.SSO;

namespace SSOExample
{
    /// <summary>
    /// Signs in with a user name and password, saves the account history, then signs out.
    /// Usage: SSOExample.exe &lt;user name&gt; &lt;password&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SSOExample.exe <user name> <password>");
                return 1;
            }

            var manager = AccountManager.Instance;
            manager.OnSignin += (success, userName, callback) => Console.WriteLine("OnSignin: {0} {1}", success, userName);
            manager.OnSignout += (success, userName) => Console.WriteLine("OnSignout: {0} {1}", success, userName);
            manager.Load();

            var done = new ManualResetEvent(false);
            AccountData account = null;
            manager.SubmitSigninAsync(args[0], args[1], true, false, true, (timeout, data) =>
            {
                account = data;
                done.Set();
            });
            done.WaitOne();
            // Failure is judged only by a null account; the callback's timeout flag is not read.
            if (account == null)
            {
                Console.WriteLine("Sign in failed.");
                return 2;
            }
            Console.WriteLine("Signed in: {0} (id {1}, nick name {2})", account.UserName, account.UserID, account.NickName);

            manager.Save();
            Console.WriteLine("History saved to {0}: {1} account(s)", Path.Combine(Config.AppDataFolder, @"data\act\tnuocca"), manager.AccountHistory.Users.Count);

            // Main returns at once, without waiting for this callback to report.
            manager.SubmitSignoutAsync(account.UserName, success => Console.WriteLine("Signed out: {0}", success));
            return 0;
        }
    }
}
