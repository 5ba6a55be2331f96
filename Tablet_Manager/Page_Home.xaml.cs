/*
 * Shows the home page's function buttons and opens the matching page inside MainWindow. On
 * unsupported models only the system-information button stays usable; otherwise the fan-control
 * button appears only when the system ini marks Fan1 as supported.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using static Tablet_manager.SystemInfo;

namespace Tablet_manager
{
    /// <summary>
    /// Page_Home.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Home : System.Windows.Controls.Page
    {
        public Page_Home()
        {
            InitializeComponent();
            TextBlock_Version.Text = "Version " + this.GetType().Assembly.GetName().Version;

            // Hidden rather than Collapsed keeps the disabled buttons' space in the wrap panel.
            if (!ModelSupport)
            {
                TextBlock_Warning.Visibility = Visibility.Visible;
                foreach (Button i in WrapPanel_Function.Children.OfType<Button>())
                {
                    if (i != Button_SystemInfo)
                    {
                        i.IsEnabled = false;
                        i.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                // A missing or unparsable entry counts as unsupported.
                Button_FanControl.Visibility = Boolean.TryParse(App.SysIni.Read("FanControl_Supported", "Fan1", "false"), out var Support) && Support ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Button_Function_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Button_FanControl maps to a public MainWindow field Page_FanControl; when no such
            // field exists the click does nothing.
            string pageName = button.Name.Replace("Button_", "Page_");

            var field = typeof(MainWindow).GetField(pageName);
            if (field == null) return;

            // Pages are created on first use and reused afterwards, so their state persists
            // between visits.
            if (field.GetValue(App.main) == null)
            {
                field.SetValue(App.main, Activator.CreateInstance(field.FieldType));
            }

            foreach (string name in App.main.PageNames)
            {
                // Titles are compared ignoring spaces and case, so "Fan Control" matches
                // FanControl; if several titles match, the last one sets the header.
                if (name.Replace(" ", "").ToLower().Contains(button.Name.Replace("Button_", "").ToLower()))
                {
                    App.main.TextBlock_Page.Text = name;
                    App.main.Image_Page.Source = new BitmapImage(new Uri(App.main.Dict_Image_URIs[name]));
                }
            }

            App.main.Grid_Back.Visibility = Visibility.Visible;
            App.main.Frame_Main.Navigate(field.GetValue(App.main));
        }
    }
}
