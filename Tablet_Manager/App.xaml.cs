/*
 * Starts the tablet manager. On models that SystemInfo reports as supported, it launches the
 * elevated background service if no process of that name is running, allows only one instance
 * through a named mutex, and registers a scheduled logon task for the service. It then enables
 * per-monitor DPI awareness and shows the single MainWindow. Static fields (the window, log
 * writer, WMI helper and two ini files) act as shared state reached through App.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using TaskScheduler;
using Tablet_Manager;

namespace Tablet_manager
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the single MainWindow created in OnStartup; other code reaches the window through
        /// App.main, as MainWindow.Button_Back_Click does.
        /// </summary>
        public static MainWindow main;

        private const string Guid = "{F253EE60-6DD9-4A39-82A0-7E0993048433}";
        /// <summary>
        /// Named system-wide mutex, so every process of this app opens the same object; being
        /// static, the instance that acquires it keeps it for the life of the process.
        /// </summary>
        private static Mutex mutex = new Mutex(false, Guid);
        /// <summary>
        /// Taken from the first AssemblyTitleAttribute found on the entry assembly.
        /// </summary>
        public static readonly string sAppTitleName = ((AssemblyTitleAttribute)Assembly.GetEntryAssembly()
            .GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0])
            .Title;

        public static LogWriter logWriter = new LogWriter();

        public static WmiHelper Wmi = new WmiHelper();
        public static IniFile SettingIni = new IniFile("Setting.ini");
        public static IniFile SysIni = new IniFile("SysInfo.ini");

        [DllImport("Shcore.dll")]
        private static extern int SetProcessDpiAwareness(PROCESS_DPI_AWARENESS awareness);

        // Matches the Win32 API enum values.
        private enum PROCESS_DPI_AWARENESS
        {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            #region Only one instance application

            // The cache is refreshed first so that ModelSupport below reflects the current
            // machine.
            SystemInfo.UpdateCache();

            if (SystemInfo.ModelSupport)
            {
                // GetProcessesByName matches names without an extension, so the full path is cut
                // down to the bare file name, for example "Tablet_Manager_Service".
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Service_Name)).Length == 0)
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(Service_Name);
                    processStartInfo.UseShellExecute = true;
                    // The "runas" verb asks UAC for elevation and only takes effect with
                    // UseShellExecute set to true.
                    processStartInfo.Verb = "runas";
                    // Declining the elevation prompt throws; the app then starts without the
                    // service.
                    try
                    {
                        Process.Start(processStartInfo);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }

                // WaitOne(0) only tests the mutex without waiting; false means another instance
                // holds it, so this one exits with code 0. The service check above has already run
                // by then.
                if (!mutex.WaitOne(0, false))
                {
                    mutex.Close();
                    mutex.Dispose();

                    Environment.Exit(0);
                }

                // Only the instance that holds the mutex gets this far.
                Create_ServiceTask();
            }

            #endregion

            // Called before any window is created, because DPI awareness must be set before the
            // process creates windows.
            SetPerMonitorDpiAwareness();
            base.OnStartup(e);
            if (main == null)
            {
                main = new MainWindow();
            }
            main.Show();
        }

        /// <summary>
        /// Absolute path in the application's base directory; used for the process check, the
        /// elevated launch and the scheduled task action.
        /// </summary>
        private string Service_Name = AppDomain.CurrentDomain.BaseDirectory + "Tablet_Manager_Service.exe";
        private void SetPerMonitorDpiAwareness()
        {
            // Per Monitor DPI Awareness
            // Windows 8.1 API
            // win32 desktop application only
            // 문서상 app에서 호출시 error
            try
            {
                // The catch covers calls that cannot run, such as a missing Shcore.dll on older
                // Windows; the returned HRESULT is ignored.
                SetProcessDpiAwareness(
                    PROCESS_DPI_AWARENESS.Process_Per_Monitor_DPI_Aware);

            }
            catch { }
        }

        /// <summary>
        /// Registers a task in the root scheduler folder that runs the service at user logon.
        /// GetTask throws when no such task exists, and the empty catch turns that into a null
        /// task. An existing task is left unchanged, even though the registration flag would allow
        /// an update.
        /// </summary>
        private void Create_ServiceTask()
        {
            //set task name
            string my_taskname = "TabletManagerService";

            //creates a new instance of the scheduler
            ITaskService scheduler = new TaskScheduler.TaskScheduler();

            //connect to the scheduler (Vista/Server 2008 +)
            scheduler.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            //get the folder where to list the task
            ITaskFolder folder = scheduler.GetFolder("\\");

            IRegisteredTask task = null;
            try
            {
                //get the task if already present
                task = folder.GetTask(my_taskname);
            }
            catch
            {
            }

            //if not already present, creates it
            if (task == null)
            {
                //creates the task
                ITaskDefinition taskdefinition = scheduler.NewTask(0);
                //creates the principal
                taskdefinition.Principal.UserId = null;
                // An interactive token with the highest run level runs the service elevated in the
                // logged-on user's session.
                taskdefinition.Principal.LogonType = _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
                taskdefinition.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;


                //creates a trigger that launch at user logon
                taskdefinition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);


                //create the action
                IExecAction action1 = (IExecAction)taskdefinition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                // The path is quoted so that an install directory containing spaces is still
                // treated as a single path.
                action1.Path = @"""" + Service_Name + @"""";

                // These three settings let the task start and keep running on battery, and
                // StartWhenAvailable runs a missed start as soon as possible.
                taskdefinition.Settings.DisallowStartIfOnBatteries = false;
                taskdefinition.Settings.StopIfGoingOnBatteries = false;
                taskdefinition.Settings.StartWhenAvailable = true;

                //register (add) the task using the credentials of the current user
                folder.RegisterTaskDefinition(
                    my_taskname,
                    taskdefinition,
                    (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                    null,
                    null,
                    _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN,
                    null
                    );
            }
        }
    }
}
