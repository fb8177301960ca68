// Stand-in for the SpeedRunner host's core services (assembly SpeedCore): only what the plugins
// use.
using System;
using System.IO;
using System.Windows.Threading;
using taltetix.SpeedRunner.Core.Data.Entities;
using taltetix.SpeedRunner.Core.UI;
using taltetix.SpeedRunner.Core.UI.Windows;

namespace taltetix.SpeedRunner.Core
{
    public enum TaskPriority
    {
        BelowNormal = (int)DispatcherPriority.Background
    }

    public static class TaskPool
    {
        /// <summary>
        /// Runs the action later on the calling thread's dispatcher, after the work of higher
        /// priority; a failure is logged.
        /// </summary>
        public static void Delay(Action action, TaskPriority priority)
        {
            Dispatcher.CurrentDispatcher.BeginInvokeSafe(action, (DispatcherPriority)priority);
        }
    }

    public static class Constants
    {
        /// <summary>
        /// The per-user store, %AppData%\SpeedRunner, where the installer puts the plugins.
        /// </summary>
        internal static readonly string PathToStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SpeedRunner");

        public static readonly string PathToCacheHome = Path.Combine(PathToStore, "Cache");
    }

    public static class CoreTools
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// Appends the exception to errors.log in the per-user store.
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(Constants.PathToStore, "errors.log"), $"{DateTime.Now:u} {ex}{Environment.NewLine}");
            }
        }

        public static void WriteErrorLogAsync(Exception ex)
        {
            System.Threading.Tasks.Task.Run(() => WriteErrorLog(ex));
        }
    }
}

namespace taltetix.SpeedRunner.Core.Data
{
    public static class MessageQueue
    {
        /// <summary>
        /// The host stand-in keeps no queue: the message is shown to the user at once.
        /// </summary>
        public static void AddMessage(string text, MessageType type, MessageSeverity severity)
        {
            MsgBox.Show(text, $"{type} {severity}", MsgBox.Icons.Error);
        }
    }
}

namespace taltetix.SpeedRunner.Core.Data.Entities
{
    public enum MessageType
    {
        SDK
    }

    public enum MessageSeverity
    {
        Error
    }
}
