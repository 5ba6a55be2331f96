/*
 * Loads settings for up to five programmable function keys from two INI files and writes their
 * values into EC RAM through a WMI helper. The constructor fills each ProgramKey from SysInfo.ini
 * (whether it is supported and its EC RAM offset) and from Setting.ini (its chosen value and
 * program path), then picks the shared App.Wmi helper or creates its own. ApplyProgramKeySettings
 * pushes every eligible key through SetProgramKeyToEC, which also saves the value and path back to
 * Setting.ini. GetProgramKeyFromEc reads a key's current value from the EC into its object.
 */
using Tablet_manager;

namespace Tablet_Manager
{
    #region ProgramKey 程式按鍵管理
    public class ProgramKeyManager
    {
        public enum enum_ProgramKey : byte
        {
            Disable = 0x00,
            TriggerBarcodeScanner = 0x01,
            ScanCode_F14 = 0x02,
            ScanCode_F15 = 0x03,
            ScanCode_F16 = 0x04,
            CtrlAltDel = 0x05,
            ToggleSilenceMode = 0x06,
            RotationLock = 0x07,
            WindowsKey = 0x08,
            VolumeUp = 0x09,
            VolumeDown = 0x0A,
            BrightnessUp = 0x0B,
            BrightnessDown = 0x0C,
            LaunchProgram1 = 0x0D,
            LaunchProgram2 = 0x0E,
            LaunchProgram3 = 0x0F,
            EnableTouchMode = 0x10
        }

        /// <summary>
        /// Holds one key's state; name is also the INI key under every section, so it must match
        /// the Fn1 to Fn5 entries in both files.
        /// </summary>
        public class ProgramKey
        {
            public bool isSupported= false;
            public byte EcRamOffset = 0;
            public string name = "";
            public byte EcRamValue = 0x1;
            public string UserProgram = "C:\\";

            public ProgramKey(string _name)
            {
                name = _name;
            }
        }

        #region Initialize
        /// <summary>
        /// Shared by the set and get methods; it is assigned after GetSettingsFromIni runs, which
        /// works because that method does not use it.
        /// </summary>
        private WmiHelper wmiHelper;

        public ProgramKey Fn1 = new ProgramKey("Fn1");
        public ProgramKey Fn2 = new ProgramKey("Fn2");
        public ProgramKey Fn3 = new ProgramKey("Fn3");
        public ProgramKey Fn4 = new ProgramKey("Fn4");
        public ProgramKey Fn5 = new ProgramKey("Fn5");

        /// <summary>
        /// This field initializer runs before the constructor body, so SettingIni is ready when
        /// GetSettingsFromIni reads from it.
        /// </summary>
        public IniFile SettingIni = new IniFile("Setting.ini");

        public ProgramKeyManager()
        {
            // Settings load first, so a later SetProgramKeyToEC writes the INI values unless the
            // caller has changed the fields in between.
            GetSettingsFromIni();
            if (App.Wmi != null)
            {
                wmiHelper = App.Wmi;
            }
            else
            {
                wmiHelper = new WmiHelper();
            }
        }

