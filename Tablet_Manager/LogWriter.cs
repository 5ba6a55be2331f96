/*
 * Appends timestamped lines to a text log file in the application's base directory. Each line
 * shows the current time and the time since this instance's previous write. A static lock
 * serializes writes from all instances. Any failure while writing is discarded, so logging never
 * throws to the caller.
 */
using System;
using System.IO;

namespace Tablet_Manager
{
    public class LogWriter
    {
        // 控制Log的全域鎖定標記
        private static object LogLocker = new object();

        /// <summary>
        /// Fixed separator string of sixty '=' characters.
        /// </summary>
        private const string ALotOfEqual = @"============================================================";

        /// <summary>
        /// Default name is built when the instance is created, with the year as four digits and the
        /// month as two, so instances created in different months write to different files.
        /// </summary>
        private string FileName = @"TabletManager_Log_" + DateTime.Now.Year.ToString("D4") + "_" + DateTime.Now.Month.ToString("D2") + ".txt";

        /// <summary>
        /// Time of this instance's last write; it starts at construction, so the first line
        /// measures time since the instance was created.
        /// </summary>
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
                string Path = "";                             

                lock (LogLocker) 
                {                    
                    //取得目前執行檔相對位置
                    if (System.Reflection.Assembly.GetExecutingAssembly().Location.IndexOf("P13_Sybevik.exe") >= 0)
                        Path = AppDomain.CurrentDomain.BaseDirectory;
                    else
                        Path = AppDomain.CurrentDomain.BaseDirectory;
                    //寫入資料

                    using (StreamWriter streamWriter = new StreamWriter(Path + FileName, true))
                    {
                        // The "sfff" format joins the seconds part and the milliseconds part of
                        // the gap, so a gap of 2.345 seconds is written as "2345".
                        streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd H:mm:ss.fff") + "(" + (DateTime.Now - ElapsedTime).ToString("sfff") + ")" + "\t//" + writeData);
                        streamWriter.Close();
                        streamWriter.Dispose();
                    }
                    ElapsedTime = DateTime.Now;
                }
            }
            catch { }
        }
    }
}
