/*
 * Finds another running copy of this same executable and brings its window to the front through
 * User32.dll calls. ShowOldWnd and Exist store the window title and the found Process in static
 * fields, which ShowOld and the title fallback in HandleRunningInstance later read, so Exist has
 * to run before ShowOld. IsMutextExist is a separate check based on a named mutex.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
namespace ZalneNex.Utility
{
    public class AppSingle
    {
        const int SW_SHOWNORMAL = 1;
        const int SW_MAXIMIZE = 3;
        const int SW_MINIMIZE = 6;
        public const int AW_BLEND = 0x00080000;

        /// <summary>
        /// Title that FindWindow looks for when the other process reports no main window handle.
        /// </summary>
        static string m_strWndName = "";
        static Process m_instance;

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool AnimateWindow(IntPtr hwnd, int dwTime, int dwFlags);
        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 获得运行实例
        /// </summary>
        public static Process GetRunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            //遍历与当前进程名称相同的进程列表
            Console.WriteLine("new start-----------------");
            Console.WriteLine("process name: " + current.ProcessName);
            foreach (Process process in processes)
            {

                Console.WriteLine("location:" + Assembly.GetExecutingAssembly().Location);
                Console.WriteLine("ID1:" + process.Id.ToString() + " ID2:" + current.Id + "   current model name " + current.MainModule.FileName);
                //如果进程不是当前进程且进程的可执行文件完全匹配
                if (process.Id != current.Id)
                    if (process.MainModule.FileName == current.MainModule.FileName)
                    {
                        //返回另一个实例
                        return process;

                    }
            }
            //不存在另一个实例
            return null;
        }

        /// <summary>
        /// 显示运行实例
        /// </summary>
        /// <param name="instance"></param>
        public static void HandleRunningInstance(Process instance)
        {
            // MainWindowHandle is zero when the process has no main window the system can find, so
            // the window is then looked up by its stored title.
            if (instance.MainWindowHandle.ToInt32() != 0)
            {

                ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
                SetForegroundWindow(instance.MainWindowHandle);
            }
            else
            {
                // A null class name matches any top-level window with exactly this title. If none
                // exists, FindWindow returns zero and the two calls after it act on no window.
                IntPtr hwnd = FindWindow(null, m_strWndName);
                ShowWindowAsync(hwnd, SW_SHOWNORMAL);
                SetForegroundWindow(hwnd);
            }
        }
        public static bool ShowOldWnd(string strWndName)
        {
            m_strWndName = strWndName;
            m_instance = GetRunningInstance();

            if (m_instance == null)
                return false;
            HandleRunningInstance(m_instance);

            return true;
        }
        public static bool Exist(string strWndName)
        {
            m_strWndName = strWndName;
            m_instance = GetRunningInstance();

            if (m_instance == null)
                return false;

            return true;
        }
        public static void ShowOld()
        {
            // Acts on the process found by the last Exist or ShowOldWnd call.
            HandleRunningInstance(m_instance);
        }
        public static void Show(IntPtr hwnd, FormWindowState state)
        {
            // Normal and Maximized map to their show commands, and every other state, meaning
            // Minimized, minimizes the window.
            if (state == FormWindowState.Normal)
                ShowWindowAsync(hwnd, SW_SHOWNORMAL);

            else if (state == FormWindowState.Maximized)
                ShowWindowAsync(hwnd, SW_MAXIMIZE);
            else
                ShowWindowAsync(hwnd, SW_MINIMIZE);


            SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Returns true when the named mutex already existed; in that case the Mutex holds a handle
        /// to it but does not own it. If this call created it, ownership is released at once and
        /// false is returned. The object handed back through ref still keeps the name alive for as
        /// long as the caller holds it.
        /// </summary>
        public static bool IsMutextExist(ref Mutex mutex, string strMutexName)
        {
            bool bCreatedNew;
            mutex = new Mutex(true, strMutexName, out bCreatedNew);
            if (bCreatedNew == false)
            {
                return true;
            }
            else
            {
                mutex.ReleaseMutex();
                return false;
            }
        }

    }
}
