/*
 * Loads fan settings from Sys.ini and Setting.ini, pushes the saved speed levels to the
 * controller, and reports the fan speed in RPM. Call init first. It sets the register indexes from
 * Sys.ini before assigning any level, so each level setter writes to the configured index. All
 * state lives in static fields shared by the two nested classes. The level setters call App.Wmi
 * without a null check, so it must exist before init runs. CurrentFanRpm reads the hardware again
 * on every get, and the level getters return only cached values.
 */
using System;
using System.Linq;
using Tablet_Manager;

namespace Tablet_manager
{
    public static class FanControl
    {
        /// <summary>
        /// You will have to call this procudure at the start.
        /// </summary>
        public static void init()
        {
         
            GetSettingsFromIni();
        }

        /// <summary>
        /// Called in init().
        /// Get settings(Index, supported, ...etc) from Sys.ini and Setting.ini
        /// </summary>
        public static void GetSettingsFromIni()
        {
            // byte.Parse throws on text that is not a number from 0 to 255. Unlike the lines
            // below, these indexes have no fallback. They are read first, so the levels below go to
            // the model's own controller indexes.
            FanSpeedSetting.EcRamIndex_FSP1 = byte.Parse(App.SysIni.Read("FanControl_Index", "T1","115"));
            FanSpeedSetting.EcRamIndex_FSP2 = byte.Parse(App.SysIni.Read("FanControl_Index", "T2","116"));
            FanSpeedSetting.EcRamIndex_FSP3 = byte.Parse(App.SysIni.Read("FanControl_Index", "T3","117"));
            FanSpeedSetting.EcRamIndex_FSP4 = byte.Parse(App.SysIni.Read("FanControl_Index", "T4", "118"));
            FanSpeedSetting.EcRamIndex_FSP5 = byte.Parse(App.SysIni.Read("FanControl_Index", "T5", "119"));

            // Each assignment goes through the property setter, so loading also writes the level
            // to the controller and writes it back to Setting.ini.
            FanSpeedSetting.T5 = byte.TryParse(App.SettingIni.Read("FanSpeedSetting", "T5", "100"), out byte t5) ? t5 : (byte)100;
            FanSpeedSetting.T4 = byte.TryParse(App.SettingIni.Read("FanSpeedSetting", "T4", "70"), out byte t4) ? t4 : (byte)70;
            FanSpeedSetting.T3 = byte.TryParse(App.SettingIni.Read("FanSpeedSetting", "T3", "50"), out byte t3) ? t3 : (byte)50;
            FanSpeedSetting.T2 = byte.TryParse(App.SettingIni.Read("FanSpeedSetting", "T2", "30"), out byte t2) ? t2 : (byte)30;
            FanSpeedSetting.T1 = byte.TryParse(App.SettingIni.Read("FanSpeedSetting", "T1", "0"), out byte t1) ? t1 : (byte)0;




            // The result is true only when the text parses and is true. Missing or malformed text
            // leaves the fan marked unsupported.
            CurrentFanSpeed.isSupported = bool.TryParse(App.SysIni.Read("FanControl_Supported", "Fan1","false"), out bool result)&&result;
            // An empty section or key yields the default name.
            CurrentFanSpeed.name = App.SysIni.Read("FanControl_Name", "Fan1", "CPUFAN");
            // TryParse writes straight into the field and sets it to 0 on failure, so the field
            // has to be restored to the default afterwards.
            if (!byte.TryParse(App.SysIni.Read("FanControl_Index", "Fan1High","201"),out CurrentFanSpeed.EcRamIndex_CurrentFanSpeed_High))
            {
                CurrentFanSpeed.EcRamIndex_CurrentFanSpeed_High = 201;
            }
            if (!byte.TryParse(App.SysIni.Read("FanControl_Index", "Fan1Low","200"),out CurrentFanSpeed.EcRamIndex_CurrentFanSpeed_Low))
            {
                CurrentFanSpeed.EcRamIndex_CurrentFanSpeed_Low = 200;
            }




 
           

        }

