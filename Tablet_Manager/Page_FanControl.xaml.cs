/*
 * Lets the user set five fan-speed percentages and shows the live fan RPM. Loading the page copies
 * the stored settings from FanControl into the five buttons' Tag and Content and starts a
 * one-second timer; unloading stops and disposes it. Clicking a button opens a dropdown of radio
 * buttons limited to values between its neighbours' settings, so a choice cannot pass them;
 * picking one changes only that button. Apply copies the button Tags into
 * FanControl.FanSpeedSetting, and Cancel reloads them from the ini.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using WinForms = System.Windows.Forms;
using static Tablet_manager.FanControl;

namespace Tablet_manager
{
    /// <summary>
    /// Page_FanControl.xaml 的互動邏輯
    /// </summary>
    public partial class Page_FanControl : System.Windows.Controls.Page
    {
        /// <summary>
        /// System.Threading timer; its callback runs on a thread-pool thread, so Update_FanSpeed
        /// has to reach the UI through the Dispatcher.
        /// </summary>
        private Timer Timer_UpdateFanSpeed;
        /// <summary>
        /// The only percentages the dropdown can offer.
        /// </summary>
        List<byte> Values = new List<byte> { 0, 30, 40, 50, 60, 70, 80, 90, 100 };
        /// <summary>
        /// Button whose dropdown is open; RadioButton_Click writes the chosen value back to it.
        /// </summary>
        System.Windows.Controls.Button Button_Select;
        public Page_FanControl()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads the settings so the buttons drop any unapplied choices from an earlier
            // visit.
            Button_Cancel_Click(null, null);

            // The null check keeps a repeated Loaded event from starting a second timer.
            if (Timer_UpdateFanSpeed == null)
            {
                Timer_UpdateFanSpeed = new Timer(Update_FanSpeed, null, 0, 1000);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Timer_UpdateFanSpeed != null)
            {
                Timer_UpdateFanSpeed.Change(Timeout.Infinite, Timeout.Infinite);
                Timer_UpdateFanSpeed.Dispose();
                Timer_UpdateFanSpeed = null;
            }
        }

        private void Button_FanControl_Click(object sender, RoutedEventArgs e)
        {
            Button_Select = (System.Windows.Controls.Button)sender;

            // Bounds come from the neighbouring buttons, found by changing the last digit of the
            // name: for Button_FanControl_3 they are the Tags of _2 and _4; button 1 uses 0 and
            // button 5 uses 100.
            byte min_value = Button_Select.Name.Last() == '1' ? (byte)0 : byte.Parse(((System.Windows.Controls.Button)this.FindName(Button_Select.Name.Replace(Button_Select.Name.Last(), (char)(Button_Select.Name.Last() - 1)))).Tag.ToString());
            byte max_value = Button_Select.Name.Last() == '5' ? (byte)100 : byte.Parse(((System.Windows.Controls.Button)this.FindName(Button_Select.Name.Replace(Button_Select.Name.Last(), (char)(Button_Select.Name.Last() + 1)))).Tag.ToString());

            StackPanel_Items.Children.Clear();
            foreach (var item in Values)
            {
                // Both bounds are included: neighbours at 40 and 70 give options 40, 50, 60 and
                // 70.
                if (item >= min_value && item <= max_value)
                {
                    System.Windows.Controls.RadioButton radio = new System.Windows.Controls.RadioButton()
                    {
                        Tag = item,
                        Content = item.ToString() + "%",
                        Width = 220,
                        Style = (System.Windows.Style)this.Resources["Style_RadioButton_DropdownItem"],
                    };
                    radio.Click += RadioButton_Click;
                    StackPanel_Items.Children.Add(radio);
                }
            }

            // Pre-checks the option equal to the button's current value.
            StackPanel_Items.Children.OfType<System.Windows.Controls.RadioButton>().FirstOrDefault(x => (byte)x.Tag == (byte)Button_Select.Tag).IsChecked = true;
            if (StackPanel_Items.Children.Count > 4)
            {
                // Scrolls in proportion to the checked item's index: the first gives 0 and the
                // last the full (count − 4) × 90; with 7 items and index 3 the offset is 3 × 90 ×
                // 3 / 6 = 135.
                ScrollViewer_Dropdown.ScrollToVerticalOffset((StackPanel_Items.Children.Count - 4) * 90.0 * StackPanel_Items.Children.OfType<System.Windows.Controls.RadioButton>().ToList().FindIndex(rb => rb.IsChecked.GetValueOrDefault()) / (StackPanel_Items.Children.Count - 1));
            }
            // Left and right margins always sum to 876, so the dropdown keeps its width and only
            // shifts to sit by the clicked button.
            Border_Items.Margin = new Thickness(Button_Select.Margin.Left + 214, Border_Items.Margin.Top, 662 - Button_Select.Margin.Left, Border_Items.Margin.Bottom);
            Border_SelectItem.Visibility = Visibility.Visible;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            FanControl.GetSettingsFromIni();
            Button_FanControl_1.Tag = FanControl.FanSpeedSetting.T1;
            Button_FanControl_2.Tag = FanControl.FanSpeedSetting.T2;
            Button_FanControl_3.Tag = FanControl.FanSpeedSetting.T3;
            Button_FanControl_4.Tag = FanControl.FanSpeedSetting.T4;
            Button_FanControl_5.Tag = FanControl.FanSpeedSetting.T5;

            Button_FanControl_1.Content = FanControl.FanSpeedSetting.T1.ToString() + "%";
            Button_FanControl_2.Content = FanControl.FanSpeedSetting.T2.ToString() + "%";
            Button_FanControl_3.Content = FanControl.FanSpeedSetting.T3.ToString() + "%";
            Button_FanControl_4.Content = FanControl.FanSpeedSetting.T4.ToString() + "%";
            Button_FanControl_5.Content = FanControl.FanSpeedSetting.T5.ToString() + "%";
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Only the in-memory settings object is updated, from whatever values the buttons
            // currently hold.
            FanControl.FanSpeedSetting.T1 = (byte)Button_FanControl_1.Tag;
            FanControl.FanSpeedSetting.T2 = (byte)Button_FanControl_2.Tag;
            FanControl.FanSpeedSetting.T3 = (byte)Button_FanControl_3.Tag;
            FanControl.FanSpeedSetting.T4 = (byte)Button_FanControl_4.Tag;
            FanControl.FanSpeedSetting.T5 = (byte)Button_FanControl_5.Tag;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton radio = (System.Windows.Controls.RadioButton)sender;
            // Changes only the button; FanControl stays untouched until Apply.
            Button_Select.Tag = radio.Tag;
            Button_Select.Content = radio.Tag.ToString() + "%";

            Border_SelectItem.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A mouse press on the overlay closes the dropdown without changing any value.
        /// </summary>
        private void Border_SelectItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Border_SelectItem.Visibility = Visibility.Hidden;
        }

        private void Update_FanSpeed(object sender)
        {       
            // Dispatcher.Invoke blocks the timer thread until the UI thread sets the text; the RPM
            // is truncated to an int.
            this.Dispatcher.Invoke(() => TextBlock_FanSpeed.Text = ((int)FanControl.CurrentFanSpeed.CurrentFanRpm).ToString() + " RPM"); 
        }
    }
}
