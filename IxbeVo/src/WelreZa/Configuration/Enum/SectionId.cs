namespace WelreZa.Configuration.Enum
{
    /// <summary>
    /// 漫画来源的分区
    /// </summary>
    public static class SectionId
    {
        /// <summary>
        /// 本地
        /// </summary>
        public const int Local = 0;
    }
}
