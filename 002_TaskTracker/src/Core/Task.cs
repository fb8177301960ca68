using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using taltetix.FastCode;

namespace TaskTracker.Core
{
    #region Project SpeedTrackerCore --------------------------------------------
    /// <summary>
    /// A real world task.
    /// </summary>
    /// <remarks>
    /// When developing an app, the time spent on performing diferent tasks follows Pareto's 20-80 rule.
    /// So if you type the task's estimated budget appropiately it's possible to calculate the final
    /// velocity of the project.
    /// </remarks>
    [Serializable]
    public class Task
    {
        #region Constants -------------------------------------------------------

        /// <summary>
        /// This is an exclusive upper bound for the generated IDs.
        /// </summary>
        private const int MaxTaskID = 10000;

        /// <summary>
        /// Fields are split on this character, so a title or description containing it would shift
        /// every later field.
        /// </summary>
        private const char ItemSeparator = '▫'; // U+25AB - WHITE SMALL SQUARE

        #endregion
        #region Properties and related variables --------------------------------

        private string title;
        /// <summary>
        /// The task unique ID.
        /// </summary>
        public uint ID { get; protected set; } = 0;

        /// <summary>
        /// Short but informative test of what this task is.
        /// </summary>
        /// <remarks>
        /// Use 'Description' to write an extended description about the task, purpose, place 
        /// in the flow of production, assigned resources, etc. 
        /// </remarks>
        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (ID == 0 && !taltetix.FastCode.FastString.IsEmpty(title))
                {
                    // The ID is drawn only once, for the first non-empty title, from a Random
                    // seeded by the title's hash. The result is always between 1 and MaxTaskID -
                    // 1, so 0 can keep meaning "no ID" and "no parent". Two tasks with the same
                    // title get the same ID, and different titles can also collide.
                    ID = (uint)new Random(title.GetHashCode()).Next(1, MaxTaskID);
                }
            }
        }

        /// <summary>
        /// A detailed description of what this task is. You can write in it the 
        /// purpose of the task, assigned resources, place in the flow of
        /// production, etc.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Real progress, that is, the progress incrementally reported.
        /// For a total progress see ImplicitProgress.
        /// </summary>
        public long Progress { get; protected set; } = 0;

        /// <summary>
        /// Implicit progress is what the Progress looks like if it takes the progress
        /// of its subtasks, suming up their StartValue and EndValue intervals.
        /// </summary>
        public long ImplicitProgress
        {
            get
            {
                // Each subtask's implicit progress is scaled to the part of this task's range that
                // is still open, using integer division. For example, Progress 40, EndValue 100
                // and two 0..100 subtasks at 50 and 100 give (100 - 40) * 150 / 200 = 45. The
                // result is 40 + 45 = 85, capped at EndValue. A subtask counts from its StartValue.
                var subpercentages = (Subtasks.Count == 0) ? 0 : (EndValue - Progress) * Subtasks.Sum(t => t.ImplicitProgress - t.StartValue) / Subtasks.Sum(t => t.EndValue - t.StartValue);
                return Math.Min(EndValue, Progress + subpercentages);
            }
        }

        /// <summary>
        /// The start value of the task. It defaults to 0.
        /// </summary>
        public long StartValue { get; protected set; } = 0;

        /// <summary>
        /// The end value of the task. The maximum value it can reach about the progress.
        /// It defaults to 100. If it's different than 100, you can use it to set custom
        /// complexity values into your tasks, for example.
        /// </summary>
        public long EndValue { get; protected set; } = 100;

        /// <summary>
        /// The date in which this task was started. If not given the task is not 
        /// taken into account in the space-time continuity tracking.
        /// </summary>
        public DateTime? StartDate { get; protected set; } = null;

        /// <summary>
        /// The expected date in which this task is supposed to be completed. If 
        /// not given the task is not tracked in terms of space-time continuity.
        /// </summary>
        public DateTime? EndDate { get; protected set; } = null;

        /// <summary>
        /// The date in which this task was completed (if so), it defaults to null.
        /// </summary>
        public DateTime? CompletedDate { get; protected set; } = null;

        /// <summary>
        /// The order in which the task is to be completed about all the tasks in 
        /// the project.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Direct parent of this task, or null if it's a root task.
        /// </summary>
        public Task ParentTask { get; set; }

        /// <summary>
        /// The children tasks.
        /// </summary>
        public List<Task> Subtasks { get; protected set; }

        /// <summary>
        /// True when the task is completed. It's just Progress == EndValue.
        /// </summary>
        public bool IsCompleted => Progress == EndValue;

        /// <summary>
        /// True when EndDate has some value and today's ahead of this value.
        /// False otherwise.
        /// </summary>
        public bool IsOverdue
        {
            get
            {
                if (!EndDate.HasValue)
                {
                    return false;
                }
                // EndDate is stored as midnight, so a task becomes overdue only from the UTC day
                // after its due date.
                return DateTime.UtcNow.Date > EndDate.Value;
            }
        }

        /// <summary>
        /// Gets the percentage of the task been completed.
        /// </summary>
        public double Percentage => 100.0 * (Progress - StartValue) / (EndValue - StartValue);

        /// <summary>
        /// Gets the implicit percentage of the task been completed, that is,
        /// how much of the task have been completed depending on the completation of its subtasks.
        /// </summary>
        public double ImplicitPercentage => 100.0 * (ImplicitProgress - StartValue) / (EndValue - StartValue);

        #endregion
        #region Methods ---------------------------------------------------------

        /// <summary>
        /// Parses the input string to build a task out of it.
        /// The input is the string produced by ToString.
        /// </summary>
        public static Task Parse(string image, List<Task> tasks, List<Task> tree)
        {
            // The field positions must match ToString: 0 ID, 1 title, 2 description, 3 progress, 4
            // start value, 5 end value, 6-8 date ticks, 9 order, 10 parent ID. The text is UTF-16,
            // matching the encoding used by ToString.
            var items = Encoding.Unicode.GetString(Convert.FromBase64String(image)).Split(ItemSeparator);
            var task = new Task();
            var startDate = items[6].ToLong();
            var endDate = items[7].ToLong();
            var completedDate = items[8].ToLong();
            var parentTaskID = items[10].ToUint();

            // ID has to be set before Title. With a non-zero ID in place, the Title setter keeps
            // the stored ID instead of drawing a new one from the title.
            task.ID = items[0].ToUint();
            task.Title = items[1];
            task.Description = items[2];
            task.Progress = items[3].ToLong();
            task.StartValue = items[4].ToLong();
            task.EndValue = items[5].ToLong();
            // ToString writes 0 ticks for a missing date, so 0 is read back as null.
            task.StartDate = (startDate == 0) ? null : (DateTime?)new DateTime(startDate);
            task.EndDate = (endDate == 0) ? null : (DateTime?)new DateTime(endDate);
            task.CompletedDate = (completedDate == 0) ? null : (DateTime?)new DateTime(completedDate);
            task.Order = items[9].ToInt();
            // The parent must already be in 'tasks', so images have to be parsed parents first. If
            // no task has the parent ID, First throws InvalidOperationException.
            task.ParentTask = (parentTaskID == 0) ? null : tasks.First(t => t.ID == parentTaskID);
            tasks.Add(task);
            if (task.ParentTask == null)
            {
                tree.Add(task);
            }
            else
            {
                task.ParentTask.Subtasks.Add(task);
            }
            return task;
        }

        /// <summary>
        /// Task class constructor.
        /// </summary>
        /// <param name="startValue"> Value in which the task will start. Defaults to 0.</param>
        /// <param name="endValue"> Value in which the task will finish. Defaults to 100.</param>
        /// <param name="startDate"> The start date of the task</param>
        /// <param name="endDate"> The due date of the task </param>
        public Task(long startValue = 0, long endValue = 100, DateTime? startDate = null, DateTime? endDate = null)
        {
            // This guarantees EndValue - StartValue > 0, so Percentage and ImplicitPercentage
            // never divide by zero for tasks built here.
            if (startValue >= endValue)
            {
                throw new ArgumentException("'startValue' shoud be less than 'endValue'.");
            }
            if (startDate.HasValue && endDate.HasValue &&
                startDate.GetValueOrDefault() > endDate.GetValueOrDefault())
            {
                throw new ArgumentException("'startDate' shoud be less  than or equal to 'endDate'.");
            }
            StartValue = startValue;
            EndValue = endValue;
            // Dates keep only their day; any time of day is dropped.
            StartDate = (startDate.HasValue) ? startDate.Value.Date : startDate;
            EndDate = (endDate.HasValue) ? endDate.Value.Date : endDate;
            Subtasks = new List<Task>();
        }

        /// <summary>
        /// Updates the progress of the current task both, incrementally or 
        /// takig its progress as absolute.
        /// </summary>
        /// <param name="progress">The new progress of the task. Should be greater than 0.</param>
        /// <param name="incremental"> A boolean value given if the 'progress' parameter is going 
        /// to be taken as an offset or an absolute indicator.</param>
        public void ReportProgress(long progress, bool incremental = true)
        {
            // In incremental mode the argument is added to the current progress; otherwise it
            // replaces it. For example, Progress 30 with 20 gives 50 incrementally and 20
            // absolutely. Negative increments are accepted while the result stays within
            // StartValue..EndValue.
            var newProgress = (incremental) ? Progress + progress : progress;
            if (newProgress < StartValue || newProgress > EndValue)
            {
                throw new ArgumentOutOfRangeException(nameof(progress));
            }
            Progress = newProgress;
            // CompletedDate is set on the report that completes the task and kept while it stays
            // completed. It is cleared again if progress drops below EndValue.
            CompletedDate = (IsCompleted) ? (DateTime?)(CompletedDate ?? DateTime.UtcNow.Date) : null;
        }

        /// <summary>
        /// Updates the EndValue of the task, which it means updating the complexity, size, etc.
        /// Make sure the 'endValue' parameter is greater than StartValue.
        /// </summary>
        /// <param name="endValue">The new complexity of the task.</param>
        public void ReportTaskValue(long endValue)
        {
            if (StartValue >= endValue)
            {
                throw new ArgumentOutOfRangeException(nameof(endValue));
            }
            EndValue = endValue;
            // Changing EndValue can complete or un-complete the task without any progress change.
            // For example, lowering EndValue to the current Progress marks it completed today.
            CompletedDate = (IsCompleted) ? (DateTime?)(CompletedDate ?? DateTime.UtcNow.Date) : null;
        }

        /// <summary>
        /// Updates the EndDate of the task, which is the end date of this task.
        /// </summary>
        /// <param name="endDate">The new end date for the task.</param>
        public void ReportTaskDate(DateTime? endDate)
        {
            if (!endDate.HasValue)
            {
                // Clearing the due date leaves CompletedDate unchanged.
                EndDate = endDate;
                return;
            }
            // StartDate is midnight, so an end date later on the same day passes this check before
            // it is truncated to its date.
            if (StartDate.HasValue && (StartDate.GetValueOrDefault() > endDate.GetValueOrDefault()))
            {
                throw new ArgumentOutOfRangeException(nameof(endDate));
            }
            EndDate = endDate.Value.Date;
            CompletedDate = (IsCompleted) ? (DateTime?)(CompletedDate ?? DateTime.UtcNow.Date) : null;
        }

        /// <summary>
        /// Creates a new instance of the task with the same properties and values.
        /// This is needed because the task properties are made of value types as well as reference types,
        /// so it's not possible to rely on suser's code to deep copy all the properties, since a new property
        /// might be added leaving copy methods in a nonfunctional state. Don't just rely on
        /// object.MemberwiseClone as this method uses it in a more advanced basis.
        /// </summary>
        /// <returns>A new copy of the current Task instance.</returns>
        public Task Clone()
        {
            //First, rely on object clone for a raw clone.
            var clone = (Task)this.MemberwiseClone();

            //Then, create a new child list for the clone, other wise both 
            //tasks will behave as if they were the same thing.
            clone.Subtasks = new List<Task>();

            //Clone recursively the childreen of this task as well.
            //This will also set properly the subtask's parent to the newly
            //created clone object, not to keep reference to the 'source' task.
            this.Subtasks.ForEach(t =>
            {
                // Each child is cloned recursively and re-parented to the new clone. The top-level
                // clone still refers to the source's ParentTask but is not added to that parent's
                // Subtasks.
                var child = t.Clone();
                child.ParentTask = clone;
                clone.Subtasks.Add(child);
            });

            //Return the instance of the clone for further use.
            return clone;
        }

        /// <summary>
        /// Generates a string representation of the task.
        /// </summary>
        /// <returns>string representation of the task.</returns>
        public override string ToString()
        {
            // Title and Description must not be null here, since their lengths are read to size
            // the builder.
            StringBuilder builder = new StringBuilder(Title.Length + Description.Length + 128);
            builder.Append(ID);
            builder.Append(ItemSeparator);
            builder.Append(Title);
            builder.Append(ItemSeparator);
            builder.Append(Description);
            builder.Append(ItemSeparator);
            builder.Append(Progress);
            builder.Append(ItemSeparator);
            builder.Append(StartValue);
            builder.Append(ItemSeparator);
            builder.Append(EndValue);
            builder.Append(ItemSeparator);
            builder.Append((StartDate == null) ? 0 : StartDate.Value.Ticks);
            builder.Append(ItemSeparator);
            builder.Append((EndDate == null) ? 0 : EndDate.Value.Ticks);
            builder.Append(ItemSeparator);
            builder.Append((CompletedDate == null) ? 0 : CompletedDate.Value.Ticks);
            builder.Append(ItemSeparator);
            builder.Append(Order);
            builder.Append(ItemSeparator);
            // 0 marks a root task. Parse relies on this to add the task to the tree instead of to
            // a parent.
            builder.Append((ParentTask == null) ? 0 : ParentTask.ID);
            // This is UTF-16 then Base64, the exact reverse of the decoding in Parse.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(builder.ToString()));
        }

        /// <summary>
        /// Verifies if a task is equal to 'this'.
        /// </summary>
        /// <param name="obj"> object to check for equality. </param>
        /// <returns>true if both Tasks are equal.</returns>
        /// <remarks>
        /// The handy way if to use the 'equality' operator (==) or 'difference' (!=) operator.
        /// </remarks>
        public override bool Equals(object obj) => this == (obj as Task);

        /// <summary>
        /// Gets the hash code of this task. The hashcode is calculated with the task ID and its title.
        /// </summary>
        /// <returns>The hash code of the task.</returns>
        public override int GetHashCode() => (int)ID + (Title?.GetHashCode() ?? 0);

        /// <summary>
        /// Check if two Tasks are equal.
        /// </summary>
        /// <param name="t1">Task object to the left of the equality operator. </param>
        /// <param name="t2">Task object to the right of the equality operator.</param>
        /// <returns>true if both tasks are the same.</returns>
        public static bool operator ==(Task t1, Task t2) =>
            ReferenceEquals(t1, t2) || (!(t1 is null) && !(t2 is null) && t1.ID == t2.ID && string.Equals(t1.Title, t2.Title));

        /// <summary>
        /// Check if two Tasks are different.
        /// </summary>
        /// <param name="t1">Task object to the left of the equality operator. </param>
        /// <param name="t2">Task object to the right of the equality operator.</param>
        /// <returns>true if both tasks are NOT the same.</returns>
        public static bool operator !=(Task t1, Task t2) => !(t1 == t2);
        #endregion
    }
}
#endregion
