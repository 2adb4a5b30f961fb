/*
 * A list of version-keyed JSON conversion functions that convertors fill in their
 * BuildFunctionList.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace WelreZa.Versioning
{
    /// <summary>
    /// 版本转换函数表：每个函数把早于其版本的数据转换为该版本的数据
    /// </summary>
    public sealed class SerializeFunctionList : List<KeyValuePair<Version, Func<JToken, JToken>>>
    {
        /// <summary>
        /// new Version throws on text such as "abc", so a bad key fails while the convertor is
        /// being constructed.
        /// </summary>
        public void Add(string version, Func<JToken, JToken> function)
        {
            Add(new KeyValuePair<Version, Func<JToken, JToken>>(new Version(version), function));
        }
    }
}
