using System;
using System.IO;
using System.Reflection;

namespace Tablet_Manager
{
    class LogWriter
    {
        private static object LogLocker = new object();
        private const string ALotOfEqual = "============================================================";

        /// <summary>
        /// The default name is built once per instance from the current year and month, so an
        /// instance kept alive across a month boundary keeps writing to the earlier month's file.
        /// </summary>
        private string FileName = "TabletManager_Log_" + DateTime.Now.Year.ToString("D4") + "_" + DateTime.Now.Month.ToString("D2") + ".txt";
        private DateTimeOffset ElapsedTime = DateTime.Now;

        public LogWriter(string _FileName)
        {
            FileName = _FileName;
        }

        public LogWriter()
        {
        }

        public void Log_Write(string writeData)
        {
            try
            {
                string ExePath = "";
                lock (LogLocker)
                {
                    // 組裝出正確的檔案目錄，以防無法即時改變 TM500 日誌檔案的位置
                    if (Assembly.GetExecutingAssembly().Location.IndexOf("P13_Coreliquid.exe") >= 0)
                    {
                        ExePath = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    else
                    {
                        ExePath = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    // Both branches resolve to the application base directory, so the file always
                    // lands next to the executable and is opened for appending.
                    using (StreamWriter file = new StreamWriter(ExePath + FileName, true))
                    {
                        // The bracketed figure is the time since the previous write, or since
                        // construction, formatted with "sfff": 2.345 seconds prints as 2345, and
                        // any whole minutes are dropped.
                        file.WriteLine(DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.fff") + "(" + (((DateTimeOffset)DateTime.Now) - ElapsedTime).ToString("sfff") + ")\t//" + writeData);
                        file.Close();
                        file.Dispose();
                    }

                    // Each write resets the reference point, so the next entry shows only the gap
                    // since this one.
                    ElapsedTime = DateTime.Now;
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