        /// <summary>
        /// Holds the two register indexes for the fan reading and the raw bytes from the most
        /// recent read.
        /// </summary>
        public static class CurrentFanSpeed
        {
            /// <summary>
            /// Returns 0 when either register read fails, when no WMI object exists, or when both
            /// readings are zero.
            /// </summary>
            public static double CurrentFanRpm
            {
                get
                {

                    if (GetCurrentFanSpeed())
                    {
                        // The two readings are the high and low bytes of one period count. A zero
                        // count gives 0 RPM.
                        int CurrentFanRpm_Period = (EcRamValue_CurrentFanSpeed_High << 8) + EcRamValue_CurrentFanSpeed_Low;

                        // Both parts are bytes, so the period runs from 0 to 65535 and can never
                        // be negative. Only a zero period takes this branch.
                        if (CurrentFanRpm_Period <= 0)
                        {
                            return 0;
                        }
                        else
                        {
                            // The period is scaled by 2 and then by 62.5 to get microseconds. With
                            // readings 0 and 240, the period is 240 and 240 * 2 * 62.5 = 30,000.
                            // The result is 60,000,000 / 30,000 = 2,000 RPM.
                            double CurrentFanRpm_Period_uSec = CurrentFanRpm_Period * 2 * 62.5;
                            if (CurrentFanRpm_Period_uSec == 0)
                            {
                                return 0;
                            }
                            else
                            {
                                // The range follows from the byte inputs. A period of 65535 gives
                                // 65535 * 125 = 8,191,875 µs, about 7.3 RPM. A period of 1 gives
                                // 125 µs, or 480,000 RPM.
                                return 60000000.0 / CurrentFanRpm_Period_uSec;
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }


                }
                private set
                {

                }
            }
            public static string name="";
            public static bool isSupported=false;
            

            /// <summary>
            /// These defaults match the fallbacks in GetSettingsFromIni and apply until it runs.
            /// </summary>
            internal static byte EcRamIndex_CurrentFanSpeed_High = 201;
            internal static byte EcRamIndex_CurrentFanSpeed_Low = 200;
            /// <summary>
            /// Both values are overwritten on every read, even a failed one, because C# requires
            /// out parameters to be assigned before the method returns.
            /// </summary>
            private static byte EcRamValue_CurrentFanSpeed_High = 0;
            private static byte EcRamValue_CurrentFanSpeed_Low = 0;
            private static bool GetCurrentFanSpeed()
            {
                bool result = false;
              

                // With no WMI object, result stays false and CurrentFanRpm returns 0 without
                // touching the stored bytes.
                if (App.Wmi != null)
                {

                    // The non-short-circuit &= lets the low byte be read even when the high-byte
                    // read fails. The result is true only when both reads succeed.
                    result = App.Wmi.Get_Data(EcRamIndex_CurrentFanSpeed_High, out EcRamValue_CurrentFanSpeed_High);
                    result &= App.Wmi.Get_Data(EcRamIndex_CurrentFanSpeed_Low, out EcRamValue_CurrentFanSpeed_Low);



                }
                return result;

            }
        }


        /// <summary>
        /// Five speed levels, each cached in a byte field and mirrored to a controller register and
        /// to Setting.ini.
        /// </summary>
        public static class FanSpeedSetting
        {
            public static bool isSupported=false;
            public static byte T1
            {
                get
                {
                    return EcRamValue_FSP1;
                }
                set
                {
                    // The cache is updated first, so the getter returns this value whatever
                    // Set_Data does. Any byte from 0 to 255 is accepted here without clamping.
                    EcRamValue_FSP1 = value;
                    App.Wmi.Set_Data(EcRamIndex_FSP1, EcRamValue_FSP1);
                    // A new IniFile is opened for each assignment, so loading all five levels in
                    // GetSettingsFromIni does five separate writes.
                    IniFile ini = new IniFile("Setting.ini");
                    ini.Write("FanSpeedSetting", "T1", EcRamValue_FSP1.ToString());


                }
            }

            public static byte T2
            {
                get
                {
                    return EcRamValue_FSP2;
                }
                set
                {
                    EcRamValue_FSP2 = value;
                    App.Wmi.Set_Data(EcRamIndex_FSP2, EcRamValue_FSP2);
                    IniFile ini = new IniFile("Setting.ini");
                    ini.Write("FanSpeedSetting", "T2", EcRamValue_FSP2.ToString());
                }
            }
            public static byte T3
            {
                get
                {
                    return EcRamValue_FSP3;
                }
                set
                {
                    EcRamValue_FSP3 = value;
                    App.Wmi.Set_Data(EcRamIndex_FSP3, EcRamValue_FSP3);
                    IniFile ini = new IniFile("Setting.ini");
                    ini.Write("FanSpeedSetting", "T3", EcRamValue_FSP3.ToString());
                }
            }
            public static byte T4
            {
                get
                {
                    return EcRamValue_FSP4;
                }
                set
                {
                    EcRamValue_FSP4 = value;
                    App.Wmi.Set_Data(EcRamIndex_FSP4, EcRamValue_FSP4);
                    IniFile ini = new IniFile("Setting.ini");
                    ini.Write("FanSpeedSetting", "T4", EcRamValue_FSP4.ToString());
                }
            }
            public static byte T5
            {
                get
                {
                    return EcRamValue_FSP5;
                }
                set
                {
                    EcRamValue_FSP5 = value;
                    App.Wmi.Set_Data(EcRamIndex_FSP5, EcRamValue_FSP5);
                    IniFile ini = new IniFile("Setting.ini");
                    ini.Write("FanSpeedSetting", "T5", EcRamValue_FSP5.ToString());
                }
            }
            /// <summary>
            /// These defaults match the fallbacks in GetSettingsFromIni, which overwrites them
            /// before any level is assigned.
            /// </summary>
            internal static byte EcRamIndex_FSP1 = 115;
            internal static byte EcRamIndex_FSP2 = 116;
            internal static byte EcRamIndex_FSP3 = 117;
            internal static byte EcRamIndex_FSP4 = 118;
            internal static byte EcRamIndex_FSP5 = 119;
            /// <summary>
            /// All cached levels are 0 until GetSettingsFromIni assigns them through the setters.
            /// </summary>
            private static byte EcRamValue_FSP1 = 0;
            private static byte EcRamValue_FSP2 = 0;
            private static byte EcRamValue_FSP3 = 0;
            private static byte EcRamValue_FSP4 = 0;
            private static byte EcRamValue_FSP5 = 0;

            //make sure T1<=T2<=T3<=T4<=T5<=100
            private static void CheckValue()
            {
                

                // The clamping runs from T5 downward, so each level is checked against the one
                // just fixed above it. With T5=120, T4=110 and T3=105, T5 becomes 100, then T4
                // becomes 100, then T3 becomes 100. Only the cached fields change; nothing is
                // written to the controller or Setting.ini.
                if (FanControl.FanSpeedSetting.EcRamValue_FSP5 > 100)
                {
                   
                    FanControl.FanSpeedSetting.EcRamValue_FSP5 = 100;
                    

                }
                


                // Each step compares against the value the previous step may have just lowered, so
                // no level ends above the one above it.
                if (EcRamValue_FSP4 > EcRamValue_FSP5)
                {
                  
                    FanControl.FanSpeedSetting.EcRamValue_FSP4 = EcRamValue_FSP5;
                }
                

                if (EcRamValue_FSP3 > EcRamValue_FSP4)
                {
                   
                    FanControl.FanSpeedSetting.EcRamValue_FSP3 = EcRamValue_FSP4;
                }
                
                if (EcRamValue_FSP2 > EcRamValue_FSP3)
                {
                    
                    FanControl.FanSpeedSetting.EcRamValue_FSP2 = EcRamValue_FSP3;
                }
               
                // Once this last step runs, T1 <= T2 <= T3 <= T4 <= T5 <= 100 holds for the cached
                // values.
                if (EcRamValue_FSP1 > EcRamValue_FSP2)
                {
                    
                    FanControl.FanSpeedSetting.EcRamValue_FSP1 = EcRamValue_FSP2;
                }
            }

        }
    }
    
}
