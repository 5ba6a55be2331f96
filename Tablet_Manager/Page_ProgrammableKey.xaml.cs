/*
 * Lets the user pick a function for each programmable key and apply the choices to the EC. On
 * load, the function list is rebuilt from the ProgramKey_Items ini section and shown as radio
 * buttons in a dropdown. Button_Cancel_Click reloads the keys from the ini files and redraws the
 * key buttons. Clicking a key button opens the dropdown for that key, and picking an item edits
 * the shared C_ProgramKeyManager key objects. Apply writes them out. A snapshot of the last
 * applied values decides whether the Apply button is enabled.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tablet_manager
{
    public partial class Page_ProgrammableKey : Page
    {
        /// <summary>
        /// The numbers match C_ProgramKeyManager.enum_ProgramKey. Launch_program and
        /// Launch_program_1_F17 share 13, which is the single Launch item offered in the list.
        /// </summary>
        public enum enum_Function : int
        {
            Disable = 0,
            Barcode_Scanner = 1,
            Scan_Code_F14 = 2,
            Scan_Code_F15 = 3,
            Scan_Code_F16 = 4,
            Ctrl_Alt_Del_key = 5,
            Toggle_silence_mode = 6,
            Rotation_lock = 7,
            Windows_key = 8,
            VolUp = 9,
            VolDown = 10,
            BrightnessUp = 11,
            Brightness_Down = 12,
            Launch_program = 13,
            Launch_program_1_F17 = 13,
            Launch_program_2_F18 = 14,
            Launch_program_3_F19 = 15,
            Toggle_TP = 16,
        }

        /// <summary>
        /// The key button whose dropdown is open. RadioButton_Click reads its name and writes its
        /// Tag and Content, so a key button must be clicked first.
        /// </summary>
        private Button Button_Select;

        /// <summary>
        /// These entries are only a starting set: Page_Loaded clears the dictionary and refills it
        /// from the ini. Keys are function bytes and values are display names.
        /// </summary>
        private System.Collections.Generic.Dictionary<byte, string> Dict_FunctionStrings = new System.Collections.Generic.Dictionary<byte, string>()
        {
            { (byte)enum_Function.Disable, "Disable" },
            { (byte)enum_Function.Barcode_Scanner, "Barcode Scanner" },
            { (byte)enum_Function.Scan_Code_F14, "F14 Key" },
            { (byte)enum_Function.Scan_Code_F15, "F15 Key" },
            { (byte)enum_Function.Scan_Code_F16, "F16 Key" },
            { (byte)enum_Function.Ctrl_Alt_Del_key, "Ctrl + Alt + Del Keys" },
            { (byte)enum_Function.Toggle_silence_mode, "Enable/Disable Silence Mode" },
            { (byte)enum_Function.Rotation_lock, "Rotation Lock" },
            { (byte)enum_Function.Windows_key, "Windows Key" },
            { (byte)enum_Function.VolUp, "Volume +" },
            { (byte)enum_Function.VolDown, "Volume -" },
            { (byte)enum_Function.BrightnessUp, "Brightness +" },
            { (byte)enum_Function.Brightness_Down, "Brightness -" },
            { (byte)enum_Function.Launch_program_1_F17, "Launch program" },
            { (byte)enum_Function.Toggle_TP, "Enable Touch Mode" },
        };

        /// <summary>
        /// These are the same objects as C_ProgramKeyManager.Fn1 to Fn5, so edits made here are
        /// what ApplyProgramKeySettings writes. Index i pairs with the i-th key button.
        /// </summary>
        private System.Collections.Generic.List<C_ProgramKeyManager.ProgramKey> Keys = new System.Collections.Generic.List<C_ProgramKeyManager.ProgramKey>()
        {
            C_ProgramKeyManager.Fn1,
            C_ProgramKeyManager.Fn2,
            C_ProgramKeyManager.Fn3,
            C_ProgramKeyManager.Fn4,
            C_ProgramKeyManager.Fn5,
        };
        /// <summary>
        /// Values and program paths as of the last load or successful apply, one entry per key,
        /// compared by UpdateApplyButtonState.
        /// </summary>
        private readonly System.Collections.Generic.List<byte> AppliedKeyValues = new System.Collections.Generic.List<byte>();
        private readonly System.Collections.Generic.List<string> AppliedKeyPrograms = new System.Collections.Generic.List<string>();

        public Page_ProgrammableKey()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each entry in ProgramKey_Items must read "name,number", for example "Volume +,9".
        /// Entries with a comma inside the name, or a number outside 0 to 255, are skipped.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Load Function Strings from ini
            Dict_FunctionStrings.Clear();
            var items = App.SettingIni.ReadSection("ProgramKey_Items");
            if (items != null)
            {
                foreach (var item in items)
                {
                    var parts = item.Value.Split(',');
                    if (parts.Length == 2)
                    {
                        string name = parts[0];
                        if (byte.TryParse(parts[1], out byte value))
                        {
                            // A number used twice in the section makes Dictionary.Add throw.
                            Dict_FunctionStrings.Add(value, name);
                        }
                    }
                }
            }

            //Generate RadioButoon items
            StackPanel_Items.Children.Clear();
            foreach (var f in Dict_FunctionStrings)
            {
                // Tag holds the function byte as a boxed byte, which the (byte) unboxing casts in
                // the click handler rely on.
                RadioButton rb = new RadioButton
                {
                    Tag = f.Key,
                    Content = f.Value,
                    Width = 896,
                    Style = (Style)this.Resources["Style_RadioButton_DropdownItem"]
                };
                rb.Click += new RoutedEventHandler(RadioButton_Click);
                StackPanel_Items.Children.Add(rb);
            }
            // This reuses the cancel logic to load the settings, label the key buttons and set the
            // Apply button state.
            Button_Cancel_Click(null, null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The key number is the last character of the button's name, so key button names must end
        /// in a digit from 1 to 5. The dropdown's vertical offset grows with the selected item's
        /// position in the list.
        /// </summary>
        private void Button_ProgrammableKey_Click(object sender, RoutedEventArgs e)
        {
            Button_Select = (Button)sender;

            // Filter items, only the first three keys could use "Launch program" function
            try
            {
                // First throws if there is no item with value 13, and the catch then leaves every
                // item visible.
                RadioButton rbn_LaunchProgram = StackPanel_Items.Children.OfType<RadioButton>()
                    .First(x => (byte)x.Tag == (byte)enum_Function.Launch_program);
                if (rbn_LaunchProgram != null)
                {
                    rbn_LaunchProgram.Visibility = Visibility.Visible; // Show the item
                    // Example: a button named ending in 4 gives 4 > 3, so the Launch item is
                    // hidden for keys 4 and 5.
                    if (int.Parse(Button_Select.Name.Last().ToString()) > 3)
                    {
                        rbn_LaunchProgram.Visibility = Visibility.Collapsed; // Hide the item for keys 4 and 5
                    }
                }
            }
            catch { }

            // Set selected state
            try
            {
                // Tag is parsed from text because RadioButton_Click can store it as a boxed int.
                // Stored values 13, 14 and 15 all select the one Launch item.
                if (byte.Parse(Button_Select.Tag.ToString()) == (byte)enum_Function.Launch_program
                    || byte.Parse(Button_Select.Tag.ToString()) == (byte)enum_Function.Launch_program_2_F18
                    || byte.Parse(Button_Select.Tag.ToString()) == (byte)enum_Function.Launch_program_3_F19)
                {
                    StackPanel_Items.Children.OfType<RadioButton>().First(x => (byte)x.Tag == (byte)enum_Function.Launch_program).IsChecked = true;
                }
                else
                {
                    StackPanel_Items.Children.OfType<RadioButton>().First(x => (byte)x.Tag == byte.Parse(Button_Select.Tag.ToString())).IsChecked = true;
                }
            }
            catch { }

            // Scroll to selected item
            if (StackPanel_Items.Children.Count > 6)
            {
                // Offset = (count - 6) * 90 * selectedIndex / (count - 1). Example: with 15 items
                // and the 8th selected (index 7), that is 9 * 90 * 7 / 14 = 405; the last item
                // gives 810.
                ScrollViewer_Dropdown.ScrollToVerticalOffset(
                    (StackPanel_Items.Children.Count - 6)
                    * 90d
                    * StackPanel_Items.Children.OfType<RadioButton>().ToList().FindIndex(rb => rb.IsChecked.GetValueOrDefault())
                    / (StackPanel_Items.Children.Count - 1));
            }

            // Show list
            Border_SelectItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Discards unapplied picks by reloading the shared key objects from the ini, then relabels
        /// each button and resets the snapshot.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            C_ProgramKeyManager.GetSettingsFromIni();

            int i = 0;
            // Buttons are paired with Keys by position, so the panel must hold no more buttons
            // than Keys has entries.
            foreach (Button btn in StackPanel_ProgrammableKey.Children.OfType<Button>())
            {
                // A button is usable only for an active key and only when the ini supplied at
                // least one function.
                btn.IsEnabled = Keys[i].isSupported
                    && Keys[i].EcRamOffset != 0
                    && Dict_FunctionStrings.Count > 0;

                if (btn.IsEnabled)
                {
                    // set Tag and Content
                    try
                    {
                        btn.Tag = Keys[i].EcRamValue;
                        if (
                            (Keys[i].EcRamValue == (byte)C_ProgramKeyManager.enum_ProgramKey.LaunchProgram1)
                            || (Keys[i].EcRamValue == (byte)C_ProgramKeyManager.enum_ProgramKey.LaunchProgram2)
                            || (Keys[i].EcRamValue == (byte)C_ProgramKeyManager.enum_ProgramKey.LaunchProgram3)
                        )
                        {
                            // Launch values show the chosen file's name, or the Launch label when
                            // no path is stored. A missing label or an invalid path throws into
                            // the catch below.
                            btn.Content = string.IsNullOrWhiteSpace(Keys[i].UserProgram) ? Dict_FunctionStrings[(byte)enum_Function.Launch_program] : new System.IO.FileInfo(Keys[i].UserProgram).Name;
                        }
                        else
                        {
                            btn.Content = Dict_FunctionStrings[Keys[i].EcRamValue];
                        }
                    }
                    catch
                    {
                        // A value with no label in the dictionary only shows as Disable;
                        // Keys[i].EcRamValue keeps the value read from the ini.
                        btn.Tag = (byte)enum_Function.Disable;
                        btn.Content = "Disable";
                    }
                }
                else
                {
                    btn.Tag = (byte)enum_Function.Disable;
                    btn.Content = "Disable";
                }

                i++;
            }

            SyncAppliedSnapshotFromKeys();
            UpdateApplyButtonState();
        }

        /// <summary>
        /// The snapshot moves only on success, so after a failed or empty apply the Apply button
        /// stays enabled for a retry.
        /// </summary>
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (C_ProgramKeyManager.ApplyProgramKeySettings())
            {
                SyncAppliedSnapshotFromKeys();
                UpdateApplyButtonState();
            }
        }

        /// <summary>
        /// Applies the picked function to the key of Button_Select. Launch items first ask for a
        /// program file, and cancelling that dialog closes the list without changing the key.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Converts the digit at the end of the button name to a zero-based index into Keys,
            // for example 2 becomes 1.
            int keyIndex = int.Parse(Button_Select.Name.Last().ToString()) - 1;

            // The Launch path is chosen by the item's display name from the ini, not by its
            // number.
            if (Dict_FunctionStrings[byte.Parse(rb.Tag.ToString())].Contains("Launch"))
            {
                string defaultPath = "";
                // The file dialog opens in the folder of the program already set for this key, or
                // on the desktop when that file does not exist.
                if (System.IO.File.Exists(Keys[keyIndex].UserProgram))
                {
                    defaultPath = new System.IO.FileInfo(Keys[keyIndex].UserProgram).DirectoryName;
                }
                else
                {
                    defaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                }

                OpenFileDialog ofd = new OpenFileDialog
                {
                    InitialDirectory = defaultPath
                };
                if (!ofd.ShowDialog().GetValueOrDefault())
                {
                    Border_SelectItem.Visibility = Visibility.Collapsed;
                    UpdateApplyButtonState();
                    return;
                }

                // 確定 Custom Program
                Button_Select.Tag = byte.Parse(rb.Tag.ToString()) + keyIndex;
                Button_Select.Content = ofd.SafeFileName;
                // Tag was set to the item value plus keyIndex as an int, so key 1 gets 13, key 2
                // gets 14 and key 3 gets 15, matching LaunchProgram1 to LaunchProgram3.
                Keys[keyIndex].EcRamValue = byte.Parse(Button_Select.Tag.ToString());
                Keys[keyIndex].UserProgram = ofd.FileName;
            }
            else
            {
                Button_Select.Tag = byte.Parse(rb.Tag.ToString());
                Button_Select.Content = rb.Content;
                Keys[keyIndex].EcRamValue = byte.Parse(Button_Select.Tag.ToString());
                // A non-launch function clears the stored path so it no longer counts as a change
                // or gets saved.
                Keys[keyIndex].UserProgram = "";
            }

            Border_SelectItem.Visibility = Visibility.Collapsed;
            UpdateApplyButtonState();
        }

        /// <summary>
        /// Clicking outside the list closes it with no edit, so the Apply state does not need
        /// updating.
        /// </summary>
        private void Border_SelectItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border_SelectItem.Visibility = Visibility.Collapsed;
        }

        private void SyncAppliedSnapshotFromKeys()
        {
            AppliedKeyValues.Clear();
            AppliedKeyPrograms.Clear();

            foreach (var key in Keys)
            {
                AppliedKeyValues.Add(key.EcRamValue);
                // Null paths are stored as empty, which matches the null handling in the
                // comparison.
                AppliedKeyPrograms.Add(key.UserProgram ?? string.Empty);
            }
        }

        /// <summary>
        /// Enables Apply only when some active key differs from the snapshot in value or in path;
        /// paths are compared ignoring case. Inactive keys are ignored.
        /// </summary>
        private void UpdateApplyButtonState()
        {
            if (Dict_FunctionStrings.Count == 0)
            {
                Button_Apply.IsEnabled = false;
                return;
            }

            bool hasActiveKeys = false;
            bool hasChanges = false;

            for (int i = 0; i < Keys.Count; i++)
            {
                bool isActiveKey = Keys[i].isSupported && Keys[i].EcRamOffset != 0;
                if (!isActiveKey)
                {
                    continue;
                }

                hasActiveKeys = true;

                // A snapshot shorter than Keys counts as a change.
                if (i >= AppliedKeyValues.Count || i >= AppliedKeyPrograms.Count)
                {
                    hasChanges = true;
                    break;
                }

                if (
                    (Keys[i].EcRamValue != AppliedKeyValues[i]) ||
                    (!string.Equals(Keys[i].UserProgram ?? string.Empty, AppliedKeyPrograms[i], StringComparison.OrdinalIgnoreCase))
                )
                {
                    hasChanges = true;
                    break;
                }
            }

            Button_Apply.IsEnabled = hasActiveKeys && hasChanges;
        }
    }
}
