/*
 * Exports and imports the whole SettingIni file (Setting.ini in the application folder) as a
 * single file. After an import it reloads and re-applies the battery, programmable key, touch and
 * fan settings from the ini files.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Tablet_manager
{
    public partial class Page_Setting : Page
    {
        public Page_Setting()
        {
            InitializeComponent();
        }

        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "INI Files (*.ini)|*.ini",
                DefaultExt = ".ini",
                FileName = "Tablet_manager settings.ini",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                string source = AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";
                // Overwrites any existing file at the chosen path.
                File.Copy(source, saveFileDialog.FileName, true);
            }
        }

        /// <summary>
        /// The re-apply steps run whether or not a file was chosen, so cancelling the dialog
        /// re-applies the current Setting.ini.
        /// </summary>
        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "INI Files (*.ini)|*.ini",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
            };
            if (openFileDialog.ShowDialog() == true)
            {
                File.Copy(openFileDialog.FileName, AppDomain.CurrentDomain.BaseDirectory + "Setting.ini", true);
            }

            //Re-apply settings
            BatteryInfo.GetSettingsFromIni();
            //Re-apply complete settings.
            if (BatteryInfo.EcRamOffset == 0xEE)
            {
                // The battery offset read from SysIni selects the apply method: 0xEE takes a limit
                // with a zero recharge offset, and 0xD7 takes the limit alone. Any other offset
                // applies nothing.
                BatteryInfo.ApplyBatteryChargingSettings_0xEE(
                    (BatteryInfo.enum_BatteryUpperLimit)BatteryInfo.Limit,
                    BatteryInfo.enum_RechargeOffset.Offset_0
                );
            }
            else if (BatteryInfo.EcRamOffset == 0xD7)
            {
                BatteryInfo.ApplyBatteryChargingSettings(
                    BatteryInfo.Limit
                );
            }

            // The keys must be reloaded before applying, because ApplyProgramKeySettings writes
            // whatever the shared key objects hold.
            C_ProgramKeyManager.GetSettingsFromIni();
            C_ProgramKeyManager.ApplyProgramKeySettings();

            // Init runs before the settings read from the ini are applied.
            C_TouchMode.Init();
            C_TouchMode.ApplyTouchSettings(C_TouchMode.GetSettingsFromIni());

            bool b;
            // Fan control is started only when SysIni explicitly marks Fan1 as supported; a
            // missing or unparsable entry counts as unsupported.
            if (bool.TryParse(App.SysIni.Read("FanControl_Supported", "Fan1", "false"), out b) && b)
            {
                FanControl.init();
            }
        }
    }
}
