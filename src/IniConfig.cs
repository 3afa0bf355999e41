/*
 * Process-wide cache of opened IniFile objects keyed by the pair of full path and key string, so
 * one file opened with two different keys gives two separate objects. A lookup opens the file on
 * first use and keeps it; later lookups return that same object without rereading the disk.
 */
using System.Collections.Generic;
using System.IO;

namespace com.honeywell.usp.Fog.IniConfig
{
    /// <summary>
    /// 已打开的ini配置文件集合，按完整路径和加密key查找，首次使用时打开
    /// </summary>
    public class IniConfig
    {
        private readonly Dictionary<(string, string), IniFile> files = new Dictionary<(string, string), IniFile>();

        /// <summary>
        /// 共享实例
        /// </summary>
        public static IniConfig Instance { get; } = new IniConfig();

        private IniConfig()
        {
        }

        /// <summary>
        /// 获取ini配置文件，文件不存在时返回空文件
        /// </summary>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="entropy">加密key</param>
        /// <returns>ini文件，hash与文件内容不符（文件被修改或key不同）时为null</returns>
        public IniFile GetIniFile(string fullFileName, string entropy)
        {
            // Normalising to a full path makes relative and absolute spellings of one file share
            // an entry.
            string path = Path.GetFullPath(fullFileName);
            lock (files)
            {
                if (!files.TryGetValue((path, entropy), out IniFile file))
                {
                    file = IniFile.Open(path, entropy);
                    // A null result from a hash mismatch is not stored, so the next call tries to
                    // open the file again.
                    if (file != null)
                    {
                        files.Add((path, entropy), file);
                    }
                }
                return file;
            }
        }
    }
}
