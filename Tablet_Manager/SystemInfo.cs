/*
 * Runs WMI queries once, at construction, to cache the computer model, the BIOS version and the
 * baseboard serial number. The getters return those cached strings without querying again. It also
 * sets ModelSupport by checking whether the BIOS version contains the ModelName entry from
 * SysInfo.ini.
 */
using System;
using System.Management;

namespace Tablet_Manager
{
    public class SystemInfo
    {
        private readonly ManagementScope scope;
        private string cachedProductModel;
        private string cachedBiosVersion;
        private string cachedSerialNumber;

        public bool ModelSupport = false;

        public SystemInfo()
        {
            // Targets the local machine's root\CIMV2 namespace, which holds the three Win32
            // classes queried below.
            scope = new ManagementScope(@"\\.\root\CIMV2");
            UpdateCache();
        }

        /// <summary>
        /// Each query keeps only the first returned object, taking one property and using an empty
        /// string when that property is null.
        /// </summary>
        private void UpdateCache()
        {
            try
            {
                IniFile SysInfo = new IniFile("SysInfo.ini");
                string ModelName = SysInfo.Read("System", "ModelName","");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT Model FROM Win32_ComputerSystem")))
                {
                    foreach (var o in searcher.Get())
                    {
                        var mo = (ManagementObject)o;
                        cachedProductModel = mo["Model"]?.ToString() ?? string.Empty;
                        break;
                    }
                }

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT SMBIOSBIOSVersion FROM Win32_BIOS")))
                {
                    foreach (var o in searcher.Get())
                    {
                        var mo = (ManagementObject)o;
                        cachedBiosVersion = mo["SMBIOSBIOSVersion"]?.ToString() ?? string.Empty;
                        break;
                    }
                }

                // Support is decided by a substring match on the BIOS version. An empty or missing
                // ModelName matches no machine.
                if (ModelName != "" && cachedBiosVersion.Contains(ModelName))
                {
                    ModelSupport = true;
                }
                else
                {
                    ModelSupport = false;
                }

                // An exception here comes after ModelSupport has been set, so the catch clears the
                // strings but leaves ModelSupport as it is.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT SerialNumber FROM Win32_BaseBoard")))
                {
                    foreach (var o in searcher.Get())
                    {
                        var mo = (ManagementObject)o;
                        cachedSerialNumber = mo["SerialNumber"]?.ToString() ?? string.Empty;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // 處理異常情況，初始化快取值為默認值
                Console.WriteLine("更新系統資訊快取時發生錯誤: " + ex.Message);
                // Every cached string becomes empty after any failure, so callers see empty text
                // rather than null.
                ResetCache();
            }
        }

        private void ResetCache()
        {
            cachedProductModel = string.Empty;
            cachedBiosVersion = string.Empty;
            cachedSerialNumber = string.Empty;
        }

        public string GetProductModel()
        {
            return cachedProductModel;
        }

        public string GetBiosVersion()
        {
            return cachedBiosVersion;
        }

        public string GetSerialNumber()
        {
            return cachedSerialNumber;
        }

        /// <summary>
        /// Returns the value fixed at construction; the BIOS version is not checked again.
        /// </summary>
        public bool GetModelSupport()
        {
            return ModelSupport;
        }
    }
}
