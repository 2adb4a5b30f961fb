using System.IO;
using System.Linq;

namespace SafeUpdate
{
    /// <summary>
    /// 更新包文件的读写。文本格式：第一行是启动程序，其后每行是“临时文件\t目标文件”。
    /// </summary>
    public static class UpdatePackConfigUtils
    {
        public static void Serialize(string fileName, UpdatePackConfig config)
        {
            var lines = new[] { config.StartExe }
                .Concat(config.UpdateFiles.Select(pair => pair.Key + "\t" + pair.Value));
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// 没有更新包时返回null
        /// </summary>
        public static UpdatePackConfig Deserialize(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            var lines = File.ReadAllLines(fileName);
            var config = new UpdatePackConfig { StartExe = lines[0] };
            foreach (var parts in lines.Skip(1).Select(line => line.Split('\t')))
            {
                config.UpdateFiles.Add(parts[0], parts[1]);
            }
            return config;
        }
    }
}
