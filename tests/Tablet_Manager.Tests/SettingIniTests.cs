/*
 * Checks the Setting.ini beside the test binaries. ProgramKey_Items must map every
 * programmable-key function code once, except the two extra launch slots, and the stop-charging
 * section must offer 100.
 */
using System.Collections.Generic;
using System.Linq;
using Tablet_manager;
using Xunit;

namespace Tablet_Manager.Tests
{
    public class SettingIniTests
    {
        /// <summary>
        /// Parses a "label,value" section as Page_ProgrammableKey and BatteryInfo do.
        /// </summary>
        private static Dictionary<byte, string> Items(string section)
        {
            var result = new Dictionary<byte, string>();
            foreach (var item in new IniFile("Setting.ini").ReadSection(section))
            {
                string[] parts = item.Value.Split(',');
                // Each value must be exactly "label,value" with a byte code, so a label that
                // contains a comma fails here.
                Assert.Equal(2, parts.Length);
                Assert.True(byte.TryParse(parts[1], out byte value), item.Value);
                // Dictionary.Add throws on a repeated code, so a duplicate value fails the test.
                result.Add(value, parts[0]);
            }
            return result;
        }

        [Fact]
        public void ShippedSettingIni_ListsEveryFunction_AndTheDefaultStopChargingLimit()
        {
            var functions = Items("ProgramKey_Items");
            // Each function once; launch codes 14 and 15 are 13 plus the key index, not items.
            var launchSlots = new[] { C_ProgramKeyManager.enum_ProgramKey.LaunchProgram2, C_ProgramKeyManager.enum_ProgramKey.LaunchProgram3 };
            // Comparing the sorted codes with the enum's values minus the two launch slots
            // requires each function to appear once and nothing else to appear.
            Assert.Equal(
                System.Enum.GetValues(typeof(C_ProgramKeyManager.enum_ProgramKey)).Cast<C_ProgramKeyManager.enum_ProgramKey>().Except(launchSlots).Select(x => (byte)x),
                functions.Keys.OrderBy(x => x));
            Assert.Contains("Launch", functions[(byte)C_ProgramKeyManager.enum_ProgramKey.LaunchProgram1]);

            Assert.Contains((byte)100, Items("Battery_StopCharging_Items").Keys);
        }
    }
}
