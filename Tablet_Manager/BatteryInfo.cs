/*
 * Reads battery status through WMI and the EC access behind App.Wmi, and sets a charging limit in
 * one EC RAM byte whose layout depends on EcRamOffset. GetSettingsFromIni must run first: it loads
 * the offset and support flag from App.SysIni. For offset 0xEE it then loads a 1–3 limit level and
 * its display names; for 0xD7 it loads a 1–100 percentage and a name list from App.SettingIni.
 * ApplyBatteryChargingSettings_0xEE packs a level and recharge offset into the byte, while
 * ApplyBatteryChargingSettings writes a percentage. Both update Limit and the settings ini on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using static Tablet_manager.SystemInfo;

namespace Tablet_manager
{
    public static class BatteryInfo
    {
        public enum enum_BatteryUpperLimit
        {
            limit_0 = 0,
            limit_1 = 1,
            limit_2 = 2,
            limit_3 = 3,
        }
        public enum enum_RechargeOffset
        {
            Offset_0 = 0,
            Offset_1 = 1,
            Offset_2 = 2,
            Offset_3 = 3,
        }
        /// <summary>
        /// Address of the EC RAM byte holding the charge settings; its value also selects which
        /// layout GetSettingsFromIni and the apply methods use.
        /// </summary>
        public static byte EcRamOffset = 0xD7;
        /// <summary>
        /// Current limit in the active layout's unit: a 1–3 level for 0xEE or a percentage for
        /// 0xD7.
        /// </summary>
        public static byte Limit = 0;
        /// <summary>
        /// Maps a limit value (level or percentage) to its display name; cleared and rebuilt on
        /// each GetSettingsFromIni call.
        /// </summary>
        public static Dictionary<byte, string> Limit_List = new Dictionary<byte, string>();
        public static Dictionary<byte, string> Limit_Name = new Dictionary<byte, string>();
        
        private static bool stopChargingSupported = false;
        private static readonly System.Management.ManagementScope scope = new System.Management.ManagementScope("\\\\.\\root\\WMI");
        public static int CycleCount { get; private set; }
        public static double Capacity { get; private set; }
        public static double Voltage { get; private set; }
        public static double Current { get; private set; }
        public static double Current_ChargeRate { get; private set; }
        /// <summary>
        /// True when the AC line is online, which does not by itself mean the battery is taking
        /// charge; the setter discards its value.
        /// </summary>
        public static bool isCharging { get => System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online; private set { } }
        public static bool StopChargingSupported { get => stopChargingSupported; }

        public static void GetSettingsFromIni()
        {
            // The default "238" equals 0xEE, so without an ini entry the level layout is used; a
            // failed parse leaves EcRamOffset at 0 and neither branch below runs.
            byte.TryParse(App.SysIni.Read("Battery_Offset", "Offset", "238"), out EcRamOffset);
            Boolean.TryParse(App.SysIni.Read("Battery_Supported", "StopCharging", "true"), out stopChargingSupported);

            Limit_List.Clear();

            if (EcRamOffset == 0xEE)
            {
                // Parsed into a local that hides the static Limit; out-of-range values, including
                // a failed parse (0), fall back to 3.
                int.TryParse(App.SettingIni.Read("Battery_Limit", "Limit", "3"), out int Limit);
                if (Limit < 1 || Limit > 3) Limit = 3;
                // Only the in-memory level is set; nothing reaches the EC until
                // ApplyBatteryChargingSettings_0xEE runs.
                BatteryUpperLimit = (enum_BatteryUpperLimit)Limit;
                BatteryInfo.Limit = (byte)Limit;

                string Limit_1 = App.SettingIni.Read("Battery_Limit_Name", "Limit_1", "50%");
                string Limit_2 = App.SettingIni.Read("Battery_Limit_Name", "Limit_2", "80%");
                string Limit_3 = App.SettingIni.Read("Battery_Limit_Name", "Limit_3", "100%");

                Limit_List.Add(1, Limit_1);
                Limit_List.Add(2, Limit_2);
                Limit_List.Add(3, Limit_3);
            }

            if (EcRamOffset == 0xD7)
            {
                // A failed parse yields 0, which the range check turns into 100.
                byte.TryParse(App.SettingIni.Read("Battery_StopCharging", "Limit", "100"), out _StopCharging);
                if (_StopCharging < 1 || _StopCharging > 100) _StopCharging = 100;
                // Assigning StopCharging goes through ApplyBatteryChargingSettings, so loading
                // settings here also writes the EC byte and rewrites this ini value.
                StopCharging = _StopCharging;
                BatteryInfo.Limit = _StopCharging;

                var items = App.SettingIni.ReadSection("Battery_StopCharging_Items");

                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Each value is "name,percentage", e.g. "Eco,80" adds key 80 named Eco;
                        // entries with another comma count or a non-numeric percentage are
                        // skipped.
                        string[] parts = item.Value.Split(',');
                        if (parts.Length == 2)
                        {
                            string name = parts[0];
                            if (int.TryParse(parts[1], out int limit))
                            {
                                // Values above 255 wrap when cast to byte, and a repeated
                                // percentage makes Add throw.
                                Limit_List.Add((byte)limit, name);
                            }
                        }
                    }
                }
            }
        }

        public static void GetBatteryInformation()
        {
            try
            {
                CycleCount = GetCycleCount();

                double fullChargedCapacity = 0;
                // Only the first instance returned by each WMI query is read.
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, new System.Management.SelectQuery("SELECT * FROM BatteryFullChargedCapacity")))
                {
                    foreach (System.Management.ManagementObject obj in searcher.Get())
                    {
                        fullChargedCapacity = Convert.ToDouble(obj["FullChargedCapacity"]);
                        break;
                    }
                }

                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, new System.Management.SelectQuery("SELECT * FROM BatteryStatus")))
                {
                    foreach (System.Management.ManagementObject obj in searcher.Get())
                    {
                        // Without a full-charge reading Capacity keeps its previous value; e.g.
                        // 3000 remaining of 4000 full gives 75.
                        if (fullChargedCapacity > 0)
                        {
                            Capacity = Convert.ToDouble(obj["RemainingCapacity"]) / fullChargedCapacity * 100;
                        }

                        Voltage = Convert.ToDouble(obj["Voltage"]);
                        break;
                    }
                }

                int current = GetBatteryCurrent();
                Current = current;
                // Both current properties receive the same signed reading.
                Current_ChargeRate = current;
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; properties already set in this call
                // keep their new values and the rest keep old ones.
                Console.WriteLine("無法取得電池資訊: " + ex.Message);
            }
        }

        public static int GetCycleCount()
        {
            // The parameters are written before the command byte at index 0, then the result word
            // is read from indexes 4 and 5.
            App.Wmi.Set_Data(2, 0x16);
            App.Wmi.Set_Data(3, 0x17);
            App.Wmi.Set_Data(0x25, 0x02); // Notify data length for 0x08.C1.SMFI_CMD
            App.Wmi.Set_Data(0, 0x09); // Read word command

            App.Wmi.Get_Data(4, out var data1);
            App.Wmi.Get_Data(5, out var data2);

            // Index 5 is the high byte: data1 0x2C and data2 0x01 give 0x012C = 300.
            return (data2 << 8) + data1;
        }

        public static int GetBatteryCurrent()
        {
            App.Wmi.Get_Data(0x46, out var data1);// 0x46: SMFI_BatCurRHByte_cmd
            App.Wmi.Get_Data(0x47, out var data2);// 0x47: SMFI_BatCurLHByte_cmd

            // The cast to short makes the word signed: 0xFF38 becomes -200 instead of 65336.
            return (short)((data2 << 8) + data1);
        }

        public static enum_BatteryUpperLimit BatteryUpperLimit { get; private set; }
        public static enum_RechargeOffset RechargeOffset { get; private set; }

        /// <summary>
        /// Read-modify-write of the EC byte in the 0xEE layout: bits 0–3 are kept, bits 6–7 take
        /// the level and bits 4–5 the recharge offset.
        /// </summary>
        public static bool ApplyBatteryChargingSettings_0xEE(enum_BatteryUpperLimit limit, enum_RechargeOffset offset)
        {
            if (!StopChargingSupported)
                return false;

            byte data = 0;

            bool success = false;

            success = App.Wmi.Get_Data(EcRamOffset, out data);

            // With the top four bits cleared, limit_0, Offset_0 and Offset_3 (which has no case)
            // leave their fields zero; e.g. read 0x3A with limit_2 and Offset_1 gives 0x0A | 0x80
            // | 0x10 = 0x9A.
            data = (byte)(data & 0x0F);

            switch (limit)
            {
                case enum_BatteryUpperLimit.limit_1:
                    data = (byte)(data | 0x40);
                    break;
                case enum_BatteryUpperLimit.limit_2:
                    data = (byte)(data | 0x80);
                    break;
                case enum_BatteryUpperLimit.limit_3:
                    data = (byte)(data | 0xC0);
                    break;
            }
            switch (offset)
            {
                case enum_RechargeOffset.Offset_1:
                    data = (byte)(data | 0x10);
                    break;
                case enum_RechargeOffset.Offset_2:
                    data = (byte)(data | 0x20);
                    break;
            }

            // If the read failed the byte is not written and no state or ini value changes.
            if (success)
                success = success && App.Wmi.Set_Data(EcRamOffset, data);

            if (success)
            {
                Limit = (byte)limit;
                BatteryUpperLimit = limit;
                RechargeOffset = offset;
                // Only the level is saved; the recharge offset is kept in memory only.
                App.SettingIni.Write("Battery_Limit", "Limit", ((int)limit).ToString());
            }

            return success;
        }

        private static byte _StopCharging = 100;
        /// <summary>
        /// The private setter applies the value through ApplyBatteryChargingSettings, which changes
        /// _StopCharging only on success.
        /// </summary>
        public static byte StopCharging
        {
            get => _StopCharging;
            private set => ApplyBatteryChargingSettings(value);
        }

        /// <summary>
        /// Writes a percentage in the 0xD7 layout: bit 7 of the EC byte must already be set for a
        /// write, and the low seven bits hold the percentage.
        /// </summary>
        public static bool ApplyBatteryChargingSettings(byte limit)
        {
            if (!StopChargingSupported)
                return false;

            bool success = false;

            if (limit > 100)
                limit = 100;

            success = App.Wmi.Get_Data(EcRamOffset, out byte data);

            // When bit 7 is clear nothing is written, yet success remains true from the read, so
            // Limit, _StopCharging and the ini are still updated.
            if (success && data >> 7 == 1)
            {
                // The whole byte is replaced with bit 7 kept: limit 80 (0x50) becomes 0xD0; values
                // up to 100 fit in seven bits.
                data = (byte)(limit | 0x80);

                success = success && App.Wmi.Set_Data(EcRamOffset, data);
            }

            if (success)
            {
                Limit = limit;
                _StopCharging = limit;
                App.SettingIni.Write("Battery_StopCharging", "Limit", limit.ToString());
            }

            return success;
        }
    }
}
