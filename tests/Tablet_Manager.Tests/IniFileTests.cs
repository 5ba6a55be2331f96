/*
 * Exercises IniFile against a temporary file in the application's base directory, which is the
 * same folder IniFile resolves its file name against. Each test instance gets its own file name,
 * and Dispose deletes that file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tablet_Manager.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps tests from sharing a file, since xUnit builds a fresh
        /// class instance for every test.
        /// </summary>
        private readonly string FileName = "IniFileTests_" + Guid.NewGuid().ToString("N") + ".ini";

        private string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        public void Dispose()
        {
            // File.Delete does not throw for an absent file, so a test that never creates the file
            // still cleans up.
            File.Delete(FilePath);
        }

        [Fact]
        public void Read_GivesTheDefault_ForAMissingFileSectionOrKey()
        {
            var ini = new IniFile(FileName);
            Assert.Equal("d", ini.Read("Battery_Limit", "Limit", "d"));
            // Before the file exists, ReadSection gives null rather than an empty list.
            Assert.Null(ini.ReadSection("Battery_Limit"));

            File.WriteAllLines(FilePath, new[] { "[Battery_Limit]", "Limit=2" });
            Assert.Equal("d", ini.Read("Other", "Limit", "d"));
            Assert.Equal("d", ini.Read("Battery_Limit", "Other", "d"));
            Assert.Null(ini.ReadSection("Other"));
        }

        [Fact]
        public void Write_ThenRead_ThroughASecondInstance_KeepsOtherSectionsAndKeys()
        {
            File.WriteAllLines(FilePath, new[] { "; kept", "[Touch]", "TouchMode=Mode0", "TouchState=TouchEnable", "", "[Battery_Limit]", "Limit=3" });
            var ini = new IniFile(FileName);
            // The lower-case names still match the existing [Touch] section and TouchMode key, but
            // the replaced line takes the key as passed, so the file then holds touchmode=Mode1.
            ini.Write("touch", "touchmode", "Mode1");
            // Added lands after TouchState and before the blank line, because Write steps back
            // over the section's trailing blank lines.
            ini.Write("Touch", "Added", "1");
            // A missing section is appended at the end of the file as its header followed by the
            // key.
            ini.Write("FanSpeedSetting", "T1", "30");

            var other = new IniFile(FileName);
            Assert.Equal("Mode1", other.Read("Touch", "TouchMode", ""));
            Assert.Equal("TouchEnable", other.Read("TOUCH", "TOUCHSTATE", ""));
            Assert.Equal("1", other.Read("Touch", "Added", ""));
            Assert.Equal("3", other.Read("Battery_Limit", "Limit", ""));
            Assert.Equal("30", other.Read("FanSpeedSetting", "T1", ""));
            // The comment line, the blank line and the untouched section all stay in place,
            // unchanged.
            Assert.Equal(new[] { "; kept", "[Touch]", "touchmode=Mode1", "TouchState=TouchEnable", "Added=1", "", "[Battery_Limit]", "Limit=3", "[FanSpeedSetting]", "T1=30" },
                File.ReadAllLines(FilePath));
        }

        [Fact]
        public void ReadSection_GivesTheEntriesInFileOrder()
        {
            File.WriteAllLines(FilePath, new[] { "[ProgramKey_Items]", "Item1=Volume +,9", "Item0=Disable,0", "[Next]", "Item2=x,2" });
            // Section lookup ignores case, and entries come back in file order, unsorted, and stop
            // at the next header.
            var items = new IniFile(FileName).ReadSection("programkey_items");
            Assert.Equal(new[] { "Item1", "Item0" }, items.Select(x => x.Key));
            Assert.Equal(new[] { "Volume +,9", "Disable,0" }, items.Select(x => x.Value));
        }
    }
}
