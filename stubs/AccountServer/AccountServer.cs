// Stand-in for the sign-in service (api.account-server.example): the Thrift Account service on
// port 9544 (framed transport, binary protocol) and an HTTP server on 127.0.0.1:9545 for the
// pages and head images its answers point to.
// Started as `mono AccountServer.exe <users file>`. The users file holds one user a line:
//
//   <user name> <MD5 of the password, hex> <user id> <nick name>
//
// A right password gives a new auth code; calls that carry an Identifier answer only for an
// auth code this server gave to that user id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeVo.Api.Thrift.Account;
using Thrift.Server;
using Thrift.Transport;

namespace AccountServerStandIn
{
    public sealed class AccountServer : IDisposable
    {
        public const int ThriftPort = 9544;
        public const int HttpPort = 9545;

        private readonly TThreadedServer _thriftServer;
        private readonly PageServer _pageServer;

        public AccountServer(string usersFile)
        {
            Users = File.ReadAllLines(usersFile)
                .Where(line => line.Trim().Length > 0)
                .Select(line => new User(line))
                .ToDictionary(user => user.Name);
            AuthCodes = new ConcurrentDictionary<string, int>();
            HttpBase = "http://127.0.0.1:" + HttpPort + "/";

            _thriftServer = new TThreadedServer(new Account.Processor(new AccountHandler(this)), new TServerSocket(ThriftPort),
                new TFramedTransport.Factory(), new Thrift.Protocol.TBinaryProtocol.Factory());
            _pageServer = new PageServer(this);
        }

        /// <summary>Users by user name.</summary>
        internal Dictionary<string, User> Users { get; private set; }

        /// <summary>Auth codes given out, with the user id each belongs to.</summary>
        internal ConcurrentDictionary<string, int> AuthCodes { get; private set; }

        internal string HttpBase { get; private set; }

        internal User FindUser(int userId)
        {
            return Users.Values.FirstOrDefault(user => user.Id == userId);
        }

        /// <summary>Both servers listen when this returns.</summary>
        public void Start()
        {
            _pageServer.Start(HttpBase);
            _thriftServer.Start();
        }

        public void Stop()
        {
            _thriftServer.Stop();
            _pageServer.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        internal sealed class User
        {
            public User(string line)
            {
                var parts = line.Trim().Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                Name = parts[0];
                PasswordMd5 = parts[1];
                Id = int.Parse(parts[2]);
                NickName = parts.Length > 3 ? parts[3] : parts[0];
            }

            public string Name { get; private set; }
            public string PasswordMd5 { get; private set; }
            public int Id { get; private set; }
            public string NickName { get; private set; }
        }
    }
}
