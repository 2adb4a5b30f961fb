namespace WelreZa.SSO
{
    /// <summary>
    /// 账号的个人消息（AccountData 仅声明、未使用）
    /// </summary>
    public class PersonalMessage
    {
    }
}
