namespace WelreZa.Utilities
{
    /// <summary>
    /// 图片类型
    /// </summary>
    public enum ImageType
    {
        IMAGE1,
    }
}
