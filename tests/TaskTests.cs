/*
 * Exercises the task model through its public surface. A save-and-read round trip through ToString
 * and Parse rebuilds the parent links. Derived percentages blend a task's own progress with its
 * subtasks. Progress, end value and end date reports are range-checked and set or clear the
 * completion date. The constructor validates ranges and dates, and Clone and equality are checked
 * last.
 */
using Xunit;
using Task = TaskTracker.Core.Task;

namespace Tests;

public class TaskTests
{
    [Fact]
    public void SavedTreeReadsBackWithItsParentLinksAndValues()
    {
        var root = new Task(0, 100, new DateTime(2026, 1, 5), new DateTime(2026, 2, 1)) { Title = "Release", Description = "Ship it" };
        root.ReportProgress(40);
        var subtask = new Task(0, 10) { Title = "Write notes", Description = "", ParentTask = root };
        subtask.ReportProgress(10);
        root.Subtasks.Add(subtask);

        // Parents are written before their subtasks, as the app saves them.
        var tasks = new List<Task>();
        // Parse fills both lists; only tasks without a parent are expected to land in tree, while
        // subtasks are attached under their already-read parent instead.
        var tree = new List<Task>();
        var readRoot = Task.Parse(root.ToString(), tasks, tree);
        var readSubtask = Task.Parse(subtask.ToString(), tasks, tree);

        // The subtask is absent here because Parse linked it under readRoot rather than adding it
        // as a new root.
        Assert.Equal(new[] { readRoot }, tree);
        Assert.Equal(new[] { readSubtask }, readRoot.Subtasks);
        Assert.Same(readRoot, readSubtask.ParentTask);
        Assert.Null(readRoot.ParentTask);
        Assert.Equal((root.ID, "Release", "Ship it", 40L, 0L, 100L), (readRoot.ID, readRoot.Title, readRoot.Description, readRoot.Progress, readRoot.StartValue, readRoot.EndValue));
        Assert.Equal(new DateTime(2026, 1, 5), readRoot.StartDate);
        Assert.Equal(new DateTime(2026, 2, 1), readRoot.EndDate);
        Assert.Null(readRoot.CompletedDate);
        Assert.Equal((subtask.ID, 10L, 10L, ""), (readSubtask.ID, readSubtask.Progress, readSubtask.EndValue, readSubtask.Description));
        // The subtask was reported at 10 of its 0..10 range, so it reached its end value and Parse
        // restored today's completion date; the root at 40 of 100 has none.
        Assert.Equal(DateTime.UtcNow.Date, readSubtask.CompletedDate);
        Assert.Null(readSubtask.StartDate);
    }

    [Fact]
    public void ParseRejectsASubtaskWhoseParentWasNotReadBefore()
    {
        var root = new Task { Title = "Root", Description = "" };
        var subtask = new Task { Title = "Child", Description = "", ParentTask = root };

        // The subtask's text refers to a parent that neither list holds, so Parse cannot link it
        // and throws instead of treating it as a root.
        Assert.Throws<InvalidOperationException>(() => Task.Parse(subtask.ToString(), new List<Task>(), new List<Task>()));
    }

    [Fact]
    public void ImplicitProgressAddsTheSubtasksShareOfTheOpenRange()
    {
        var parent = new Task { Title = "Parent" };
        parent.ReportProgress(40);
        var half = new Task { Title = "Half" };
        half.ReportProgress(50);
        var done = new Task { Title = "Done" };
        done.ReportProgress(100);
        parent.Subtasks.Add(half);
        parent.Subtasks.Add(done);

        // The parent's own 40 leaves 60 open; the subtasks are 50% and 100% done, averaging 75%,
        // and 75% of 60 is 45, so 40 + 45 = 85.
        Assert.Equal(85, parent.ImplicitProgress);
        Assert.Equal(85.0, parent.ImplicitPercentage);
        // Percentage reflects only the task's own progress, ignoring subtasks.
        Assert.Equal(40.0, parent.Percentage);

        // Progress counts from StartValue: a 10..20 task at 15 is half done, one at 10 not begun.
        var ranged = new Task(10, 20) { Title = "Ranged" };
        // 15 in a 10..20 range is 5 of 10 steps, giving 50%; the subtask at 10 is 0% and adds
        // nothing to the implicit figure.
        ranged.ReportProgress(15);
        var unstarted = new Task(10, 20) { Title = "Unstarted" };
        unstarted.ReportProgress(10);
        ranged.Subtasks.Add(unstarted);
        Assert.Equal((50.0, 50.0), (ranged.Percentage, ranged.ImplicitPercentage));
    }

