/*
 * Static helpers for string values under HKEY_LOCAL_MACHINE\SOFTWARE and for entries in the
 * Windows Run key, which lists programs started at logon. Writes and deletes open keys for writing
 * under HKEY_LOCAL_MACHINE, which normally needs administrator rights; reads open them read-only.
 * The readers treat a value that is not a string the same as a missing one.
 */
using System;
using Microsoft.Win32;

namespace ZalneNex.Utility
{
    ///<summary>
    /// 注册表操作类.
    ///</summary>
    public class Regs
    {
        ///<summary>
        /// 写单一注册表项.
        ///</summary>
        public static void WriteItem(string strSubKey, string strName, string strValue)
        {

            RegistryKey software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            // CreateSubKey opens the subkey if it exists. Otherwise it creates the subkey,
            // including any missing parents in a nested path.
            RegistryKey aimdir = software.CreateSubKey(strSubKey);
            aimdir.SetValue(strName, strValue);
            aimdir.Close();
            software.Close();
        }
        ///<summary>
        /// 判断单一注册表项是否存在.
        ///</summary>
        public static bool IsItemExist(string strSubKey, string strName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + strSubKey);
            if (key == null)
            {
                return false;
            }

            // A DWORD or binary value under the name makes the as cast return null, so that value
            // counts as absent.
            string strValue = key.GetValue(strName) as string;
            if (strValue == null)
            {
                return false;
            }

            return true;
        }
        ///<summary>
        /// 读单一注册表项.
        ///</summary>
        public static bool ReadItem(string strSubKey, string strName, ref string strValue)
        {

            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + strSubKey);
            if (key == null)
            {
                return false;
            }

            String TmpValue = key.GetValue(strName) as String;
            if (TmpValue == null)
            {

                return false;
            }

            // strValue changes only on success; on any false return it keeps the caller's value.
            strValue = TmpValue;

            return true;
        }
        ///<summary>
        /// 删除单一注册表项.
        ///目标主键不存在返回false
        ///</summary>
        public static bool DeleteItem(string strSubKey, string strName)
        {

            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + strSubKey, true);
            if (key == null)
            {
                return false;
            }

            // Checking first avoids DeleteValue, which throws when the name does not exist, and
            // lets a missing name return false.
            if (key.GetValue(strName) == null)
            {
                key.Close();
                return false;
            }

            key.DeleteValue(strName);
            key.Close();

            return true;

        }
        ///<summary>
        /// 删除指定的主键树.
        ///</summary>
        public static bool DeleteKey(string strSubKey)
        {
            RegistryKey software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            if (software == null)
            {
                return false;
            }
            // DeleteSubKeyTree removes the key with all of its child keys.
            RegistryKey AimKey = software.OpenSubKey(strSubKey);
            if (AimKey == null)
            {
                software.Close();
                return false;
            }
            AimKey.Close();
            software.DeleteSubKeyTree(strSubKey);
            software.Close();
            return true;
        }
        ///<summary>
        /// 设置运行项.
        ///</summary>
        public static void WriteRunItem(string strName, string strValue)
        {

            // Each value under this key names an entry that the system starts at user logon, with
            // the value holding its command line.
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\RUN", true);
            if (runKey == null)
            {
                return;
            }

            runKey.SetValue(strName, strValue);

        }
        ///<summary>
        /// 删除运行项.
        ///</summary>
        public static void DeleteRunItem(string strName)
        {

            RegistryKey runKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\RUN", true);
            if (runKey == null)
            {
                return;
            }
            // Deleting only a value that exists keeps DeleteValue from throwing on a missing name.
            if (runKey.GetValue(strName) != null)
            {
                runKey.DeleteValue(strName);
            }

        }
        ///<summary>
        /// 判断运行项是否存在.存在返回对应路径.
        ///</summary>
        public static string ReadRunItem(string strName)
        {

            RegistryKey runKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\RUN");
            if (runKey == null)
            {
                return "";
            }

            // The empty string covers a missing key as well as a missing or non-string value.
            string TmpValue = runKey.GetValue(strName) as string;
            if (TmpValue == null)
            {
                TmpValue = "";
            }
            return TmpValue;

        }
    }
}
