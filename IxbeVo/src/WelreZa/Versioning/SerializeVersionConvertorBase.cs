/*
 * Upgrades the JSON of an older class version by running its registered functions in ascending
 * version order.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WelreZa.Versioning
{
    /// <summary>
    /// 序列化版本转换器：把旧版本类的数据依次转换到当前版本
    /// </summary>
    public abstract class SerializeVersionConvertorBase
    {
        private readonly SerializeFunctionList functionList = new SerializeFunctionList();

        /// <summary>
        /// The base constructor calls the abstract BuildFunctionList, so a derived class's field
        /// initializers have already run but its constructor body has not.
        /// </summary>
        protected SerializeVersionConvertorBase()
        {
            BuildFunctionList(functionList);
        }

        /// <summary>
        /// 登记各版本的转换函数
        /// </summary>
        protected abstract void BuildFunctionList(SerializeFunctionList funcList);

        /// <summary>
        /// 依版本顺序执行所有晚于数据版本的转换函数
        /// </summary>
        internal JToken Convert(JToken data, string dataVersion)
        {
            var version = new Version(dataVersion);
            // Sorting makes registration order irrelevant: for data 1.0 and functions 1.1, 2.0 and
            // 1.5 it runs 1.1, 1.5 and then 2.0, each on the previous output.
            foreach (var function in functionList.OrderBy(pair => pair.Key))
            {
                // Strictly greater: a function at the data's own version is skipped, as the data
                // is already in that form.
                if (function.Key > version)
                    data = function.Value(data);
            }
            return data;
        }
    }
}
