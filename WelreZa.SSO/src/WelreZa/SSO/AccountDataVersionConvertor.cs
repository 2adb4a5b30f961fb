using WelreZa.Versioning;


namespace WelreZa.SSO
{
    public class AccountDataVersionConvertor : SerializeVersionConvertorBase
    {
        protected override void BuildFunctionList(SerializeFunctionList funcList)
        {
        }
    }
}
