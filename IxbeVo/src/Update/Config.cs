namespace IxbeVo.Update
{
    /// <summary>
    /// 配置信息
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// 服务器ＩＰ
        /// </summary>
        public static string IP
        {
            // Set by the ServerInfo constructor together with Port.
            get;
            set;
        }

        /// <summary>
        /// 服务器Port
        /// </summary>
        public static int Port
        {
            get;
            set;
        }


        /// <summary>
        /// 临时文件保存位置
        /// </summary>
        public static string TempDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Comic4Me目录位置
        /// </summary>
        public static string RootDirectory
        {
            // Install paths must resolve under this; an empty value means the current directory.
            get;
            set;
        }
    }
}
