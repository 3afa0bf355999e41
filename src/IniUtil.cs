/*
 * Static entry points for reading and writing values in a configuration file. Every public method
 * asks IniConfig.Instance for the IniFile matching the given path and entropy, returns false when
 * none comes back, and otherwise hands the section or key operation to that IniFile and returns
 * its result. The int and bool overloads convert to and from text and call the string overloads,
 * so all typed reads and writes go through the same string path. No state is kept here, and
 * exceptions from the lookup or the IniFile call reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace com.honeywell.usp.Fog.IniConfig
{
    public static class IniUtil
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def,
                                                          StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 获取ini配置文件中指定section中的key,如果key不存在则新建一个返回默认值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">返回值</param>
        /// <param name="defaultValue">默认值</param> 
        /// <returns>是否读取到key，false时已自动插入</returns>
        public static bool GetKey(string entropy, string fullFileName, string section, string key, ref string value, string defaultValue)
        {
            try
            {

                // Assigned before the lookup so the caller's variable holds defaultValue when no
                // IniFile is found and false is returned. Whether IniFile.GetKey overwrites it
                // when the key is absent is decided inside IniFile.
                value = defaultValue;
                // The entropy goes to GetIniFile together with the path. The same lookup and null
                // check open every method below.
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // Both the return value and the final contents of value come straight from
                // IniFile.GetKey.
                return file.GetKey(section, key, ref value);
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace. Callers
                // therefore see failures from GetIniFile or IniFile as if there were no catch, and
                // the same holds for every method below.
                throw;
            }
        }

        /// <summary>
        /// 指定int类型的值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">返回值</param>
        /// <param name="defaultValue">默认值</param> 
        /// <returns>是否读取到key，false时已自动插入，转化失败时值为0</returns>
        public static bool GetKey(string entropy, string fullFileName, string section, string key, ref int value, int defaultValue)
        {
            try
            {
                string _value = string.Empty;
                // The default travels as text. When no file is found, _value becomes
                // defaultValue.ToString(): for example, defaultValue 5 gives "5", which parses
                // back to 5, and the method returns false.
                bool result = GetKey(entropy, fullFileName, section, key, ref _value, defaultValue.ToString());
                // The parse result is ignored and value is always overwritten. A stored "12a" or
                // an empty string yields 0, while the return value still reports only whether the
                // key was read.
                int.TryParse(_value, out value);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 指定bool类型的值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">返回值</param>
        /// <param name="defaultValue">默认值</param> 
        /// <returns>是否读取到key，false时已自动插入，转化失败时值为false</returns>
        public static bool GetKey(string entropy, string fullFileName, string section, string key, ref bool value, bool defaultValue)
        {
            try
            {
                string _value = string.Empty;
                // bool.ToString produces "True" or "False", so the default is stored and compared
                // in that form.
                bool result = GetKey(entropy, fullFileName, section, key, ref _value, defaultValue.ToString());
                // bool.TryParse accepts "True" or "False" in any letter case. Text such as "1" or
                // "yes" fails to parse and leaves value false, even though the method may still
                // return true.
                bool.TryParse(_value, out value);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 更新加密值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <returns></returns>
        public static bool UpdateHash(string entropy, string fullFileName)
        {
            try
            {
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // What the hash covers and how it is recomputed is decided by IniFile.UpdateHash;
                // this method only locates the file and forwards.
                return file.UpdateHash();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 指定ini配置文件中指定section中的key，当指定的key不存在时会自动插入，若存在则更新值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">设置值</param>
        /// <returns>是否成功</returns>
        public static bool SetKey(string entropy, string fullFileName, string section, string key, string value)
        {
            try
            {
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // Whether the key is inserted or updated is handled inside IniFile.SetKey. A false
                // result can come either from the missing file above or from that call.
                return file.SetKey(section, key, value);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 指定ini配置文件中指定section中的key，当指定的key不存在时会自动插入，若存在则更新值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">设置值</param>
        /// <returns>是否成功</returns>
        public static bool SetKey(string entropy, string fullFileName, string section, string key, int value)
        {
            try
            {
                // Writes the number as its ToString text, which the int GetKey overload reads back
                // with int.TryParse. For example, 42 is stored as "42".
                return SetKey(entropy, fullFileName, section, key, value.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 指定ini配置文件中指定section中的key，当指定的key不存在时会自动插入，若存在则更新值
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <param name="value">设置值</param>
        /// <returns>是否成功</returns>
        public static bool SetKey(string entropy, string fullFileName, string section, string key, bool value)
        {
            try
            {
                // Stores "True" or "False", the same form the bool GetKey overload writes as a
                // default and parses back.
                return SetKey(entropy, fullFileName, section, key, value.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除ini配置文件中指定section中的key
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="key">key值</param>
        /// <returns>是否删除成功，true成功</returns>
        public static bool DeleteKey(string entropy, string fullFileName, string section, string key)
        {
            try
            {
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // A false result may mean either that no IniFile was returned or that
                // IniFile.DeleteKey reported failure. The caller cannot tell which from the return
                // value.
                return file.DeleteKey(section, key);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除ini配置文件中指定section
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <returns>是否成功删除section，true成功</returns>
        public static bool DeleteSection(string entropy, string fullFileName, string section)
        {
            try
            {
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // As with DeleteKey, false covers both a missing file and a failed deletion inside
                // IniFile.DeleteSection.
                return file.DeleteSection(section);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取指定section的所有值（key-value）集合
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="section">section值</param>
        /// <param name="keys">key-value集合</param>
        /// <returns>是否成功获取，true成功</returns>
        public static bool GetSection(string entropy, string fullFileName, string section,
                                      out List<KeyValuePair<string, string>> keys)
        {
            try
            {
                // Out parameters must be assigned on every path, so keys is null whenever no
                // IniFile is found. Callers should check the return value before enumerating keys.
                keys = null;
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // On this path, keys is whatever IniFile.GetSection assigns, including for a
                // section that does not exist.
                return file.GetSection(section, out keys);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取指定ini文件的所有section了及其各section下面的所有值（key-value）集合
        /// </summary>
        /// <param name="entropy">加密key</param>
        /// <param name="fullFileName">完整文件名</param>
        /// <param name="sections">所有section及其值的集合</param>
        /// <returns>是否成功获取，true成功</returns>
        public static bool GetSections(string entropy, string fullFileName,
                                       out List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections)
        {
            try
            {
                // Set to null for the same reason as keys in GetSection. A false return with no
                // IniFile found leaves sections null rather than empty.
                sections = null;
                IniFile file = IniConfig.Instance.GetIniFile(fullFileName, entropy);
                if (file == null)
                {
                    return false;
                }
                // Each entry pairs a section name with that section's key-value list, as filled in
                // by IniFile.GetSections.
                return file.GetSections(out sections);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
