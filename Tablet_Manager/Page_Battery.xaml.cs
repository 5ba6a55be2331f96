/*
 * Battery page that shows live battery readings and lets the user choose a charge upper limit. On
 * load it reads settings from the ini file, resets the limit button to the stored
 * BatteryInfo.Limit, and builds a dropdown of radio buttons from Limit_List. It then refreshes the
 * readings every ten seconds while the page is loaded. The selected limit lives in
 * Button_Limit.Tag, and Apply stays enabled only while that value differs from BatteryInfo.Limit.
 * Which EC write method runs depends on BatteryInfo.EcRamOffset.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;

namespace Tablet_manager
{
    /// <summary>
    /// Page_Battery.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Battery : Page
    {
        /// <summary>
        /// Started in Page_Loaded and stopped in Page_Unloaded, so polling happens only while the
        /// page is shown.
        /// </summary>
        private readonly DispatcherTimer _refreshTimer = new DispatcherTimer();

        public Page_Battery()
        {
            InitializeComponent();

            _refreshTimer.Interval = TimeSpan.FromSeconds(10);
            _refreshTimer.Tick += RefreshTimer_Tick;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BatteryInfo.GetSettingsFromIni();
            // Called with null arguments only to reset Button_Limit's Tag and Content to the
            // stored limit; it uses neither argument.
            Button_Cancel_Click(null, null);
            RefreshBatteryInfo();

            // Cleared first, because Loaded fires again each time the user navigates back to this
            // page, and the items would otherwise be added twice.
            StackPanel_Items.Children.Clear();
            if (BatteryInfo.StopChargingSupported && BatteryInfo.Limit_List.Count > 0)
            {
                Button_Limit.IsEnabled = true;
                Button_Limit.Visibility = Visibility.Visible;
                TextBlock_Stop.Visibility = Visibility.Visible;
                Button_Cancel.Visibility = Visibility.Visible;
                Button_Apply.Visibility = Visibility.Visible;

                foreach (var limit in BatteryInfo.Limit_List)
                {
                    RadioButton rb = new RadioButton();
                    // The limit key is kept in Tag; RadioButton_Click copies it to
                    // Button_Limit.Tag and uses it to look up the label.
                    rb.Tag = limit.Key;
                    rb.Content = limit.Value;
                    rb.Width = 496;
                    rb.Style = (Style)Resources["Style_RadioButton_DropdownItem"];
                    rb.Click += RadioButton_Click;

                    StackPanel_Items.Children.Add(rb);
                }

                // Each item is 90 units tall plus 42 units of padding. Two items give 42 + 180 =
                // 222, and three give 312, which is also the cap used once there are more than
                // three items and the list scrolls.
                if (StackPanel_Items.Children.Count > 3)
                {
                    Border_Dropdown.Height = 312;
                }
                else
                {
                    Border_Dropdown.Height = (42 + 90 * StackPanel_Items.Children.Count);
                }
            }
            else
            {
                Button_Limit.IsEnabled = false;
                Button_Limit.Visibility = Visibility.Hidden;
                TextBlock_Stop.Visibility = Visibility.Hidden;
                Button_Cancel.Visibility = Visibility.Hidden;
                Button_Apply.Visibility = Visibility.Hidden;
            }

            // Runs after the supported and unsupported branches alike, so Apply is disabled when
            // charge limiting is unavailable.
            UpdateApplyButtonState();
            _refreshTimer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _refreshTimer.Stop();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            RefreshBatteryInfo();
        }

        private void RefreshBatteryInfo()
        {
            BatteryInfo.GetBatteryInformation();

            TextBlock_Cycle.Text = BatteryInfo.CycleCount.ToString();
            TextBlock_Capacity.Text = BatteryInfo.Capacity.ToString("0") + " %";
            TextBlock_Voltage.Text = BatteryInfo.Voltage.ToString() + " mV";

            // While charging, the charge rate is shown in place of the discharge current.
            if (BatteryInfo.isCharging)
            {
                TextBlock_Current.Text = BatteryInfo.Current_ChargeRate.ToString() + " mA";
            }
            else
            {
                TextBlock_Current.Text = BatteryInfo.Current.ToString() + " mA";
            }
        }

        private void Button_Limit_Click(object sender, RoutedEventArgs e)
        {
            
            // Checks the radio button whose key matches the limit currently held in
            // Button_Limit.Tag.
            RadioButton selectedRadioButton = StackPanel_Items.Children.OfType<RadioButton>().FirstOrDefault(x => (byte)x.Tag == (byte)((Button)sender).Tag);
            selectedRadioButton.IsChecked = true;

            #region Scroll to selected item
            // The scroll offset scales the checked item's index over the scrollable range. With 5
            // items and index 2, (5−3)·90·2/(5−1) = 90; the last index, 4, gives 180, which is two
            // rows of scroll.
            if ((StackPanel_Items.Children.Count) > 3 )
            {
                //找出currentitem在第幾行(index)並scroll到那行
                ScrollViewer_Dropdown.ScrollToVerticalOffset((StackPanel_Items.Children.Count - 3) * 90d * StackPanel_Items.Children.OfType<RadioButton>().ToList().FindIndex(rb => rb.IsChecked ?? false) / (StackPanel_Items.Children.Count - 1));
            }
            #endregion

            Border_SelectItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Discards an unapplied choice by restoring the stored limit, then updates Apply, which
        /// becomes disabled because the choice now matches.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (BatteryInfo.StopChargingSupported && BatteryInfo.Limit_List.Count > 0)
            {
                Button_Limit.Tag = BatteryInfo.Limit;
                Button_Limit.Content = BatteryInfo.Limit_List[BatteryInfo.Limit];
            }
            UpdateApplyButtonState();
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            bool applySucceeded = false;
            // Each supported EC offset has its own write method. For any other offset nothing is
            // written, applySucceeded stays false and the button state is left as it is.
            if (BatteryInfo.EcRamOffset == 0xEE)
            {
                applySucceeded = BatteryInfo.ApplyBatteryChargingSettings_0xEE((BatteryInfo.enum_BatteryUpperLimit)(byte)Button_Limit.Tag, BatteryInfo.enum_RechargeOffset.Offset_0);
                
            }
            else if (BatteryInfo.EcRamOffset == 0xD7)
            {
                applySucceeded = BatteryInfo.ApplyBatteryChargingSettings((byte)Button_Limit.Tag);

            }

            // The button state is re-checked against BatteryInfo.Limit only after a successful
            // write.
            if (applySucceeded)
            {
                UpdateApplyButtonState();
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;

            Button_Limit.Tag = rb.Tag;
            Button_Limit.Content = BatteryInfo.Limit_List[(byte)rb.Tag];
            // Hiding the overlay closes the dropdown once a choice is made; clicking the overlay
            // itself closes it as well.
            Border_SelectItem.Visibility = Visibility.Hidden;
            UpdateApplyButtonState();
        }


        private void Border_SelectItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border_SelectItem.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Apply is enabled only when limiting is supported, a limit can be read from
        /// Button_Limit.Tag and that limit differs from the stored one.
        /// </summary>
        private void UpdateApplyButtonState()
        {
            if (!BatteryInfo.StopChargingSupported || BatteryInfo.Limit_List.Count <= 0)
            {
                Button_Apply.IsEnabled = false;
                return;
            }

            if (!TryGetSelectedLimit(out byte selectedLimit))
            {
                Button_Apply.IsEnabled = false;
                return;
            }

            Button_Apply.IsEnabled = selectedLimit != BatteryInfo.Limit;
        }

        /// <summary>
        /// A boxed byte is returned directly; any other Tag is parsed from its string form. A null
        /// Tag gives a null string, which byte.TryParse rejects, so the method returns false.
        /// </summary>
        private bool TryGetSelectedLimit(out byte selectedLimit)
        {
            selectedLimit = 0;
            if (Button_Limit.Tag is byte tagByte)
            {
                selectedLimit = tagByte;
                return true;
            }

            return byte.TryParse(Button_Limit.Tag?.ToString(), out selectedLimit);
        }

    }
}
