/*
 * Lets the user pick Finger, Glove or Disabled touch input for a touch panel, and drives the panel
 * through a native HID library. C_TouchMode.Init enumerates the HID device and stores its handle
 * in a static field, which every later get or set call uses. Each successful get or set also
 * caches the value in static fields and writes it to App.SettingIni. The page reads the hardware
 * state when it loads, applies Finger or Glove as soon as its radio button is clicked, and only
 * disables touch after the user confirms on the Border_Notice panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Tablet_manager
{
    /// <summary>
    /// Page_TouchMode.xaml 的交互逻辑
    /// </summary>
    public partial class Page_TouchMode : Page
    {
        /// <summary>
        /// Page-level choices. ApplyTouchSettings maps Disable to TouchDisable with Mode0, Glover
        /// to TouchEnable with Mode1, and Finger to TouchEnable with Mode0.
        /// </summary>
        public enum enum_TouchMode
        {
            Finger, Glover, Disable
        }

        /// <summary>
        /// Mode last read or applied. Clicks on the button for this mode are ignored, and
        /// Button_No_Click uses it to re-check the right button.
        /// </summary>
        public enum_TouchMode Current_TouchMode = enum_TouchMode.Finger;

        /// <summary>
        /// Maps forward from the clicked button to its mode, and backward from a mode to the button
        /// to check.
        /// </summary>
        private Dictionary<RadioButton, enum_TouchMode> Dict_RadioButton;

        public Page_TouchMode()
        {
            //返回true表示存在觸摸屏
            C_TouchMode.Init();

            // This must run before the dictionary below is built, because it assigns the
            // RadioButton fields used as keys. Init above runs first, and the page is built
            // whether or not a device handle was opened.
            InitializeComponent();

            //控件與enum_TouchMode 建立聯系
            Dict_RadioButton = new Dictionary<RadioButton, enum_TouchMode>() { { RadioButton_Finger, enum_TouchMode.Finger }, { RadioButton_Glover, enum_TouchMode.Glover }, { RadioButton_Disable, enum_TouchMode.Disable } };
        }

        /// <summary>
        /// A disabled touch state takes priority over the glove mode. Mode1 gives Glover, and
        /// Mode0, Mode2 or a failed read give Finger. A failed state read leaves TouchEnable, and a
        /// failed mode read leaves Mode0. For example, state byte 1 with mode byte 1 checks the
        /// Glover button.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            C_TouchMode.GetTouchState(out C_TouchMode.enum_TouchState touchState);
            C_TouchMode.GetTouchMode(out C_TouchMode.enum_FingerGloveMode fingerGloveMode);
            if (touchState == C_TouchMode.enum_TouchState.TouchDisable)
                Current_TouchMode = enum_TouchMode.Disable;
            else if (fingerGloveMode == C_TouchMode.enum_FingerGloveMode.Mode1)
                Current_TouchMode = enum_TouchMode.Glover;
            else
                Current_TouchMode = enum_TouchMode.Finger;
            
            //啟動應用程式時取回按鈕狀態
            Dict_RadioButton.FirstOrDefault(x => x.Value == Current_TouchMode).Key.IsChecked = true;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// WPF has already checked the clicked button at this point. Finger and Glover are sent to
        /// the device at once. Disable only shows the confirmation panel and leaves
        /// Current_TouchMode unchanged.
        /// </summary>
        private void RadioButton_TouchMode_Click(object sender, RoutedEventArgs e)
        {
            // Only the three buttons in Dict_RadioButton may use this handler, because the lookup
            // below needs the sender as a key.
            RadioButton rd = (RadioButton)sender;
            if (Dict_RadioButton[rd] != Current_TouchMode)
            {
                if (rd != RadioButton_Disable)
                {
                    Current_TouchMode = Dict_RadioButton[rd];
                    //有關邏輯功能的使用！
                    C_TouchMode.ApplyTouchSettings(Current_TouchMode);
                }
                else
                {
                    Border_Notice.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The user confirmed the Disable choice, so it is committed and sent to the device.
        /// </summary>
        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            Current_TouchMode = enum_TouchMode.Disable;

            C_TouchMode.ApplyTouchSettings(Current_TouchMode);
            Border_Notice.Visibility = Visibility.Collapsed;
        }

        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            //確定關閉後又反悔
            Dict_RadioButton.FirstOrDefault(x => x.Value == Current_TouchMode).Key.IsChecked = true;
            // Because the Disable button stayed checked after its click, the line above moves the
            // check back to the mode still in force.
            Border_Notice.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Static wrapper over the native HID library. All calls share deviceHandle from Init.
    /// touchMode and touchState mirror the last successful device read or write, ini read, or
    /// applied choice.
    /// </summary>
    public static class C_TouchMode
    {
        private static IntPtr deviceHandle = IntPtr.Zero;

        public const string DllName = "HIDdAPI.dll";

        public static C_TouchMode.enum_FingerGloveMode touchMode = C_TouchMode.enum_FingerGloveMode.Mode0;
        public static C_TouchMode.enum_TouchState touchState = C_TouchMode.enum_TouchState.TouchEnable;

        /// <summary>
        /// Passed to and filled by native code. strDeviceName is marshalled as an inline fixed
        /// buffer of 512 characters, not as a pointer.
        /// </summary>
        public struct HID_DEVICE_INFO { 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string strDeviceName;
            public uint m_ulInLength;
            public uint m_ulOutLength;
            public ushort m_VID;
            public ushort m_PID;
        }

        /// <summary>
        /// One entry point for both reading and writing. The int picks the operation (0 get, 1 set
        /// from enum_FingerGloveOperation), and the byte is read back on get and sent on set.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static bool FingerGloveMode(IntPtr deviceHandle, int mode, ref byte touchMode);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static bool PCAPGetTouchState(IntPtr deviceHandle, int mode, ref byte touchState);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static bool PCAPSetTouchState(IntPtr deviceHandle, int mode, byte touchState);

        /// <summary>
        /// Init treats a returned IntPtr.Zero as failure to open.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public extern static IntPtr OpenHIDDevice(HID_DEVICE_INFO deviceInfo);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static void CloseHIDDevice(IntPtr deviceHandle);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static bool GetDevModelName(IntPtr deviceHandle, Byte[] buffer);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public extern static bool GetDevVersionName(IntPtr deviceHandle, Byte[] buffer);

        // Declare a delegate       
        public delegate bool EnumUsbHidCallback(ref HID_DEVICE_INFO info, string deviceName, string product, uint inLength, uint outLength);

        // Enumerate HID devices connected
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public extern static void EnumerateHidDevices(ref HID_DEVICE_INFO deviceInfo, EnumUsbHidCallback callback);

        /// <summary>
        /// The numbers 0, 1 and 2 are what cross to and from the native byte.
        /// </summary>
        public enum enum_FingerGloveMode
        {
            Mode0, Mode1, Mode2
        }
        /// <summary>
        /// Only TouchMode (value 2) is passed as the mode argument here.
        /// </summary>
        public enum enum_DeviceMode
        {
            ArbitrationMode, ProximityMode, TouchMode
        }
        public enum enum_FingerGloveOperation
        {
            GetFingerGloveMode, SetFingerGloveMode
        }

        /// <summary>
        /// TouchDisable is 0 and TouchEnable is 1, matching the byte from PCAPGetTouchState.
        /// </summary>
        public enum enum_TouchState
        {
            TouchDisable, TouchEnable
        }

        #region 這裡是將原dll的剩餘邏輯移過來的，以求全部都能在windows下跑才加的

        //這是把c++的並形改造版
        public static bool Init()
        {
            // The callback copies the device name and report lengths into the struct it is handed.
            // Whatever deviceInfo holds after enumeration is logged and used to open the device.
            C_TouchMode.HID_DEVICE_INFO deviceInfo = new HID_DEVICE_INFO();

            EnumerateHidDevices(ref deviceInfo, EnumUsbHid_Callback);

            App.logWriter.Log_Write("strDeviceName       " + deviceInfo.strDeviceName.ToString());
            App.logWriter.Log_Write("m_ulInLength        " + deviceInfo.m_ulInLength.ToString());
            App.logWriter.Log_Write("m_ulOutLength       " + deviceInfo.m_ulOutLength.ToString()); 
            App.logWriter.Log_Write("m_PID               " + deviceInfo.m_PID.ToString());
            App.logWriter.Log_Write("m_VID               " + deviceInfo.m_VID.ToString());

            // Each Page_TouchMode construction calls Init again and replaces the stored handle.
            deviceHandle = OpenHIDDevice(deviceInfo);

            App.logWriter.Log_Write("deviceHandle        " + deviceHandle.ToString());
            return deviceHandle != IntPtr.Zero;
        }

        //這些是原 cs檔專用的
        public static bool GetDeviceModelName(out string modelName)
        {
            modelName = "";
            // The reply is decoded as ASCII and trailing NUL bytes are trimmed, so "ABC" followed
            // by 61 zero bytes becomes "ABC".
            byte[] buffer = new byte[64];

            bool result = GetDevModelName(deviceHandle, buffer);
            if (!result)
                App.logWriter.Log_Write("Failed to get device model name.");
            else
            {
                modelName = Encoding.ASCII.GetString(buffer).TrimEnd(new char[] { '\0' });
                App.logWriter.Log_Write("Device Model Name: " + modelName);
            }

            return result;
        }
        public static bool GetDeviceVersionName(out string VersionName)
        {
            VersionName = "";
            // Decoded the same way as the model name.
            byte[] buffer = new byte[64];

            bool result = GetDevVersionName(deviceHandle, buffer);
            if (!result)
                App.logWriter.Log_Write("Failed to get device version name.");
            else
            {
                VersionName = Encoding.ASCII.GetString(buffer).TrimEnd(new char[] { '\0' });
                App.logWriter.Log_Write("Device Version Name: " + VersionName);
            }

            return result;
        }
        public static bool GetTouchMode(out C_TouchMode.enum_FingerGloveMode mode)
        {
            // On failure the caller gets Mode0, and the cache and ini keep their old values
            // because the method returns early.
            mode = 0;
            byte modeByte = 0;

            bool result = FingerGloveMode(deviceHandle, (int)C_TouchMode.enum_FingerGloveOperation.GetFingerGloveMode, ref modeByte);
            if (!result)
            {
                App.logWriter.Log_Write("Failed to get touch mode.");
                return result;
            }
            else
                mode = (C_TouchMode.enum_FingerGloveMode)modeByte;
            //chose切換模式
            touchMode = mode;

            // Below, the raw byte's enum name is stored under Touch/TouchMode.
            App.logWriter.Log_Write("Touch Mode: " + modeByte.ToString());

            //紀錄進ini
            App.SettingIni.Write("Touch", "TouchMode", Enum.GetName(typeof(C_TouchMode.enum_FingerGloveMode), modeByte));
            return result;
        }
        public static bool SetTouchMode(C_TouchMode.enum_FingerGloveMode mode)
        {
            byte modeByte = (byte)mode;

            bool result = FingerGloveMode(deviceHandle, (int)C_TouchMode.enum_FingerGloveOperation.SetFingerGloveMode, ref modeByte);
            if (!result)
            {
                App.logWriter.Log_Write("Failed to set touch mode.");
                return result;
            }
            //chose切換模式
            touchMode = mode;

            App.logWriter.Log_Write("Touch mode set to: " + mode.ToString());
            //紀錄進ini
            App.SettingIni.Write("Touch", "TouchMode", Enum.GetName(typeof(C_TouchMode.enum_FingerGloveMode), mode));
            return result;
        }
        public static bool GetTouchState(out C_TouchMode.enum_TouchState state)
        {
            // A failed read is reported as enabled.
            state = C_TouchMode.enum_TouchState.TouchEnable;
            byte stateByte = 0;

            bool result = PCAPGetTouchState(deviceHandle, (int)C_TouchMode.enum_DeviceMode.TouchMode, ref stateByte);
            if (!result)
            {
                App.logWriter.Log_Write("Failed to get touch state.");
                return result;
            }
            // A successful read casts the byte, so 0 gives TouchDisable and 1 gives TouchEnable.
            state = (C_TouchMode.enum_TouchState)stateByte;
            //chose切換模式
            touchState = state;

            App.logWriter.Log_Write("Touch State: " + stateByte.ToString());
            //紀錄進ini
            App.SettingIni.Write("Touch", "TouchState", Enum.GetName(typeof(C_TouchMode.enum_TouchState), stateByte));

            return result;
        }
        public static bool SetTouchState(C_TouchMode.enum_TouchState state)
        {
            bool result = PCAPSetTouchState(deviceHandle, (int)C_TouchMode.enum_DeviceMode.TouchMode, (byte)state);

            if (!result)
            {
                App.logWriter.Log_Write("Failed to set touch state.");
                return result;
            }
            //chose切換模式
            touchState = state;
            App.logWriter.Log_Write("Touch state set to: " + state.ToString());

            //紀錄進ini
            App.SettingIni.Write("Touch", "TouchState", Enum.GetName(typeof(C_TouchMode.enum_TouchState), state));

            return result;
        }
        //紀錄觸控ID
        public static bool EnumUsbHid_Callback(ref HID_DEVICE_INFO info, string deviceName, string product, uint inLength, uint outLength)
        {
            info.strDeviceName = deviceName;
            info.m_ulInLength = inLength;
            info.m_ulOutLength = outLength;
            info.m_VID = 0x0EEF;
            info.m_PID = 0xC002;

            App.logWriter.Log_Write("Device: " + deviceName);

            App.logWriter.Log_Write("product: " + product);

            App.logWriter.Log_Write("inLength: " + inLength.ToString());

            App.logWriter.Log_Write("outLength: " + outLength.ToString());

            return true;
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric strings, so "1" parses as
        /// Mode1. Text that does not parse falls back to Mode0 or TouchEnable. The result uses the
        /// same priority as Page_Loaded, so "TouchEnable" with "Mode2" gives Finger.
        /// </summary>
        public static Page_TouchMode.enum_TouchMode GetSettingsFromIni()
        {
            string TouchMode = App.SettingIni.Read("Touch", "TouchMode", enum_FingerGloveMode.Mode0.ToString());
            string TouchState = App.SettingIni.Read("Touch", "TouchState", enum_TouchState.TouchEnable.ToString());

            // 轉換字符串為枚舉
            if (!Enum.TryParse(TouchMode, out touchMode))
                touchMode = enum_FingerGloveMode.Mode0; // 默認值
            // Parsed values go straight into the shared cache fields.
            if (!Enum.TryParse(TouchState, out touchState))
                touchState = enum_TouchState.TouchEnable; // 默認值

            if (touchState == enum_TouchState.TouchDisable)
                return Page_TouchMode.enum_TouchMode.Disable;
            else
                if (touchMode == enum_FingerGloveMode.Mode1)
                return Page_TouchMode.enum_TouchMode.Glover;
            else
                return Page_TouchMode.enum_TouchMode.Finger;
        }

        //將設定套用到硬體上的命令集
        public static void ApplyTouchSettings(Page_TouchMode.enum_TouchMode mode)
        {
            // The cache and ini are written before any device call, so they hold the requested
            // values even if a setter then fails. The setters' results are not passed back, so
            // failures only show in the log.
            if (mode == Page_TouchMode.enum_TouchMode.Disable)
            {
                touchState = enum_TouchState.TouchDisable;
                touchMode = enum_FingerGloveMode.Mode0;
                App.SettingIni.Write("Touch", "TouchState", enum_TouchState.TouchDisable.ToString());
                App.SettingIni.Write("Touch", "TouchMode", enum_FingerGloveMode.Mode0.ToString());
            }
            else if (mode == Page_TouchMode.enum_TouchMode.Glover)
            {
                touchState = enum_TouchState.TouchEnable;
                touchMode = enum_FingerGloveMode.Mode1;
                App.SettingIni.Write("Touch", "TouchState", enum_TouchState.TouchEnable.ToString());
                App.SettingIni.Write("Touch", "TouchMode", enum_FingerGloveMode.Mode1.ToString());
            }
            else
            {
                touchState = enum_TouchState.TouchEnable;
                touchMode = enum_FingerGloveMode.Mode0;
                App.SettingIni.Write("Touch", "TouchState", enum_TouchState.TouchEnable.ToString());
                App.SettingIni.Write("Touch", "TouchMode", enum_FingerGloveMode.Mode0.ToString());
            }
            // The mode is set before the state, so Disable resets the glove mode to Mode0 before
            // touch is switched off.
            SetTouchMode(touchMode);
            SetTouchState(touchState);
        }
        #endregion
    }
}