        private void GetSettingsFromIni()
        {

            // Model-specific data such as support flags and offsets come from SysInfo.ini. User
            // choices come from Setting.ini, the only file this class writes back to.
            IniFile SysInfo = new IniFile("SysInfo.ini");
            // 各型號 Program Key Offset 設定
            byte.TryParse(SysInfo.Read("ProgramKey_Offset", "Fn1", "223"), out Fn1.EcRamOffset);
            // TryParse always assigns its out field, so text that does not parse as a byte in the
            // range 0 to 255 leaves the offset at 0. An offset of 0 makes the key skip every EC
            // write.
            byte.TryParse(SysInfo.Read("ProgramKey_Offset", "Fn2", "239"), out Fn2.EcRamOffset);
            byte.TryParse(SysInfo.Read("ProgramKey_Offset", "Fn3", "0"), out Fn3.EcRamOffset);
            byte.TryParse(SysInfo.Read("ProgramKey_Offset", "Fn4", "0"), out Fn4.EcRamOffset);
            byte.TryParse(SysInfo.Read("ProgramKey_Offset", "Fn5", "0"), out Fn5.EcRamOffset);

            // Text that does not parse as a boolean sets isSupported to false.
            bool.TryParse(SysInfo.Read("ProgramKey_Supported", "Fn1", "true"), out Fn1.isSupported);
            bool.TryParse(SysInfo.Read("ProgramKey_Supported", "Fn2", "true"), out Fn2.isSupported);
            bool.TryParse(SysInfo.Read("ProgramKey_Supported", "Fn3", "false"), out Fn3.isSupported);
            bool.TryParse(SysInfo.Read("ProgramKey_Supported", "Fn4", "false"), out Fn4.isSupported);
            bool.TryParse(SysInfo.Read("ProgramKey_Supported", "Fn5", "false"), out Fn5.isSupported);

            // 介面設定檔，首次執行，以預設值 Fn1 = 2 , Fn2 = 2, 其他請如未知
            byte.TryParse(SettingIni.Read("ProgramKey_Value", "Fn1", "2"), out Fn1.EcRamValue);
            byte.TryParse(SettingIni.Read("ProgramKey_Value", "Fn2", "2"), out Fn2.EcRamValue);
            // With empty fallback text the parse fails, so Fn3 to Fn5 get an EcRamValue of 0, not
            // the field's initial 0x1.
            byte.TryParse(SettingIni.Read("ProgramKey_Value", "Fn3", ""), out Fn3.EcRamValue);
            byte.TryParse(SettingIni.Read("ProgramKey_Value", "Fn4", ""), out Fn4.EcRamValue);
            byte.TryParse(SettingIni.Read("ProgramKey_Value", "Fn5", ""), out Fn5.EcRamValue);

            // 介面設定檔，首次執行，以預設值 留空
            Fn1.UserProgram = SettingIni.Read("ProgramKey_Path", "Fn1", "");
            Fn2.UserProgram = SettingIni.Read("ProgramKey_Path", "Fn2", "");
            Fn3.UserProgram = SettingIni.Read("ProgramKey_Path", "Fn3", "");
            Fn4.UserProgram = SettingIni.Read("ProgramKey_Path", "Fn4", "");
            Fn5.UserProgram = SettingIni.Read("ProgramKey_Path", "Fn5", "");

        }
        #endregion

        #region Get/Set
        /// <summary>
        /// True when every supported key with an offset is written.
        /// </summary>
        public bool ApplyProgramKeySettings()
        {
            bool result = true;

                // The &= operator evaluates both sides, so each remaining key is still written
                // after an earlier failure. For example, if Fn1 fails and Fn2 succeeds, the result
                // is false and Fn2 is still written. When no key qualifies, the method returns
                // true.
                if (Fn1.isSupported && Fn1.EcRamOffset != 0x00) result &= SetProgramKeyToEC(Fn1);
                if (Fn2.isSupported && Fn2.EcRamOffset != 0x00) result &= SetProgramKeyToEC(Fn2);
                if (Fn3.isSupported && Fn3.EcRamOffset != 0x00) result &= SetProgramKeyToEC(Fn3);
                if (Fn4.isSupported && Fn4.EcRamOffset != 0x00) result &= SetProgramKeyToEC(Fn4);
                if (Fn5.isSupported && Fn5.EcRamOffset != 0x00) result &= SetProgramKeyToEC(Fn5);

            return result;
        }

        /// <summary>
        /// Writes one key's value to its EC RAM offset and, if that call does not throw, saves the
        /// value and path to Setting.ini. The INI is updated even when Set_Data returns false.
        /// </summary>
        public bool SetProgramKeyToEC(ProgramKey programKey)
        {
            bool result = false;

            if ((programKey.isSupported == true) && (programKey.EcRamOffset != 0x00)) // Offset 重複寫入 0x53, 0x63, 0x73 有機會導致Reboot fail, 風扇無法降下來、不耐操的軟體 or 硬體會導致按鍵失效
            {
                try
                {
                    // Any exception from the EC write or the INI writes is swallowed, and the
                    // result keeps whatever Set_Data already returned.
                    result = wmiHelper.Set_Data(programKey.EcRamOffset, programKey.EcRamValue);
                    SettingIni.Write("ProgramKey_Value", programKey.name, programKey.EcRamValue.ToString());
                    SettingIni.Write("ProgramKey_Path", programKey.name, programKey.UserProgram);
                }
                catch
                {
                    // ignored
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the setter, this does not check for a zero offset, and it does not save the value
        /// read to Setting.ini. The value lands directly in the key's EcRamValue field.
        /// </summary>
        public bool GetProgramKeyFromEc(ProgramKey programKey)
        {
            bool result = false;

            if (programKey.isSupported == true)
            {
                try
                {
                    result = wmiHelper.Get_Data(programKey.EcRamOffset, out programKey.EcRamValue);
                }
                catch
                {
                    // ignored
                }
            }
            return result;
        }
        #endregion
    }
    #endregion
}