    [Fact]
    public void ReportProgressAddsOrReplacesWithinTheRangeAndTracksCompletion()
    {
        var task = new Task { Title = "Task" };
        task.ReportProgress(30);
        task.ReportProgress(20);
        Assert.Equal(50, task.Progress);
        // With incremental false the value replaces Progress instead of being added to it.
        task.ReportProgress(20, incremental: false);
        Assert.Equal(20, task.Progress);

        // From 20, adding 81 would give 101 and adding -21 would give -1, both outside 0..100, and
        // the failed calls leave Progress at 20.
        Assert.Throws<ArgumentOutOfRangeException>(() => task.ReportProgress(81));
        Assert.Throws<ArgumentOutOfRangeException>(() => task.ReportProgress(-21));
        Assert.Throws<ArgumentOutOfRangeException>(() => task.ReportProgress(101, incremental: false));
        Assert.Equal(20, task.Progress);

        task.ReportProgress(100, incremental: false);
        Assert.True(task.IsCompleted);
        Assert.Equal(DateTime.UtcNow.Date, task.CompletedDate);
        // Dropping from 100 to 90 reopens the task, so the completion date is cleared again.
        task.ReportProgress(-10);
        Assert.Null(task.CompletedDate);
    }

    [Fact]
    public void ReportTaskValueAndDateCheckTheirRangeAndUpdateCompletion()
    {
        var task = new Task(startDate: new DateTime(2026, 3, 10)) { Title = "Task" };
        task.ReportProgress(60);

        // A value of 0 is rejected, 60 matches the current progress of 60 and completes the task,
        // and 120 leaves it open again.
        Assert.Throws<ArgumentOutOfRangeException>(() => task.ReportTaskValue(0));
        task.ReportTaskValue(60);
        Assert.Equal(DateTime.UtcNow.Date, task.CompletedDate);
        task.ReportTaskValue(120);
        Assert.Null(task.CompletedDate);

        // An end date before StartDate is rejected, while a time on the start day passes because
        // only the day is kept.
        Assert.Throws<ArgumentOutOfRangeException>(() => task.ReportTaskDate(new DateTime(2026, 3, 9)));
        task.ReportTaskDate(new DateTime(2026, 3, 10, 18, 30, 0));
        Assert.Equal(new DateTime(2026, 3, 10), task.EndDate);
        task.ReportTaskDate(null);
        Assert.Null(task.EndDate);
    }

    [Fact]
    public void ConstructorRejectsAnEmptyRangeOrAReversedScheduleAndKeepsOnlyTheDays()
    {
        Assert.Throws<ArgumentException>(() => new Task(5, 5));
        // An end date before the start date is rejected; equal start and end values count as an
        // empty range.
        Assert.Throws<ArgumentException>(() => new Task(startDate: new DateTime(2026, 3, 2), endDate: new DateTime(2026, 3, 1)));

        // Both times fall on the same day, so after truncation the dates are equal and the
        // schedule is accepted.
        var task = new Task(startDate: new DateTime(2026, 3, 1, 9, 15, 0), endDate: new DateTime(2026, 3, 1, 18, 0, 0));
        Assert.Equal(new DateTime(2026, 3, 1), task.StartDate);
        Assert.Equal(new DateTime(2026, 3, 1), task.EndDate);
    }

    [Fact]
    public void CloneMakesASeparateTreeThatStillEqualsTheSource()
    {
        var root = new Task { Title = "Root" };
        var child = new Task { Title = "Child", ParentTask = root };
        root.Subtasks.Add(child);

        var clone = root.Clone();
        var clonedChild = Assert.Single(clone.Subtasks);
        Assert.NotSame(child, clonedChild);
        // The copied child points at the clone, not at the source root, and clearing the clone's
        // list leaves the source's list intact.
        Assert.Same(clone, clonedChild.ParentTask);
        Assert.True(clone == root);
        clone.Subtasks.Clear();
        Assert.Single(root.Subtasks);
    }

    [Fact]
    public void TasksAreEqualByIdAndTitle()
    {
        var first = new Task { Title = "Same" };
        var second = new Task(0, 10) { Title = "Same" };
        var other = new Task { Title = "Other" };

        // The two tasks have different ranges yet compare equal, so the range plays no part in
        // equality, and their hash codes agree.
        Assert.True(first == second);
        Assert.True(first.Equals(second));
        Assert.Equal(first.GetHashCode(), second.GetHashCode());
        Assert.True(first != other);
        Assert.False(first == null);
        // Comparing with null or with a non-task object yields false rather than throwing.
        Assert.False(first.Equals("Same"));
    }
}
