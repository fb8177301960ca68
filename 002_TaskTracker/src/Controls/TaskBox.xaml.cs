/*
 * Shows one task from TaskTracker.Core as a WPF box that switches among a view panel, an edit
 * panel for a task not yet saved, and an update panel for an existing one. Setting Task fills the
 * view, recolors it through UpdateTaskStatus and rebuilds one child box per subtask, each of which
 * sets its own Task, so a whole tree grows from its root box. Saving, deleting and drag reordering
 * change both the visual panel and a model list, either TaskTrackerApp.Tasks or a parent task's
 * Subtasks. Status refreshes climb through ParentTask, so ancestors redraw after a child changes.
 */
using taltetix.FastCode;
using taltetix.SpeedRunner.Core;
using taltetix.SpeedRunner.Core.UI;
using taltetix.SpeedRunner.Core.UI.Windows;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TaskTracker.Controls
{
    public partial class TaskBox
    {
        /// <summary>
        /// Backing store for Task; null while the box is still in edit mode.
        /// </summary>
        private TaskTracker.Core.Task task;

        /// <summary>
        /// Shared by all boxes: a press sets the drag source, and a release anywhere on a box, or
        /// entering a box with the button up, clears it.
        /// </summary>
        private static TaskBox movingItem;

        internal TaskTracker.Core.Task Task
        {
            get => this.task;
            set
            {
                this.task = value;
                // A null task stores nothing visible: the previous text and child boxes stay as
                // they were.
                if (this.task == null)
                {
                    return;
                }

                this.TaskID.Text = this.task.ID.ToString("0000");
                this.TaskTitle.Text = this.task.Title;
                // Passing true also recolors the border for the completed or overdue state, which
                // a resize refresh does not do.
                this.UpdateTaskStatus(true);
                // Child boxes are rebuilt later, at Background priority, into a cleared panel, so
                // every box already there is discarded; each child gets this box as its parent.
                this.Dispatcher.BeginInvokeSafe(() =>
                {
                    this.SubtaskPanel.Children.Clear();
                    this.task.Subtasks.ForEach(t => this.SubtaskPanel.Children.Add(new TaskBox(t, this)));
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The box whose SubtaskPanel holds this one; null means a top-level box whose task belongs
        /// to TaskTrackerApp.Tasks.
        /// </summary>
        internal TaskBox ParentTask { get; set; }

        private bool IsViewMode
        {
            get => this.ViewMode.Visibility == Visibility.Visible;
            set
            {
                this.ViewMode.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.EditMode.Visibility = value ? Visibility.Collapsed : Visibility.Visible;

                // Update mode is hidden on return to view mode but left as it is when switching to
                // edit mode.
                if (value)
                {
                    this.UpdateMode.Visibility = Visibility.Collapsed;
                }

                // Every set, to either value, resets the new-task date fields to today and the
                // next day.
                this.TaskStartDateEdit.Text = DateTime.Now.ToShortDateString();
                this.TaskEndDateEdit.Text = DateTime.Now.AddDays(1).ToShortDateString();
            }
        }

        public TaskBox(TaskTracker.Core.Task task = null, TaskBox parentTask = null, string newTaskTitle = null)
        {
            this.InitializeComponent();
            // ParentTask is set before Task because the Task setter calls UpdateTaskStatus, which
            // refreshes the parent chain.
            this.ParentTask = parentTask;
            this.Task = task;

            // A box without a task opens in edit mode; no other line in this class turns edit mode
            // on.
            this.IsViewMode = task != null;
            this.Collapse();

            if (!this.IsViewMode)
            {
                this.TaskTitleEdit.Text = newTaskTitle;
            }

            // The progress bar width depends on ActualWidth, so it is recomputed on every resize,
            // without recoloring.
            this.SizeChanged += (s, e) =>
            {
                this.UpdateTaskStatus();
            };

            // Preview events tunnel from the outermost box inward, so when a nested subtask is
            // pressed the innermost box runs last and stays the drag source.
            this.PreviewMouseLeftButtonDown += (s, e) =>
            {
                movingItem = this;
            };

            this.PreviewMouseLeftButtonUp += (s, e) =>
            {
                movingItem = null;
            };

            this.MouseEnter += (s, e) =>
            {
                // A release off every box does not clear the drag source, so it is cleared when the
                // pointer comes back without the button held.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    movingItem = null;
                }

                // Reordering happens only between saved boxes whose tasks share the same parent
                // task, so the move stays within one model list.
                if (movingItem == null || movingItem.Task == null || this.Task == null || !ReferenceEquals(movingItem.Task.ParentTask, this.Task.ParentTask))
                {
                    return;
                }

                var container = this.FindParent<StackPanel>();
                // Both boxes must also resolve to the same StackPanel, keeping the visual order
                // and the model order alike.
                if (container != movingItem.FindParent<StackPanel>())
                {
                    return;
                }

                // The index is taken before removal, so the moved box lands in the target's slot.
                // With [A,B,C], dragging A onto C gives [B,C,A], and C onto A gives [C,A,B]. The
                // model list gets the same remove and insert at the target task's own index there,
                // since unsaved boxes in the panel have no task in it.
                var index = container.Children.IndexOf(this);
                var taskIndex = ((this.Task.ParentTask == null) ? TaskTrackerApp.Tasks : this.Task.ParentTask.Subtasks).IndexOf(this.Task);

                container.Children.Remove(movingItem);
                container.Children.Insert(index, movingItem);

                if (this.Task.ParentTask == null)
                {
                    TaskTrackerApp.Tasks.Remove(movingItem.Task);
                    TaskTrackerApp.Tasks.Insert(taskIndex, movingItem.Task);
                }
                else
                {
                    this.Task.ParentTask.Subtasks.Remove(movingItem.Task);
                    this.Task.ParentTask.Subtasks.Insert(taskIndex, movingItem.Task);
                }
            };

            this.MouseLeftButtonDown += (s, e) =>
            {
                // Only a double click toggles the description and subtasks; a single click does
                // nothing here.
                if (e.ClickCount == 2)
                {
                    this.CollapseOrExpand();
                    e.MarkHandled();
                }
            };
        }

        public void Expand()
        {
            // Expand and Collapse act only on a change, testing TaskDescription, which
            // CollapseOrExpand keeps at the same visibility as SubtaskPanel.
            if (this.TaskDescription.Visibility == Visibility.Collapsed)
            {
                this.CollapseOrExpand();
            }
        }

        public void Collapse()
        {
            if (this.TaskDescription.Visibility == Visibility.Visible)
            {
                this.CollapseOrExpand();
            }
        }

        public void ExpandChildTasks()
        {
            // Each child in SubtaskPanel was added as a TaskBox by the Task setter or
            // OnAddSubtask; only direct children are expanded, not deeper levels.
            foreach (TaskBox taskBox in this.SubtaskPanel.Children)
            {
                taskBox.Expand();
            }
        }

        public void CollapseChildTasks()
        {
            foreach (TaskBox taskBox in this.SubtaskPanel.Children)
            {
                taskBox.Collapse();
            }
        }

        public void Complete()
        {
            this.Task.ReportProgress(this.Task.EndValue, false);
            this.UpdateTaskStatus(true);
        }

        public void Delete()
        {
            this.OnDeleteTask();
        }

        public void UpdateTaskStatus(bool resetBorder = false)
        {
            if (this.Task == null)
            {
                return;
            }

            // The bar spans the inner width between the border strokes, scaled by
            // ImplicitPercentage: ActualWidth 204, StrokeThickness 2 and 25 percent give a width
            // of 50; Max holds it at 0 before layout supplies a width.
            var borderBoxWidth = this.ActualWidth - this.Border.StrokeThickness * 2;
            this.Progress.Width = Math.Max(0, borderBoxWidth * this.task.ImplicitPercentage / 100);

            var info = new StringBuilder();
            // The text reads, for example, Progress: 43%, rounded to no decimals, then a schedule
            // line only when an end date exists: Schedule: start-end with a start date, otherwise
            // End Date: end, where the unused first argument is an empty string.
            info.AppendFormat("Progress: {0:0}%", this.Task.Percentage);
            if (this.Task.EndDate.HasValue)
            {
                info.AppendFormat(this.Task.StartDate.HasValue ? "\nSchedule: {0}-{1}" : "\nEnd Date: {1}", this.Task.StartDate.HasValue ? this.Task.StartDate.Value.ToShortDateString() : string.Empty, this.Task.EndDate.Value.ToShortDateString());
            }

            if (!this.Task.Description.IsEmpty())
            {
                info.AppendFormat("\nDescription: {0}", this.Task.Description);
            }

            this.TaskTitle.ToolTip = info.ToString();
            this.TaskDescription.SetMessageText(this.TaskTitle.ToolTip.ToString());

            // Colors change only on a reset, so resize refreshes keep the last colors; completed
            // is checked before overdue and wins.
            if (resetBorder)
            {
                this.Border.StrokeThickness = 2;
                if (this.task.IsCompleted)
                {
                    this.Border.Stroke = this.Progress.Fill = Brushes.MediumSeaGreen;
                    this.Border.Fill = Brushes.Azure;
                }
                else if (this.task.IsOverdue)
                {
                    this.Border.Stroke = this.Progress.Fill = Brushes.Coral;
                    this.Border.Fill = Brushes.BlanchedAlmond;
                }
                else
                {
                    this.Border.Stroke = Brushes.Orange;
                    this.Progress.Fill = Brushes.Gold;
                    this.Border.Fill = Brushes.LemonChiffon;
                }
            }

            if (this.ParentTask != null)
            {
                // The parent refreshes without a reset, and so on up to the top-level box, so each
                // ancestor's bar and tooltip follow the changed child.
                this.ParentTask.UpdateTaskStatus();
            }

            // The expand button shows the SubtaskPanel visibility as it is at this call.
            if (this.SubtaskPanel.Visibility == Visibility.Visible)
            {
                this.btnExpandCollapseTask.ToolTip = "Collapse";
                this.btnExpandCollapseTask.Source = WpfIcons.Up;
            }
            else
            {
                this.btnExpandCollapseTask.ToolTip = "Expand";
                this.btnExpandCollapseTask.Source = WpfIcons.Down;
            }
        }

        private void CollapseOrExpand()
        {
            var collapsed = this.TaskDescription.Visibility == Visibility.Collapsed
                                ? Visibility.Visible
                                : Visibility.Collapsed;
            this.TaskDescription.Visibility = this.SubtaskPanel.Visibility = collapsed;
        }

        private void OnEditTask(object sender, MouseButtonEventArgs e)
        {
            // The update fields are filled from the task; start value and start date have no
            // update field and OnUpdateTask keeps them unchanged.
            this.TaskDescriptionUpdate.Text = this.Task.Description;
            this.TaskProgressUpdate.Text = this.Task.Progress.ToString();
            this.TaskEndValueUpdate.Text = this.Task.EndValue.ToString();
            this.TaskEndDateUpdate.Text = this.Task.EndDate.HasValue ? this.Task.EndDate.Value.ToShortDateString() : string.Empty;
            this.ViewMode.Visibility = Visibility.Collapsed;
            this.UpdateMode.Visibility = Visibility.Visible;
        }

        private void OnAddSubtask(object sender, MouseButtonEventArgs e)
        {
            // The panel is expanded first so the new edit-mode box is visible; its task joins the
            // model only when OnSaveTask runs.
            this.Expand();
            this.SubtaskPanel.Children.Add(new TaskBox(parentTask: this));
        }

        private void OnDeleteTask(object sender = null, MouseButtonEventArgs e = null)
        {
            // The task leaves whichever model list holds it, then the box leaves its visual panel,
            // taking its child boxes with it.
            if (this.ParentTask == null)
            {
                TaskTrackerApp.Tasks.Remove(this.Task);
            }
            else
            {
                this.ParentTask.Task.Subtasks.Remove(this.Task);
            }

            ((Panel)this.Parent).Children.Remove(this);
        }

        private void OnExpandCollapseTask(object sender, MouseButtonEventArgs e)
        {
            if (this.SubtaskPanel.Visibility == Visibility.Visible)
            {
                this.Collapse();
            }
            else
            {
                this.Expand();
            }
        }

        private void OnSaveTask(object sender, RoutedEventArgs e)
        {
            // Trimmed text is written back, so an all-space title counts as empty and saved text
            // has no outer spaces.
            this.TaskTitleEdit.Text = this.TaskTitleEdit.Text.Trim();
            this.TaskDescriptionEdit.Text = this.TaskDescriptionEdit.Text.Trim();

            if (this.TaskTitleEdit.Text.IsEmpty())
            {
                MsgBox.Show("Task title is required field.", "Error", MsgBox.Icons.Error);
                return;
            }

            // Values must parse as whole numbers with start below end and progress between them:
            // start 0 and end 10 accept progress 0 to 10, while start 10 and end 10 is refused.
            if (
                !long.TryParse(this.TaskStartValueEdit.Text, out var newTaskStartValue)
             || !long.TryParse(this.TaskProgressEdit.Text, out var newTaskProgress)
             || !long.TryParse(this.TaskEndValueEdit.Text, out var newTaskEndValue)
             || newTaskStartValue >= newTaskEndValue
             || newTaskProgress < newTaskStartValue
             || newTaskProgress > newTaskEndValue)
            {
                MsgBox.Show("Invalid task values.", "Error", MsgBox.Icons.Error);
                return;
            }

            // A blank or unparsable date becomes MinValue, which stands for no date and turns into
            // null on the new task.
            if (!DateTime.TryParse(this.TaskStartDateEdit.Text, out var newTaskStartDate))
            {
                newTaskStartDate = DateTime.MinValue;
            }

            if (!DateTime.TryParse(this.TaskEndDateEdit.Text, out var newTaskEndDate))
            {
                newTaskEndDate = DateTime.MinValue;
            }

            // Dates are compared only when both exist; the same day for start and end is allowed.
            if (newTaskStartDate != DateTime.MinValue && newTaskEndDate != DateTime.MinValue &&
                newTaskStartDate > newTaskEndDate)
            {
                MsgBox.Show("Invalid task shedule.", "Error", MsgBox.Icons.Error);
                return;
            }

            var task = new TaskTracker.Core.Task(newTaskStartValue, newTaskEndValue, newTaskStartDate == DateTime.MinValue ? default(DateTime?) : newTaskStartDate, newTaskEndDate == DateTime.MinValue ? default(DateTime?) : newTaskEndDate)
            {
                Title = this.TaskTitleEdit.Text,
                Description = this.TaskDescriptionEdit.Text
            };
            task.ReportProgress(newTaskProgress);
            // The parent link comes from the parent box's task, which drag reordering later
            // compares by reference.
            task.ParentTask = this.ParentTask?.Task;

            // Assigning Task fills the view and refreshes the parent chain before the task is
            // added to its model list.
            this.Task = task;
            this.IsViewMode = true;

            if (this.ParentTask == null)
            {
                TaskTrackerApp.Tasks.Add(task);
            }
            else
            {
                this.ParentTask.Task.Subtasks.Add(task);
            }

            this.Collapse();
        }

        /// <summary>
        /// Only the panel is changed: a box that never saved has no task in any model list.
        /// </summary>
        private void OnCancelTask(object sender, RoutedEventArgs e)
        {
            ((Panel)this.Parent).Children.Remove(this);
        }

        private void OnUpdateTask(object sender, RoutedEventArgs e)
        {
            this.TaskDescriptionUpdate.Text = this.TaskDescriptionUpdate.Text.Trim();
            // Start value and start date are kept from the task; long.MinValue marks a number that
            // failed to parse.
            var newTaskStartValue = this.Task.StartValue;
            if (!long.TryParse(this.TaskProgressUpdate.Text, out var newTaskProgress))
            {
                newTaskProgress = long.MinValue;
            }

            if (!long.TryParse(this.TaskEndValueUpdate.Text, out var newTaskEndValue))
            {
                newTaskEndValue = long.MinValue;
            }

            if (
                newTaskStartValue == long.MinValue
             || newTaskProgress == long.MinValue
             || newTaskEndValue == long.MinValue
             || newTaskStartValue >= newTaskEndValue
             || newTaskProgress < newTaskStartValue
             || newTaskProgress > newTaskEndValue)
            {
                MsgBox.Show("Invalid task values.", "Error", MsgBox.Icons.Error);
                return;
            }

            var newTaskStartDate = (this.Task.StartDate ?? DateTime.MinValue);
            // A blank end date clears the task's end date, and an end date before the kept start
            // date is refused.
            if (!DateTime.TryParse(this.TaskEndDateUpdate.Text, out var newTaskEndDate))
            {
                newTaskEndDate = DateTime.MinValue;
            }

            if (newTaskStartDate != DateTime.MinValue && newTaskEndDate != DateTime.MinValue &&
                newTaskStartDate > newTaskEndDate)
            {
                MsgBox.Show("Invalid task shedule.", "Error", MsgBox.Icons.Error);
                return;
            }

            this.Task.Description = this.TaskDescriptionUpdate.Text;
            this.Task.ReportTaskDate(newTaskEndDate == DateTime.MinValue ? default(DateTime?) : newTaskEndDate);
            // If this order throws ArgumentOutOfRangeException, both calls are made again with the
            // end value first; a throw from that second order is not caught here.
            try
            {
                this.Task.ReportProgress(newTaskProgress, false);
                this.Task.ReportTaskValue(newTaskEndValue);
            }
            catch (ArgumentOutOfRangeException)
            {
                this.Task.ReportTaskValue(newTaskEndValue);
                this.Task.ReportProgress(newTaskProgress, false);
            }

            // Assigning the same task runs the setter again, refreshing text, tooltip and colors
            // and rebuilding the child boxes.
            this.Task = this.Task;
            this.IsViewMode = true;
        }

        private void OnCancelUpdate(object sender, RoutedEventArgs e)
        {
            // Leaving update mode drops the typed values; OnEditTask refills them from the task
            // next time.
            this.IsViewMode = true;
        }
    }
}
