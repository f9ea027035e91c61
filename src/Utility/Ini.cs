/*
 * Reads and writes an INI file at a chosen path through the Win32 profile functions imported from
 * kernel32. Each call passes the stored path straight to the system, which creates the file,
 * section or key on a write and returns the given default on a missing read.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZalneNex.Utility
{
    public class Ini
    {
        
        /// <summary>
        /// WritePrivateProfileString returns nonzero on success and zero on failure.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //下面是Ini类实现
        private string path;
        public Ini(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// INI文件路径.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }


        /// <summary>
        /// 文件的文件夹.
        /// 默认当前文件夹
        /// </summary>
        public static string IniAppPath()
        {
            // Joining this base directory with a file name gives the profile functions a full
            // path; they resolve a bare file name against the Windows directory.
            return AppDomain.CurrentDomain.BaseDirectory; 
        }

        
         /// <summary>
         /// 写INI文件.如果节点不存在则自动创建
         /// </summary>
         /// <param name="Section">段落</param>
         /// <param name="Key">键</param>
         /// <param name="Value">值</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        /// <summary>
        /// 读取INI文件.
        /// </summary>
        /// <param name="Section">段落</param>
        /// <param name="Key">键</param>
        /// <returns>返回值.或者空字符串</returns>
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than the 255-character buffer are cut short, and a missing section or
            // key yields the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();

        }

        /// <summary>
        /// 写整数值,如果节点不存在则自动创建; 
        /// </summary>
        /// <param name="val">值</param>
        /// <param name="Section">段落</param>
        /// <param name="key">键</param>
        /// <returns>成功true,否则false</returns>
        public long IniWriteInt(int val, string Section, string key)
        {
            // The Win32 int result is widened to long: nonzero on success, zero on failure.
            return WritePrivateProfileString(Section, key, val.ToString(), path);
        }
        /// <summary>
        /// 读整数值,如果节点不存在则返回0
        /// </summary>
        /// <param name="section">段落</param>
        /// <param name="key">键</param>
        /// <returns>返回的整数值,没有则返回0</returns>
        public int IniReadInt(string section, string key)
        {
            // A missing section or key gives 0, the same result as a stored 0.
            return GetPrivateProfileInt(section, key, 0, path);
        }
    }
}
