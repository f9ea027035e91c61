/*
 * Static helpers report the running WinForms executable's folder and path, and CreateDir creates a
 * directory by recursing up to the nearest existing ancestor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace ZalneNex.Utility
{
    public class App
    {
        /// <summary>
        /// 获取应用程序上级目录的名称
        /// </summary>
        public static string GetAppParentPath()
        {
            // Returns only the last folder name; for example, a StartupPath of C:\Apps\Tool gives
            // "Tool".
            string[] ipath = Application.StartupPath.Split('\\');//将当前路径以"\\"分割
            return ipath[ipath.Length - 1];
        }
        /// <summary>
        /// 获取应用程序上级目录的完整路径
        /// </summary>
        public static string GetAppParentFullPath()
        {
            return Application.StartupPath;
        }
        public static string GetAppFullPath()
        {
            return Application.ExecutablePath;

        }
        public static string GetAppName()
        {
            // For C:\Apps\Tool\run.exe this returns run.exe.
            return Application.ExecutablePath.Substring(Application.ExecutablePath.LastIndexOf('\\') + 1);
        }
        public void CreateDir(string strDir)
        {
            if (Directory.Exists(strDir))
                return;
            // Drops the last segment, so creating C:\a\b\c when only C:\a exists first creates
            // C:\a\b. A path with no backslash makes LastIndexOf return -1, and Remove then
            // throws.
            string pathdir = strDir.Remove(strDir.LastIndexOf('\\'));
            if (!Directory.Exists(pathdir))
                CreateDir(pathdir);
            Directory.CreateDirectory(strDir);
        }
    }
}
