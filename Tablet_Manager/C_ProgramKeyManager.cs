/*
 * Holds the five programmable keys (Fn1 to Fn5) as shared static objects and moves their settings
 * between the ini files and the EC. GetSettingsFromIni fills each key's EC offset and supported
 * flag from SysIni, and its chosen function and program path from SettingIni.
 * ApplyProgramKeySettings then writes every active key to the EC through SetProgramKeyToEC, which
 * also saves the value and path back to SettingIni. A key is active only when it is supported and
 * its offset is nonzero. Callers edit the same Fn objects between the load and the apply, so the
 * order is load, edit, apply.
 */
namespace Tablet_manager
{
    public static class C_ProgramKeyManager
    {
        /// <summary>
        /// The numeric values are the raw bytes written to a key's EC RAM cell; the page's
        /// enum_Function uses the same numbers for the same functions.
        /// </summary>
        public enum enum_ProgramKey : byte
        {
            Disable = 0,
            TriggerBarcodeScanner = 1,
            ScanCode_F14 = 2,
            ScanCode_F15 = 3,
            ScanCode_F16 = 4,
            CtrlAltDel = 5,
            ToggleSilenceMode = 6,
            RotationLock = 7,
            WindowsKey = 8,
            VolumeUp = 9,
            VolumeDown = 10,
            BrightnessUp = 11,
            BrightnessDown = 12,
            LaunchProgram1 = 13,
            LaunchProgram2 = 14,
            LaunchProgram3 = 15,
            EnableTouchMode = 16,
        }

        /// <summary>
        /// Mutable per-key record shared by reference with the page. It is refilled in place by
        /// GetSettingsFromIni and read by the apply methods.
        /// </summary>
        public class ProgramKey
        {
            public string name = "";
            public bool isSupported = false;
            /// <summary>
            /// Zero marks a key with no EC location; both the apply and enable checks treat such a
            /// key as inactive even when isSupported is true.
            /// </summary>
            public byte EcRamOffset = 0;
            public byte EcRamValue = (byte)enum_ProgramKey.TriggerBarcodeScanner;
            public string UserProgram = @"C:\";
            public ProgramKey(string _name)
            {
                name = _name;
            }
        }

        public static ProgramKey Fn1 = new ProgramKey("Fn1");
        public static ProgramKey Fn2 = new ProgramKey("Fn2");
        public static ProgramKey Fn3 = new ProgramKey("Fn3");
        public static ProgramKey Fn4 = new ProgramKey("Fn4");
        public static ProgramKey Fn5 = new ProgramKey("Fn5");

