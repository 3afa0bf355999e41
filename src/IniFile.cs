/*
 * Holds one ini file in memory as an ordered list of sections, each an ordered list of key/value
 * pairs, and writes the whole file back after every change. Open reads the text, refuses it when a
 * .hash file exists and does not match an HMAC-SHA256 of that text under the given key, then
 * parses it. Each mutating method edits the lists and calls Save, which rebuilds the text, writes
 * it and then writes its new hash. Name lookups at both levels go through IndexOf and ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.honeywell.usp.Fog.IniConfig
{
    /// <summary>
    /// 一个ini配置文件，section和key按文件顺序保存，名称不区分大小写；
    /// 每次修改都写回文件，再写入其HMAC-SHA256 hash（文件名.hash）
    /// </summary>
    public class IniFile
    {
        private readonly string fullFileName;
        /// <summary>
        /// UTF-8 bytes of the key string, used as the HMAC key in Hash.
        /// </summary>
        private readonly byte[] entropy;
        /// <summary>
        /// Lists rather than dictionaries keep file order; a key name can appear twice only when
        /// parsed that way from the file, and lookups then find the first.
        /// </summary>
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections =
            new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        private IniFile(string fullFileName, string entropy)
        {
            this.fullFileName = fullFileName;
            this.entropy = Encoding.UTF8.GetBytes(entropy);
        }

        /// <summary>
        /// 打开ini文件，存在hash文件且与文件内容不符时返回null
        /// </summary>
        internal static IniFile Open(string fullFileName, string entropy)
        {
            IniFile file = new IniFile(fullFileName, entropy);
            // Text returns an empty string for a missing file, so a new path parses to no
            // sections.
            string text = file.Text();
            // Without a .hash file the text is accepted unchecked; with one, its trimmed content
            // must equal the Base64 HMAC of the exact text read, so any changed byte or a
            // different key gives null.
            if (File.Exists(file.HashFile) && File.ReadAllText(file.HashFile).Trim() != file.Hash(text))
            {
                return null;
            }
            List<KeyValuePair<string, string>> keys = null;
            // Splitting on '\n' and trimming each line also removes a trailing '\r', so CRLF and
            // LF files parse alike. Lines before the first header, blank lines and lines with no
            // '=' after the first character are dropped.
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    // A repeated header returns the existing section, so its keys are appended to
                    // the earlier one.
                    keys = file.Section(line.Substring(1, line.Length - 2).Trim(), true);
                }
                else if (keys != null && !line.StartsWith(';') && equals > 0)
                {
                    // The split is at the first '=': for ' z = last = first ' the key is 'z' and
                    // the value 'last = first'. Lines starting with ';' were skipped above.
                    keys.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(),
                                                              line.Substring(equals + 1).Trim()));
                }
            }
            return file;
        }

        /// <summary>
        /// 获取key值，key不存在时以传入值插入并写回文件
        /// </summary>
        /// <returns>是否读取到key</returns>
        public bool GetKey(string section, string key, ref string value)
        {
            // Passing false avoids creating an empty section just to look the key up.
            List<KeyValuePair<string, string>> keys = Section(section, false);
            int index = keys == null ? -1 : IndexOf(keys, key);
            if (index < 0)
            {
                // The incoming value acts as a default: it is stored and saved, false is returned
                // whatever Save reports, and value itself is left unchanged.
                SetKey(section, key, value);
                return false;
            }
            value = keys[index].Value;
            return true;
        }

        /// <summary>
        /// 设置key值，不存在时插入（必要时新建section），存在则原位更新，并写回文件
        /// </summary>
        /// <returns>是否成功</returns>
        public bool SetKey(string section, string key, string value)
        {
            // Creates the section at the end when it is absent.
            List<KeyValuePair<string, string>> keys = Section(section, true);
            int index = IndexOf(keys, key);
            // An existing key keeps its stored spelling, so setting 'A' over 'a' writes 'a=3'.
            KeyValuePair<string, string> pair = new KeyValuePair<string, string>(index < 0 ? key : keys[index].Key, value);
            if (index < 0)
            {
                keys.Add(pair);
            }
            else
            {
                keys[index] = pair;
            }
            // Save runs for both insert and update, even when the value is unchanged.
            return Save();
        }

        /// <summary>
        /// 删除section中的key并写回文件
        /// </summary>
        /// <returns>是否删除成功，key不存在时为false</returns>
        public bool DeleteKey(string section, string key)
        {
            List<KeyValuePair<string, string>> keys = Section(section, false);
            int index = keys == null ? -1 : IndexOf(keys, key);
            if (index < 0)
            {
                return false;
            }
            keys.RemoveAt(index);
            return Save();
        }

        /// <summary>
        /// 删除section并写回文件
        /// </summary>
        /// <returns>是否删除成功，section不存在时为false</returns>
        public bool DeleteSection(string section)
        {
            int index = IndexOf(sections, section);
            if (index < 0)
            {
                return false;
            }
            sections.RemoveAt(index);
            return Save();
        }

        /// <summary>
        /// 获取section的所有key-value（按文件顺序的副本）
        /// </summary>
        /// <returns>是否成功获取，section不存在时为false且keys为null</returns>
        public bool GetSection(string section, out List<KeyValuePair<string, string>> keys)
        {
            List<KeyValuePair<string, string>> found = Section(section, false);
            // Copies the list so callers cannot change the in-memory file; the pairs themselves
            // are immutable structs.
            keys = found == null ? null : new List<KeyValuePair<string, string>>(found);
            return found != null;
        }

        /// <summary>
        /// 获取所有section及其key-value（按文件顺序的副本）
        /// </summary>
        /// <returns>是否成功获取</returns>
        public bool GetSections(out List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections)
        {
            // Copies both levels of lists for the same reason; the result is always true.
            sections = this.sections.ConvertAll(s => new KeyValuePair<string, List<KeyValuePair<string, string>>>(
                s.Key, new List<KeyValuePair<string, string>>(s.Value)));
            return true;
        }

        /// <summary>
        /// 按文件当前内容重新计算并保存hash
        /// </summary>
        /// <returns>是否保存成功</returns>
        public bool UpdateHash()
        {
            // Hashes the file as it is on disk now, without parsing, so hand edits made since the
            // last hash become accepted.
            return Seal(Text());
        }

        private string HashFile => fullFileName + ".hash";

        private bool Save()
        {
            // Comments, blank lines and original spacing from a parsed file are not kept; output
            // is '[name]' then 'key=value' lines ending in Environment.NewLine.
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> section in sections)
            {
                builder.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> pair in section.Value)
                {
                    builder.AppendLine(pair.Key + "=" + pair.Value);
                }
            }
            string text = builder.ToString();
            File.WriteAllText(fullFileName, text);
            // Hashing the same string that was just written lets the next Open match it.
            return Seal(text);
        }

        private bool Seal(string text)
        {
            // Overwrites any earlier hash; reports true unless WriteAllText throws.
            File.WriteAllText(HashFile, Hash(text));
            return true;
        }

        private string Text()
        {
            return File.Exists(fullFileName) ? File.ReadAllText(fullFileName) : string.Empty;
        }

        private string Hash(string text)
        {
            // HMAC-SHA256 gives 32 bytes, so the stored text is a 44-character Base64 string.
            return Convert.ToBase64String(HMACSHA256.HashData(entropy, Encoding.UTF8.GetBytes(text)));
        }

        private List<KeyValuePair<string, string>> Section(string section, bool add)
        {
            int index = IndexOf(sections, section);
            if (index >= 0)
            {
                return sections[index].Value;
            }
            if (!add)
            {
                return null;
            }
            // New sections go to the end, so they are written after all existing ones.
            sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, new List<KeyValuePair<string, string>>()));
            return sections[sections.Count - 1].Value;
        }

        private static int IndexOf<T>(List<KeyValuePair<string, T>> list, string name)
        {
            // Ordinal, case-insensitive comparison; -1 when absent, which callers test for.
            return list.FindIndex(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
