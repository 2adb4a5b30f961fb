/*
 * Encode wraps an object's JSON together with a sign string and the class version from
 * ClassVersionAttribute into one compact UTF-8 JSON object. Decode reverses this: it rejects
 * content whose sign differs, upgrades older data through the class's convertor, then builds T.
 * The sign is compared as exact text and is not computed from the content.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelreZa.Versioning
{
    /// <summary>
    /// 带签名和类版本的序列化：数据为 JSON，签名和类版本（ClassVersionAttribute）保存在数据旁边
    /// </summary>
    public class Serializer
    {
        private const string SignKey = "Sign";
        private const string VersionKey = "Version";
        private const string DataKey = "Data";

        public byte[] Encode(object obj, string sign)
        {
            // A type without the attribute is written with a null Version, which Decode then never
            // converts.
            var classVersion = GetClassVersion(obj.GetType());
            var content = new JObject
            {
                { SignKey, sign },
                { VersionKey, classVersion != null ? classVersion.Version : null },
                { DataKey, JToken.FromObject(obj) }
            };
            // Formatting.None writes compact single-line JSON.
            return Encoding.UTF8.GetBytes(content.ToString(Formatting.None));
        }

        /// <summary>
        /// 签名不同的数据不解码（抛出 InvalidDataException）。
        /// 旧类版本的数据先经该类转换器的函数表转换。
        /// version: 读取数据的应用程序版本
        /// </summary>
        public T Decode<T>(byte[] data, string sign, string version)
        {
            var content = JObject.Parse(Encoding.UTF8.GetString(data));
            // A missing Sign reads as null, so it matches only a null sign argument.
            if ((string)content[SignKey] != sign)
                throw new InvalidDataException("Sign mismatch.");

            var token = content[DataKey];
            var dataVersion = (string)content[VersionKey];
            var classVersion = GetClassVersion(typeof(T));
            // Conversion needs a convertor, a stored version and that version being older than the
            // class's: data 1.0 for class 1.2 is converted, data 1.2 or 1.3 is used as is.
            if (classVersion != null && classVersion.ConvertorType != null && dataVersion != null
                && new Version(dataVersion) < new Version(classVersion.Version))
            {
                // Each decode builds a new convertor through its parameterless constructor, so its
                // function list is rebuilt every time.
                var convertor = (SerializeVersionConvertorBase)Activator.CreateInstance(classVersion.ConvertorType);
                token = convertor.Convert(token, dataVersion);
            }
            // Builds T with Json.NET's default serializer settings.
            return token.ToObject<T>();
        }

        private static ClassVersionAttribute GetClassVersion(Type type)
        {
            return (ClassVersionAttribute)Attribute.GetCustomAttribute(type, typeof(ClassVersionAttribute));
        }
    }
}
