using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;

using taltetix.FastCode;
using taltetix.SpeedRunner.Core;
using taltetix.SpeedRunner.Core.Data;
using taltetix.SpeedRunner.Core.Data.Entities;
using TaskTracker.Controls;
using static taltetix.SpeedRunner.Core.CoreTools;
using static taltetix.SpeedRunner.Core.TaskPool;

namespace TaskTracker
    {
    public partial class TaskTrackerApp : taltetix.SpeedRunner.Core.SDK.Applications.Application
        {
        // Member Variables
        private const String ItemSeparator = "\n";
        private static readonly String StoreFile = Path.Combine(Constants.PathToCacheHome, "task-tracker.bit");

        /// <summary>
        /// The root tasks, in the order of their boxes in TaskPanel.
        /// </summary>
        internal static readonly List<TaskTracker.Core.Task> Tasks = new List<TaskTracker.Core.Task>();

        //
        // Application
        //

        public override String AppName
            {
            get
                {
                return "Task Tracker";
                }
            }

        public override String AppDescription
            {
            get
                {
                return "Simple application to track tasks, their subtasks and progress.";
                }
            protected set
                {
                base.AppDescription = value;
                }
            }

        public override taltetix.SpeedRunner.Core.SDK.Applications.AppCategory Category
            {
            get
                {
                return taltetix.SpeedRunner.Core.SDK.Applications.AppCategory.Utility;
                }
            }

        public override taltetix.SpeedRunner.Core.SDK.Applications.LayoutStrategy LayoutMode
            {
            get
                {
                return taltetix.SpeedRunner.Core.SDK.Applications.LayoutStrategy.StackedApp;
                }
            }

        //
        // Methods: Ctor
        //

        public TaskTrackerApp()
            {
            InitializeComponent();
            }

        //
        // Method: Application Lifecycle
        //

        public override void Initialize()
            {
            Delay(Load, TaskPriority.BelowNormal);
            }

        public override void SessionBegin()
            {
            ShowTasks();
            }

        public override void SessionEnd()
            {
            Delay(Save, TaskPriority.BelowNormal);
            }

        public override void Shutdown()
            {
            Save();
            }

        //
        // Methods: Local IO
        //

        private void Load()
            {
            try
                {
                // Any failure, including a missing file on first run, is only logged. A malformed
                // task is logged and skipped, so the others still load and the next save keeps
                // them.
                using (var fileStream = File.OpenRead(StoreFile))
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                using (var streamReader = new StreamReader(gzipStream))
                    {
                    var tasks = new List<TaskTracker.Core.Task>();
                    foreach (String taskImage in streamReader.ReadToEnd().Split(ItemSeparator, true, true))
                        try
                            {
                            TaskTracker.Core.Task.Parse(taskImage, tasks, Tasks);
                            }

                        catch (Exception ex)
                            {
                            WriteErrorLogAsync(ex);
                            }
                    }
                }

            catch (Exception ex)
                {
                WriteErrorLogAsync(ex);
                }
            }

        private void Save()
            {
            try
                {
                // One task image per line, each parent before its subtasks, because Parse looks
                // the parent up among the tasks read before it.
                using (var fileStream = File.Create(StoreFile))
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                using (var streamWriter = new StreamWriter(gzipStream))
                    Tasks.ForEach(task => Write(streamWriter, task));
                }

            catch (Exception ex)
                {
                WriteErrorLog(ex);
                MessageQueue.AddMessage("Task Tracker: Task list save failed.", MessageType.SDK, MessageSeverity.Error);
                }
            }

        private static void Write(StreamWriter streamWriter, TaskTracker.Core.Task task)
            {
            streamWriter.Write(task.ToString());
            streamWriter.Write(ItemSeparator);
            task.Subtasks.ForEach(subtask => Write(streamWriter, subtask));
            }

        //
        // Methods: Logic
        //

        private void ShowTasks()
            {
            // Rebuilt from the model, so the panel holds one box per root task, in its order.
            TaskPanel.Children.Clear();
            Tasks.ForEach(task => TaskPanel.Children.Add(new TaskBox(task)));
            }

        private void OnAddTask(Object sender, RoutedEventArgs e)
            {
            // The box opens in edit mode; its task joins Tasks when the box is saved.
            TaskPanel.Children.Add(new TaskBox(newTaskTitle: tbNewTaskTitle.Text));
            tbNewTaskTitle.Text = String.Empty;
            }
        }
    }
