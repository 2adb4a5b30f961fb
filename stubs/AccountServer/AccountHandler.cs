// Stand-in for the sign-in service's Account Thrift service: answers WelreZa.SSO's AccountClient
// from the users file. Answers that are maps carry one entry keyed by the AccessResult value.
using System;
using System.Collections.Generic;
using IxbeVo.Api.Thrift.Account;

namespace AccountServerStandIn
{
    public sealed class AccountHandler : Account.Iface
    {
        private readonly AccountServer _server;

        public AccountHandler(AccountServer server)
        {
            _server = server;
        }

        public Dictionary<int, SigninResult> SubmitSignin(ClientType clientType, string userName, string password)
        {
            AccountServer.User user;
            if (!_server.Users.TryGetValue(userName ?? "", out user))
                return Answer(AccessResult.Failure_UserNameNotExist, new SigninResult { Status = AccessResult.Failure_UserNameNotExist });
            if (!string.Equals(user.PasswordMd5, password, StringComparison.OrdinalIgnoreCase))
                return Answer(AccessResult.Failure_PasswordNotMatch, new SigninResult { Status = AccessResult.Failure_PasswordNotMatch });

            var authCode = Guid.NewGuid().ToString("N");
            _server.AuthCodes[authCode] = user.Id;
            Console.WriteLine("signin {0} (id {1})", user.Name, user.Id);
            return Answer(AccessResult.Successful, new SigninResult
            {
                Status = AccessResult.Successful,
                UserId = user.Id,
                AuthCode = authCode,
                NickName = user.NickName
            });
        }

        public Dictionary<int, string> GetUserHeadImageUrl(Identifier id)
        {
            if (!IsSignedIn(id))
                return Answer(AccessResult.Failure_TokenInvalid, "");
            return Answer(AccessResult.Successful, _server.HttpBase + "head/" + id.UserId + ".jpg");
        }

        public string GetForgotPageUrl(ClientType clientType)
        {
            return _server.HttpBase + "forgot";
        }

        public Dictionary<int, string> GetUserCenterPageUrl(Identifier id)
        {
            if (!IsSignedIn(id))
                return Answer(AccessResult.Failure_TokenInvalid, "");
            return Answer(AccessResult.Successful, _server.HttpBase + "user/" + id.UserId);
        }

        public string GetSignupPageUrl(ClientType clientType)
        {
            return _server.HttpBase + "signup";
        }

        private bool IsSignedIn(Identifier id)
        {
            int userId;
            return id != null && id.AuthCode != null
                && _server.AuthCodes.TryGetValue(id.AuthCode, out userId) && userId == id.UserId;
        }

        private static Dictionary<int, T> Answer<T>(AccessResult result, T value)
        {
            return new Dictionary<int, T> { { (int)result, value } };
        }
    }
}
