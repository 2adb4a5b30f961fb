/*
 * Saves an AccountHistory to a file and loads it back, using Serializer with a fixed signature and
 * checking against Config.Version on decode. Both methods swallow every exception, so a failed
 * save reports nothing. A missing, unreadable or undecodable file loads as a new AccountHistory,
 * never null.
 */
using System;
using System.IO;

using WelreZa.Configuration;
using WelreZa.Utilities;
using WelreZa.Versioning;

namespace WelreZa.SSO
{
    public sealed class AccountHistoryLoader
    {
        /// <summary>
        /// The same value is passed to Encode and Decode, so the two calls stay matched.
        /// </summary>
        private const string SIGN = "cdsso";
        private readonly Serializer Serializer = new Serializer();

        public void Save(AccountHistory history, string file)
        {
            try
            {
                var data = Encode(history);
                System.IO.File.WriteAllBytes(file, data);
            }
            catch (Exception)
            {
            }
        }

        public AccountHistory Load(string file)
        {
            try
            {
                if (System.IO.File.Exists(file))
                {
                    var data = System.IO.File.ReadAllBytes(file);
                    return Decode(data);
                }
            }
            catch (Exception)
            {
            }

            // Reached both when the file does not exist and when reading or decoding throws.
            return new AccountHistory();
        }

        private byte[] Encode(AccountHistory history)
        {
            return Serializer.Encode(history, SIGN);
        }

        private AccountHistory Decode(byte[] data)
        {
            return Serializer.Decode<AccountHistory>(data, SIGN, Config.Version);
        }
    }
}
