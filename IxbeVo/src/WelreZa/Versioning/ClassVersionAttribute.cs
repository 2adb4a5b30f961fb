/*
 * Marks a class or struct with the version of its serialized form and the convertor that upgrades
 * older data; Serializer reads it when encoding and decoding.
 */
using System;

namespace WelreZa.Versioning
{
    /// <summary>
    /// 类的序列化版本，以及把旧版本数据转换到此版本的转换器类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ClassVersionAttribute : Attribute
    {
        /// <summary>
        /// version must parse as System.Version, e.g. "1.2", because Decode compares it that way.
        /// Not inherited, so a derived type without its own attribute is written unversioned.
        /// </summary>
        public ClassVersionAttribute(string version, Type convertorType)
        {
            Version = version;
            ConvertorType = convertorType;
        }

        public string Version { get; private set; }

        /// <summary>
        /// 派生自 SerializeVersionConvertorBase
        /// </summary>
        public Type ConvertorType { get; private set; }
    }
}
