// Stand-in for Windows' Task Scheduler type library (taskschd.dll), compiled only by dotnet
// builds, where no COM is available. It holds just the types and members that App.xaml.cs uses
// and keeps registered tasks in memory for the life of the process; nothing reaches Windows.
using System;
using System.Collections.Generic;
using System.IO;

namespace TaskScheduler
{
    public enum _TASK_LOGON_TYPE { TASK_LOGON_INTERACTIVE_TOKEN }
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_HIGHEST }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_LOGON }
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC }
    public enum _TASK_CREATION { TASK_CREATE_OR_UPDATE }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        IRegisteredTask GetTask(string path);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface IRegisteredTask { }

    public interface ITaskDefinition
    {
        Principal Principal { get; }
        TriggerCollection Triggers { get; }
        ActionCollection Actions { get; }
        TaskSettings Settings { get; }
    }

    public interface IExecAction
    {
        string Path { get; set; }
    }

    public class TaskScheduler : ITaskService
    {
        private static readonly Dictionary<string, TaskFolder> Folders = new Dictionary<string, TaskFolder>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Connect does nothing in this stub, while the real service connects to the Task Scheduler
        /// and fails when it cannot.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password) { }

        public ITaskFolder GetFolder(string path)
        {
            lock (Folders)
            {
                // An unknown folder path is created here, unlike the real GetFolder, which fails
                // for a folder that does not exist.
                if (!Folders.TryGetValue(path, out TaskFolder folder))
                {
                    Folders[path] = folder = new TaskFolder();
                }
                return folder;
            }
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }
    }

    public class TaskFolder : ITaskFolder
    {
        private readonly Dictionary<string, IRegisteredTask> Tasks = new Dictionary<string, IRegisteredTask>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Throws for a name that is not registered, as the Windows scheduler does.
        /// </summary>
        public IRegisteredTask GetTask(string path)
        {
            lock (Tasks)
            {
                if (!Tasks.TryGetValue(path, out IRegisteredTask task))
                {
                    throw new FileNotFoundException("The task is not registered.", path);
                }
                return task;
            }
        }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            lock (Tasks)
            {
                // The flags, user, password, logon type and security descriptor are ignored, and
                // the definition is stored without the validation the real scheduler performs.
                return Tasks[path] = new RegisteredTask { Definition = definition };
            }
        }
    }

    public class RegisteredTask : IRegisteredTask
    {
        public ITaskDefinition Definition { get; set; }
    }

    public class TaskDefinition : ITaskDefinition
    {
        public Principal Principal { get; } = new Principal();
        public TriggerCollection Triggers { get; } = new TriggerCollection();
        public ActionCollection Actions { get; } = new ActionCollection();
        public TaskSettings Settings { get; } = new TaskSettings();
    }

    public class Principal
    {
        public string UserId { get; set; }
        public _TASK_LOGON_TYPE LogonType { get; set; }
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public bool StartWhenAvailable { get; set; }
    }

    public class LogonTrigger { }

    public class ExecAction : IExecAction
    {
        public string Path { get; set; }
    }

    public class TriggerCollection : List<object>
    {
        public object Create(_TASK_TRIGGER_TYPE2 type)
        {
            // The type argument is ignored and every call adds a LogonTrigger, whereas the real
            // Create builds a trigger of the requested type.
            var trigger = new LogonTrigger();
            Add(trigger);
            return trigger;
        }
    }

    public class ActionCollection : List<object>
    {
        public object Create(_TASK_ACTION_TYPE type)
        {
            var action = new ExecAction();
            Add(action);
            return action;
        }
    }
}
