/*
 * Main window that hosts all pages in a Frame. It starts on the home page with the back control
 * hidden, and Button_Back_Click returns to the home page and hides the control again. AdjustScale
 * keeps the window at a fixed physical size pinned to the top-left corner, and it runs again
 * whenever display settings change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace Tablet_manager
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            AdjustScale();
        }
        /// <summary>
        /// Each entry here is a key in Dict_Image_URIs, so looking up an icon by page name finds a
        /// match for every page in this list.
        /// </summary>
        public string[] PageNames = {
            "System info", "Battery", "Programmable key", "Touch mode", "Fan control", "Setting"};
        public Dictionary<string, string> Dict_Image_URIs = new Dictionary<string, string>()
            {
                { "System info", "pack://application:,,,/Resource/img/1_SystemInfo/page_icon_systeminfo.png" },
                { "Battery", "pack://application:,,,/Resource/img/2_Battery/page_icon_battery.png" },
                { "Programmable key", "pack://application:,,,/Resource/img/3_ProgrammableKey/page_icon_programmkey.png" },
                { "Touch mode", "pack://application:,,,/Resource/img/4_TouchMode/page_icon_touchmode.png" },
                { "Fan control", "pack://application:,,,/Resource/img/5_FanControl/page_icon_fancontrol.png" },
                { "Setting", "pack://application:,,,/Resource/img/6_Setting/page_icon_setting.png" }
            };
        /// <summary>
        /// Target size in physical pixels; AdjustScale converts it to device-independent units.
        /// </summary>
        public static Size WindowSize = new Size(1100, 950);
        private double In_Scale = SystemParameters.PrimaryScreenHeight / 1080;
        private double In_Ratio = SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;
        public double UI_Scale { get; set; } = 1;

        public Page_Home Page_Home;

        public Page_SystemInfo Page_SystemInfo;
        public Page_Battery Page_Battery;
        public Page_ProgrammableKey Page_ProgrammableKey;
        public Page_TouchMode Page_TouchMode;
        public Page_FanControl Page_FanControl;
        public Page_Setting Page_Setting;

        public MainWindow()
        {
            InitializeComponent();

            // SystemEvents is static, so this handler keeps resizing the window after DPI or
            // resolution changes.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            AdjustScale();
            // The back control is hidden because the window opens on the home page.
            Grid_Back.Visibility = Visibility.Hidden;
            // Dragging the title area moves the borderless window.
            AppTitle.MouseLeftButtonDown += (sender, e) => DragMove();

            if (Page_Home == null)
            {
                Page_Home = new Page_Home();
            }
            Frame_Main.Navigate(Page_Home);


            // Bindings on this window resolve against this instance's public members.
            this.DataContext = this;
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        public void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            Frame_Main.Navigate(Page_Home);
            // Goes through App.main, which is this same window when it was created by
            // App.OnStartup.
            App.main.Grid_Back.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Divides the pixel target by the DPI scale to get WPF units. At 150% (DpiScaleX 1.5),
        /// 1100×950 becomes about 733.3×633.3 units, which still renders as 1100×950 pixels. Both
        /// dimensions use the X scale.
        /// </summary>
        private void AdjustScale()
        {
            DpiScale scale = VisualTreeHelper.GetDpi(this);
            double measurement = scale.DpiScaleX;

            // Set the main Viewbox dimensions
            Viewbox_Main.Height = WindowSize.Height / measurement;
            Viewbox_Main.Width = WindowSize.Width / measurement;

            // Define the main page
            Height = Viewbox_Main.Height;
            Width = Viewbox_Main.Width;

            ///Set the starting position of the main page to the top-left corner
            Left = 0;
            Top = 0;
        }
    }
}
