/*
 * Shows the product model, BIOS version, EC version and serial number. SystemInfo queries WMI in
 * the local root\CIMV2 namespace once in UpdateCache, keeps the first result of each query and
 * decides ModelSupport from the BIOS version. The getters only return the cached strings, so
 * UpdateCache must run before the page is built, or they return null.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Tablet_manager
{
    public partial class Page_SystemInfo : Page
    {
        public Page_SystemInfo()
        {
            InitializeComponent();
            TextBlock_ProductName.Text = SystemInfo.GetProductModel();
            TextBlock_BiosVersion.Text = SystemInfo.GetBiosVersion();
            // Trims the EC version to at most three characters after its first dot, for example
            // "12.345.6" becomes "12.345". A string of three or fewer characters, or one with no
            // dot after the first character, is shown unchanged.
            TextBlock_EcVersion.Text = ((App.Wmi.ECVersion).Length > 3 && App.Wmi.ECVersion.IndexOf('.') > 0) ? App.Wmi.ECVersion.Substring(0, Math.Min(App.Wmi.ECVersion.IndexOf('.') + 4, App.Wmi.ECVersion.Length)) : App.Wmi.ECVersion;
            TextBlock_SN.Text = SystemInfo.GetSerialNumber();
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The local-machine WMI namespace used by all three queries.
        /// </summary>
        private static readonly ManagementScope scope = new ManagementScope(@"\\.\root\CIMV2");
        public static bool ModelSupport = false;
        /// <summary>
        /// These stay null until UpdateCache runs. After an error they hold empty strings.
        /// </summary>
        private static string cachedProductModel;
        private static string cachedBiosVersion;
        private static string cachedSerialNumber;

        /// <summary>
        /// Refreshes all cached values and ModelSupport. On any exception the three strings are
        /// reset to empty, but ModelSupport keeps whatever value it had when the error occurred.
        /// </summary>
        public static void UpdateCache()
        {
            try
            {
                // ModelSupport requires the BIOS version to contain this ini value, which must not
                // be empty.
                string keyString = App.SysIni.Read("System", "ModelName", "");
                using (var searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT Model FROM Win32_ComputerSystem")))
                {
                    foreach (var obj in searcher.Get())
                    {
                        // Only the first returned object is read. A missing property is stored as
                        // an empty string rather than null.
                        cachedProductModel = obj["Model"]?.ToString() ?? string.Empty;
                        break;
                    }
                }

                using (var searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT SMBIOSBIOSVersion FROM Win32_BIOS")))
                {
                    foreach (var obj in searcher.Get())
                    {
                        cachedBiosVersion = obj["SMBIOSBIOSVersion"]?.ToString() ?? string.Empty;
                        break;
                    }
                }

                //Check if support this app.
                if (keyString != "" && cachedBiosVersion.Contains(keyString))
                {
                    ModelSupport = true;
                }
                else
                {
                    ModelSupport = false;
                }

                using (var searcher = new ManagementObjectSearcher(scope, new SelectQuery("SELECT SerialNumber FROM Win32_BaseBoard")))
                {
                    foreach (var obj in searcher.Get())
                    {
                        cachedSerialNumber = obj["SerialNumber"]?.ToString() ?? string.Empty;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // 記錄錯誤或重設快取
                Console.WriteLine("更新系統資訊快取時發生錯誤: " + ex.Message);
                ResetCache();
            }
        }

        private static void ResetCache()
        {
            cachedProductModel = string.Empty;
            cachedBiosVersion = string.Empty;
            cachedSerialNumber = string.Empty;
        }

        /// <summary>
        /// Returns the cached value without querying WMI.
        /// </summary>
        public static string GetProductModel()
        {
            return cachedProductModel;
        }

        public static string GetBiosVersion()
        {
            return cachedBiosVersion;
        }

        public static string GetSerialNumber()
        {
            return cachedSerialNumber;
        }

        public static bool GetModelSupport()
        {
            return ModelSupport;
        }
    }
}