        /// <summary>
        /// Every TryParse writes straight into a key field, and a failed parse leaves it at
        /// default, so a bad offset becomes 0 (key inactive) and a bad flag becomes false. Offsets
        /// and flags come from SysIni; values and paths come from SettingIni.
        /// </summary>
        public static void GetSettingsFromIni()
        {
            // 设置 EC RAM Offset
            byte.TryParse(App.SysIni.Read("ProgramKey_Offset", "Fn1", "223"), out Fn1.EcRamOffset);
            byte.TryParse(App.SysIni.Read("ProgramKey_Offset", "Fn2", "239"), out Fn2.EcRamOffset);
            byte.TryParse(App.SysIni.Read("ProgramKey_Offset", "Fn3", "0"), out Fn3.EcRamOffset);
            byte.TryParse(App.SysIni.Read("ProgramKey_Offset", "Fn4", "0"), out Fn4.EcRamOffset);
            byte.TryParse(App.SysIni.Read("ProgramKey_Offset", "Fn5", "0"), out Fn5.EcRamOffset);

            // 设置是否支持列表
            bool.TryParse(App.SysIni.Read("ProgramKey_Supported", "Fn1", "true"), out Fn1.isSupported);
            bool.TryParse(App.SysIni.Read("ProgramKey_Supported", "Fn2", "true"), out Fn2.isSupported);
            bool.TryParse(App.SysIni.Read("ProgramKey_Supported", "Fn3", "false"), out Fn3.isSupported);
            bool.TryParse(App.SysIni.Read("ProgramKey_Supported", "Fn4", "false"), out Fn4.isSupported);
            bool.TryParse(App.SysIni.Read("ProgramKey_Supported", "Fn5", "false"), out Fn5.isSupported);

            // These ini defaults of 0 (Disable) and an empty path replace the field initializers
            // whenever the settings are loaded.
            byte.TryParse(App.SettingIni.Read("ProgramKey_Value", "Fn1", "0"), out Fn1.EcRamValue);
            byte.TryParse(App.SettingIni.Read("ProgramKey_Value", "Fn2", "0"), out Fn2.EcRamValue);
            byte.TryParse(App.SettingIni.Read("ProgramKey_Value", "Fn3", "0"), out Fn3.EcRamValue);
            byte.TryParse(App.SettingIni.Read("ProgramKey_Value", "Fn4", "0"), out Fn4.EcRamValue);
            byte.TryParse(App.SettingIni.Read("ProgramKey_Value", "Fn5", "0"), out Fn5.EcRamValue);

            //自定义程序
            Fn1.UserProgram = App.SettingIni.Read("ProgramKey_Path", "Fn1", "");
            Fn2.UserProgram = App.SettingIni.Read("ProgramKey_Path", "Fn2", "");
            Fn3.UserProgram = App.SettingIni.Read("ProgramKey_Path", "Fn3", "");
            Fn4.UserProgram = App.SettingIni.Read("ProgramKey_Path", "Fn4", "");
            Fn5.UserProgram = App.SettingIni.Read("ProgramKey_Path", "Fn5", "");
        }

        /// <summary>
        /// Returns true only when at least one key is active and every write to an active key
        /// succeeded; with no active keys it returns false even though nothing failed.
        /// </summary>
        public static bool ApplyProgramKeySettings()
        {
            bool isOK = true;
            bool supported = false;

            // 處理 Fn 鍵設定
            var ProgramKeys = new ProgramKey[] { Fn1, Fn2, Fn3, Fn4, Fn5 };

            foreach (var programkey in ProgramKeys)
            {
                if (programkey.isSupported && programkey.EcRamOffset != 0)
                {
                    supported = true;
                    // Using &= means a failure on one key does not stop the writes to the keys
                    // after it.
                    isOK &= SetProgramKeyToEC(programkey);
                }
            }

            // Example: Fn1 writes fine and Fn2 fails, so the result is false; with Fn1 and Fn2
            // both unsupported, supported stays false.
            return supported && isOK;

        }

        /// <summary>
        /// Writes one key's value to its EC offset, then saves the value and program path to
        /// SettingIni. Any exception is swallowed and reported as false.
        /// </summary>
        public static bool SetProgramKeyToEC(ProgramKey programKey)
        {
            bool isOK = false;
            if (programKey.isSupported && programKey.EcRamOffset != 0)
            {
                try
                {
                    isOK = App.Wmi.Set_Data(programKey.EcRamOffset, programKey.EcRamValue);
                    // The ini writes run whenever Set_Data returns without throwing, whatever it
                    // returned; an exception skips both writes.
                    App.SettingIni.Write("ProgramKey_Value", programKey.name, programKey.EcRamValue.ToString());
                    App.SettingIni.Write("ProgramKey_Path", programKey.name, programKey.UserProgram);
                }
                catch { }
            }
            return isOK;
        }

        /// <summary>
        /// Reads the key's current value from the EC straight into EcRamValue through the out
        /// argument. This checks only isSupported, not the offset.
        /// </summary>
        public static bool GetProgramKeyFromEc(ProgramKey programKey)
        {
            bool isOK = false;

            if (programKey.isSupported)
            {
                try
                {
                    isOK = App.Wmi.Get_Data(programKey.EcRamOffset, out programKey.EcRamValue);
                }
                catch { }
            }

            return isOK;
        }
    }

}
