/*
 * Drives Form1 end to end through its Gantt view. Each test starts from its own shown form, then
 * either sets the two numeric editors and clicks the bind button or binds a hand-built DataSet. It
 * then reads back the view's tasks, custom properties and element tree. Mouse input goes through
 * Control's protected OnMouse* methods, invoked by reflection at points taken from element
 * rectangles, so drags and clicks reach the same handlers as real input. xUnit builds a new
 * instance per test, so the constructor and Dispose bracket every test with a fresh form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGanttView;
using Infragistics.Win.UltraWinGanttView.UIElements;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinSchedule;
using Xunit;
using Resources = GanttSample.Properties.Resources;

namespace GanttSample.Tests
{
    /// <summary>What the started program does, through Form1 as it joins the Gantt view.</summary>
    public class Form1Tests : IDisposable
    {
        private readonly Form1 _form = new Form1();
        private readonly UltraGanttView _view;

        public Form1Tests()
        {
            // Showing raises the form's Load and creates its handles; DoEvents then drains queued
            // messages so the view has laid out before the tests read its elements.
            _form.Show();
            Application.DoEvents();
            _view = (UltraGanttView)Find("ultraGanttView");
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        #region Helpers

        private Control Find(string name)
        {
            // Find searches nested controls too; the [0] index throws when no control has the
            // name, so a renamed control fails at this point.
            return _form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The editors are set before PerformClick, which raises Click as a user click would.
        /// ClickBind(3, 2) makes 3 parent tasks with 2 tasks each, 9 items in all.
        /// </summary>
        private void ClickBind(int parentTasks, int tasks)
        {
            ((UltraNumericEditor)Find("uneParentTasks")).Value = parentTasks;
            ((UltraNumericEditor)Find("uneTasks")).Value = tasks;
            ((Button)Find("btnBind")).PerformClick();
        }

        /// <summary>Raises a mouse event on the view as the user's mouse would.</summary>
        private void Mouse(string handler, Point point)
        {
            // The exact parameter types pick the MouseEventArgs overload, and Invoke dispatches to
            // the view's override. The event is a left button with one click and no wheel delta.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(_view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
        }

        /// <summary>Drags the task's bar across the timeline by the given number of pixels.</summary>
        private void DragBar(Task task, int pixels)
        {
            // Single throws unless exactly one bar stands for the task; GetContext walks up from
            // the bar to find its Task.
            Rectangle bar = Elements(_view.UIElement).OfType<TaskBarUIElement>().Single(b => b.GetContext(typeof(Task)) == task).Rect;
            Point start = new Point(bar.X + bar.Width / 2, bar.Y + bar.Height / 2);
            Mouse("OnMouseDown", start);
            // The halfway move gives the view a drag in progress before the button comes up at the
            // final point.
            Mouse("OnMouseMove", new Point(start.X + pixels / 2, start.Y));
            Mouse("OnMouseMove", new Point(start.X + pixels, start.Y));
            Mouse("OnMouseUp", new Point(start.X + pixels, start.Y));
        }

        private static IEnumerable<UIElement> Elements(UIElement element)
        {
            // Flattens the tree in pre-order, each element before its children.
            return new[] { element }.Concat(element.ChildElements.SelectMany(Elements));
        }

        private static IEnumerable<Task> AllTasks(IEnumerable<Task> tasks)
        {
            // Pre-order as well: each parent comes before its subtasks, recursively.
            return tasks.SelectMany(t => new[] { t }.Concat(AllTasks(t.Tasks)));
        }

        private Task ScheduledChild()
        {
            ClickBind(1, 1);
            Task child = _view.CalendarInfo.Tasks[0].Tasks[0];
            // Reading UIElement makes the view build its rows before the state is changed.
            Assert.NotNull(_view.UIElement); // the view makes its rows
            child.SetCustomProperty(Identifier.COLNAME_TASKSTATE, (int)TaskExecutionState.Scheduled);
            return child;
        }

        #endregion Helpers

        [Fact]
        public void Start_ShowsTheEditorsAndTheGridCaptions()
        {
            // Value returns a boxed int, so it equals the int literal; a decimal would not.
            Assert.Equal(50, ((UltraNumericEditor)Find("uneParentTasks")).Value);
            Assert.Equal(10, ((UltraNumericEditor)Find("uneTasks")).Value);

            UIElement regions = _view.UIElement.GetDescendant(typeof(RowColRegionIntersectionUIElement));
            // The column header texts are the TextUIElement siblings of the row/column
            // intersection, in column order; only TaskKey is not a resource string.
            Assert.Equal(new[] { Resources.GanttView_ColName_Name, "TaskKey", Resources.GanttView_ColName_Resources, Resources.GanttView_ColName_Notes },
                regions.Parent.ChildElements.OfType<TextUIElement>().Select(t => t.Text));
        }

        [Fact]
        public void Bind_ShowsTheProjectsTasksSortedWithTheirRowsPropertiesAndLabelledBars()
        {
            ClickBind(3, 2);
            UIElement root = _view.UIElement;

            // With three projects bound, the view shows the second one.
            Assert.Same(_view.CalendarInfo.Projects[1], _view.Project);
            Assert.Equal("ProjectKey", _view.Project.Key);
            Assert.Equal(9, _form.GetItemCount());
            TasksCollection parents = _view.CalendarInfo.Tasks;
            // Each level must already be in ordinal order of Notes.
            Assert.Equal(parents.Select(t => t.Notes).OrderBy(n => n, StringComparer.Ordinal), parents.Select(t => t.Notes));
            foreach (Task parent in parents)
            {
                Assert.Equal(parent.Tasks.Select(t => t.Notes).OrderBy(n => n, StringComparer.Ordinal), parent.Tasks.Select(t => t.Notes));
                foreach (Task child in parent.Tasks)
                {
                    Assert.Equal("", child.GetCustomProperty(Identifier.COLNAME_TASKKEY));
                    // For example, "Task 0.1" gets the responsible user "User 0.1".
                    Assert.Equal(child.Name.Replace("Task", "User"), child.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER));
                    Assert.Equal(child.Id, child.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSERID));
                    Assert.Equal(child.Id, child.GetCustomProperty(Identifier.COLNAME_TASKDEFID));
                    Assert.Equal((int)TaskExecutionState.Proposed, child.GetCustomProperty(Identifier.COLNAME_TASKSTATE));
                    // The path is the parent's Id, a slash, then the child's Id.
                    Assert.Equal(parent.Id + "/" + child.Id, child.GetCustomProperty(Identifier.COLNAME_PATH));
                    Assert.Equal(TimeSpan.Zero, child.StartDateTime.TimeOfDay);
                }
            }

            TaskAreaUIElement taskArea = (TaskAreaUIElement)root.GetDescendant(typeof(TaskAreaUIElement));
            foreach (TaskUIElement taskElement in taskArea.ChildElements.OfType<TaskUIElement>())
            {
                Task task = (Task)taskElement.GetContext(typeof(Task));
                UIElement bar = taskElement.GetDescendant(typeof(TaskBarUIElement));
                // Summary tasks draw no bar, so they have nothing to check.
                if (task.IsSummary)
                {
                    Assert.Null(bar);
                    continue;
                }
                Assert.IsType<TaskBarUIElementExt>(bar);
                TextUIElement text = (TextUIElement)bar.GetDescendant(typeof(TaskBarTextUIElement));
                Assert.Equal(task.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER), text.Text);
                Assert.Equal(HAlign.Left, text.TextHAlign);
                // Exactly one image must sit 2 pixels right of the bar, level with its top: a bar
                // ending at X 150 puts the image at X 152.
                Assert.Single(taskArea.ChildElements.OfType<ImageUIElement>(), i => i.Rect.X == bar.Rect.Right + 2 && i.Rect.Y == bar.Rect.Y);
            }
        }

        [Fact]
        public void BindAgain_MergesTheNewRowsIntoTheSameDataSet()
        {
            ClickBind(3, 2);
            // GetField returns null if the field is renamed, and the GetValue call then throws.
            DataSet data = (DataSet)typeof(Form1).GetField("_resultSet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);

            ClickBind(2, 3);
            Assert.Same(data, typeof(Form1).GetField("_resultSet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form));
            // 8 rows is 2 + 2×3, so none of the 9 rows from the first bind are left over.
            Assert.Equal(8, data.Tables["Tasks"].Select().Length);
            Assert.Equal(8, _form.GetItemCount());
            // The first bind's third parent is gone.
            Assert.Equal(new[] { "ParentTask 0", "ParentTask 1" }, _view.CalendarInfo.Tasks.Select(t => t.Name));
            Assert.Equal(new[] { "Task 1.0", "Task 1.1", "Task 1.2" }, _view.CalendarInfo.Tasks[1].Tasks.Select(t => t.Name));

            Task first = _view.CalendarInfo.Tasks[0];
            ClickBind(2, 3);
            // Binding the same sizes again keeps the existing Task object rather than making a new
            // one.
            Assert.Same(first, _view.CalendarInfo.Tasks[0]);
        }

        [Fact]
        public void DragScheduledTask_RoundsItsStartToTheNearestMidnight()
        {
            Task child = ScheduledChild();
            DateTime start = child.StartDateTime;

            // 100 pixels of a 60 pixel day are 40 hours: the drop at 16:00 goes on to the next midnight.
            DragBar(child, 100);
            Assert.Equal(start.AddDays(2), child.StartDateTime);
            // The drag moves the task but leaves its Scheduled state.
            Assert.Equal((int)TaskExecutionState.Scheduled, child.GetCustomProperty(Identifier.COLNAME_TASKSTATE));
        }

        [Fact]
        public void DropBeforeTheConstraintDate_TruncatesTheDurationWithoutPrompt()
        {
            Task child = ScheduledChild();
            DateTime start = child.StartDateTime;

            // At 60 pixels a day, −30 pixels is 12 hours before the start.
            DragBar(child, -30);
            Assert.Equal(start, child.StartDateTime);
            // The start stays put, and the duration comes out as 12 hours.
            Assert.Equal(TimeSpan.FromHours(12), child.Duration);
        }

        [Fact]
        public void OriginalTaskData_RestoresOnlyTheTaskItWasTakenFrom()
        {
            ClickBind(1, 2);
            Assert.NotNull(_view.UIElement); // the view makes its rows
            Task task = _view.CalendarInfo.Tasks[0].Tasks[0], other = _view.CalendarInfo.Tasks[0].Tasks[1];
            DateTime start = task.StartDateTime;
            // The backup is taken from the first task only.
            OriginalTaskData backup = OriginalTaskData.BackupTaskData(task);

            foreach (Task t in new[] { task, other })
            {
                t.StartDateTime = start.AddDays(3);
                t.SetCustomProperty(Identifier.COLNAME_TASKSTATE, (int)TaskExecutionState.Scheduled);
                t.SetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER, "Nobody");
            }
            Task target = other;
            // Restoring onto another task leaves that task as it was.
            backup.RestoreTaskData(ref target);
            Assert.Equal(start.AddDays(3), other.StartDateTime);
            Assert.Equal("Nobody", other.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER));

            target = task;
            backup.RestoreTaskData(ref target);
            Assert.Equal(start, task.StartDateTime);
            Assert.Equal((int)TaskExecutionState.Proposed, task.GetCustomProperty(Identifier.COLNAME_TASKSTATE));
            Assert.Equal("User 0.0", task.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER));
            // A fresh backup of the restored task reports Proposed, so the state really came back.
            Assert.Equal(TaskExecutionState.Proposed, OriginalTaskData.BackupTaskData(task).TaskExecutionState);
        }

        [Fact]
        public void ClickingACellOrDoubleClickingATask_ActivatesNoCellAndOpensNoDialog()
        {
            ClickBind(1, 1);
            // The flags stay null if an event never fires, so the Assert.True calls fail then as
            // well.
            bool? cellCancelled = null, dialogCancelled = null;
            _view.CellActivating += (sender, e) => cellCancelled = e.Cancel;
            _view.TaskDialogDisplaying += (sender, e) => dialogCancelled = e.Cancel;
            int openForms = Application.OpenForms.Count;

            // The first row is the first child of the intersection's first child; (5, 5) lands
            // inside it.
            UIElement row = _view.UIElement.GetDescendant(typeof(RowColRegionIntersectionUIElement)).ChildElements[0].ChildElements[0];
            Point cell = new Point(row.Rect.X + 5, row.Rect.Y + 5);
            Mouse("OnMouseDown", cell);
            Mouse("OnMouseUp", cell);
            Mouse("OnMouseDoubleClick", cell);
            Assert.True(cellCancelled);
            Assert.True(dialogCancelled);
            // An unchanged OpenForms count shows that no dialog form was opened.
            Assert.Equal(openForms, Application.OpenForms.Count);
        }

        [Fact]
        public void DataUpdate_KeepsTheActiveTaskAndTheTopVisibleTask()
        {
            DataSet data = new DataSet();
            DataTable projects = data.Tables.Add("Projects");
            // Columns.Add with only a name makes string columns, so the Guids and nulls are stored
            // as given.
            foreach (string column in new[] { "Id", "ProjectKey", "Name", "StartDate" })
                projects.Columns.Add(column);
            projects.Rows.Add(Guid.NewGuid(), "Key", "Project", null);
            DataTable tasks = data.Tables.Add("Tasks");
            foreach (string column in new[] { "Id", "Name", "StartDate", "Duration", "ProjectKey", "ParentTaskId", "Constraint", "ConstraintDateTime", "PercentComplete", "SortString" })
                tasks.Columns.Add(column);
            // Id is the key of the task table.
            tasks.PrimaryKey = new[] { tasks.Columns["Id"] };
            // Gives 30 parents with 3 tasks each, 120 rows; sort strings run "01".."30" for
            // parents and "01/0".."30/2" for their tasks.
            for (int i = 1; i <= 30; i++)
            {
                Guid parentId = Guid.NewGuid();
                tasks.Rows.Add(parentId, "Parent " + i, null, null, "Key", null, null, null, null, i.ToString("00"));
                for (int j = 0; j < 3; j++)
                    tasks.Rows.Add(Guid.NewGuid(), "Task " + i + "." + j, null, null, "Key", parentId, null, null, null, i.ToString("00") + "/" + j);
            }
            _form.Bind(data);
            List<Task> rows = AllTasks(_view.CalendarInfo.Tasks).ToList();
            // Each parent block holds 4 entries, so index 41 = 10×4 + 1 is "Task 11.0" and 45 =
            // 11×4 + 1 is "Task 12.0".
            Task top = rows[41], active = rows[45];
            _view.EnsureTaskInView(top, true);
            _view.ActiveTask = active;
            UIElement rowContainer = _view.UIElement.GetDescendant(typeof(RowColRegionIntersectionUIElement)).ChildElements[0];
            Point topLeft = new Point(rowContainer.Rect.X + 1, rowContainer.Rect.Y + 1);
            // The top-left point of the row container must hit the task scrolled into view.
            Assert.Same(top, _view.TaskFromPoint(topLeft));

            // The new row is added between BeforeDataUpdate and AfterDataUpdate.
            _form.BeforeDataUpdate();
            tasks.Rows.Add(Guid.NewGuid(), "Parent 0", null, null, "Key", null, null, null, null, "00");
            _form.AfterDataUpdate();

            // Sort string "00" puts the new parent first.
            Assert.Equal("Parent 0", _view.CalendarInfo.Tasks[0].Name);
            // 120 rows plus the new parent make 121 items.
            Assert.Equal(121, _form.GetItemCount());
            // Comparing by Id holds whether or not the view hands back the same Task objects after
            // the update.
            Assert.Equal(active.Id, _view.ActiveTask.Id);
            Assert.Equal(top.Id, _view.TaskFromPoint(topLeft).Id);
        }
    }
}
