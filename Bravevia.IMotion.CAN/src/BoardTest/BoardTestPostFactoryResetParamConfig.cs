/*
 * Locates and reads the JSON rules file beside the application, fills in defaults for missing
 * parts, and turns a matched entry's file name into an absolute path. A missing file yields an
 * empty, valid configuration, so the feature is simply off rather than failing.
 */
using System;
using System.IO;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// BoardTest 恢复出厂后导入参数配置：可选的参数文件根目录 + 多条「ModelAscii 通配」-「导参文件名」规则。
    /// 通配规则见 <see cref="BoardTestModelPatternMatcher"/>。
    /// </summary>
    internal sealed class BoardTestPostFactoryResetParamConfig
    {
        public const string DefaultConfigFileName = @"BoardTest\BoardTestPostFactoryResetParams.json";

        /// <summary>
        /// 参数文件根目录（相对路径相对于应用程序目录）。
        /// 为空或未配置时使用 <c>BoardTest\BoardTestParams</c>。
        /// </summary>
        public const string DefaultParameterFilesRoot = @"BoardTest\BoardTestParams";

        public string ParameterFilesRoot { get; set; }

        /// <summary>多段通配符（见 <see cref="BoardTestModelPatternMatcher"/>），命中则取出有效字符最多的规则；同分时取列表中靠前者</summary>
        public BoardTestPostFactoryResetEntry[] Entries { get; set; }

        public static string GetConfigFilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultConfigFileName);
        }

        /// <summary>
        /// 加载配置；文件不存在时返回根目录默认 + 空规则（视为允许不配置）。
        /// </summary>
        public static bool TryLoad(out BoardTestPostFactoryResetParamConfig config, out string error)
        {
            config = null;
            error = null;
            string path = GetConfigFilePath();
            if (!File.Exists(path))
            {
                config = new BoardTestPostFactoryResetParamConfig
                {
                    ParameterFilesRoot = DefaultParameterFilesRoot,
                    Entries = new BoardTestPostFactoryResetEntry[0]
                };
                return true;
            }

            try
            {
                string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
                config = JsonHelper.DeserializeObject<BoardTestPostFactoryResetParamConfig>(json, 10 * 1024 * 1024, 64);
                // A null result is reported as a failure, unlike a missing file.
                if (config == null)
                {
                    error = "配置文件反序列化结果为空。";
                    return false;
                }

                // Null fields from the JSON are normalized so callers can iterate Entries and
                // combine ParameterFilesRoot without null checks.
                if (config.Entries == null)
                    config.Entries = new BoardTestPostFactoryResetEntry[0];
                if (string.IsNullOrWhiteSpace(config.ParameterFilesRoot))
                    config.ParameterFilesRoot = DefaultParameterFilesRoot;

                return true;
            }
            catch (Exception ex)
            {
                // Read and parse exceptions are caught and turned into message text that the
                // caller uses as its skip reason.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 将配置中的参数文件名解析为绝对路径：若条目中已是绝对路径则直接返回（存在性校验在调用处）。
        /// </summary>
        public string ResolveParameterFilePath(BoardTestPostFactoryResetEntry entry)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.ParameterFile))
                return null;

            string file = entry.ParameterFile.Trim();
            // A rooted entry ignores ParameterFilesRoot entirely; GetFullPath only normalizes
            // segments such as "..".
            if (Path.IsPathRooted(file))
                return Path.GetFullPath(file);

            // A null root falls back to the default here too, for configs not built by TryLoad.
            string root = (ParameterFilesRoot ?? DefaultParameterFilesRoot).Trim();
            if (Path.IsPathRooted(root))
                return Path.GetFullPath(Path.Combine(root, file));

            // A relative root is anchored at the application directory: root
            // "BoardTest\BoardTestParams" and file "A.json" give
            // BaseDirectory\BoardTest\BoardTestParams\A.json.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root, file));
        }
    }
}
