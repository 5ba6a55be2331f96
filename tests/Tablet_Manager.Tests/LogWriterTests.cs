/*
 * Checks that LogWriter appends one line per Log_Write call to a file of the given name in the
 * base directory, with each line ending in a tab, two slashes and the message.
 */
using System;
using System.IO;
using Xunit;

namespace Tablet_Manager.Tests
{
    public class LogWriterTests
    {
        [Fact]
        public void Log_Write_AppendsOneLine_ToItsFileInTheBaseDirectory()
        {
            string fileName = "LogWriterTests_" + Guid.NewGuid().ToString("N") + ".txt";
            // Built as LogWriter builds it: on .NET Framework BaseDirectory ends with a separator.
            string path = AppDomain.CurrentDomain.BaseDirectory + fileName;
            try
            {
                var logWriter = new LogWriter(fileName);
                logWriter.Log_Write("first");
                logWriter.Log_Write("second");

                string[] lines = File.ReadAllLines(path);
                // The file name is new, so exactly two lines means each call wrote one line and
                // nothing else.
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("\t//first", lines[0]);
                Assert.EndsWith("\t//second", lines[1]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
