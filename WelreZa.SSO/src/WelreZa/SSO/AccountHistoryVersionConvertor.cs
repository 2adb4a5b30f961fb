/*
 * Version convertor for AccountHistory that registers no conversion functions.
 */
using WelreZa.Versioning;


namespace WelreZa.SSO
{
    public class AccountHistoryVersionConvertor : SerializeVersionConvertorBase
    {
        protected override void BuildFunctionList(SerializeFunctionList funcList)
        {
        }
    }
}
