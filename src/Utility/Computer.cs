/*
 * Reads hardware identifiers through WMI: the processor id from Win32_Processor and the MAC of the
 * first IP-enabled adapter from Win32_NetworkAdapterConfiguration. Any failure returns an empty
 * string.
 */
using System.Management;

namespace ZalneNex.Utility
{
    public class Computer
    {
        //获取本机CPUID
        public static string GetCpuID()
        {
            try
            {
                string cpuInfo = "";//cpu序列号 
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();

                // With several processor instances, each pass overwrites cpuInfo, so the last one
                // wins. A null ProcessorId makes ToString throw, and the catch then returns an
                // empty string.
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
                return cpuInfo;
            }
            catch
            {
                return "";
            }
        }

        //获取本机MAC
        public static string GetMacAddress()
        {
            try
            {
                string mac = "";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc2 = mc.GetInstances();
                // Stops at the first IP-enabled adapter in WMI's enumeration order, and returns an
                // empty string if there is none.
                foreach (ManagementObject mo in moc2)
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        mac = mo["MacAddress"].ToString();
                        break;
                    }
                }

                return mac;
            }
            catch
            {
                return "";
            }
        }
    }
}
