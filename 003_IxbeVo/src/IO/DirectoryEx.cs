using System.IO;

namespace IxbeVo.IO
{
    /// <summary>
    /// 目录操作扩展
    /// </summary>
    public static class DirectoryEx
    {
        /// <summary>
        /// 获取目录，不存在时创建
        /// </summary>
        public static DirectoryInfo GetOrCreate(string path)
        {
            return Directory.CreateDirectory(path);
        }
    }
}
