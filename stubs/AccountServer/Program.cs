// Stand-in for the sign-in service: the command line of AccountServer.exe.
using System;
using System.Threading;

namespace AccountServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: AccountServer.exe <users file>");
                Console.Error.WriteLine("  one user a line: <user name> <MD5 of the password> <user id> <nick name>");
                return 1;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (var server = new AccountServer(args[0]))
            {
                server.Start();
                Console.WriteLine("Account service on port {0}, pages on http://127.0.0.1:{1}/ ({2} users). Ctrl+C stops.",
                    AccountServer.ThriftPort, AccountServer.HttpPort, server.Users.Count);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
