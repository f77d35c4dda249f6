// Stand-in for the Infragistics controls (not served by any registry here): the calendar info
// with its projects, tasks and data bindings, written from their callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinSchedule {
    public enum DateIntervalUnits { Days, Weeks, Months }

    public enum TaskField {
        Name, StartDateTime, EndDateTime, Duration, Dependencies, Resources, PercentComplete,
        Constraint, ConstraintDateTime, Deadline, Milestone, Notes, RowNumber
    }

    /// <summary>Notes is the only field that tasks are sorted by.</summary>
    public enum SortableTaskField { Notes }

    public enum TaskConstraint { AsSoonAsPossible, StartNoEarlierThan }

    /// <summary>What a drop that breaks a task's constraint does: Cancel puts the task back.</summary>
    public enum TaskConstraintViolationAction { Cancel, TruncateDuration }

    public class TaskConstraintViolationEventArgs : EventArgs {
        public TaskConstraintViolationEventArgs() {
            PromptUser = true;
        }

        public bool PromptUser { get; set; }
        public TaskConstraintViolationAction Action { get; set; }
    }

    public delegate void TaskConstraintViolationHandler(object sender, TaskConstraintViolationEventArgs e);

    /// <summary>A span of time that one timeline column covers.</summary>
    public class DateInterval {
        private readonly int _intervals;
        private readonly DateIntervalUnits _units;

        public DateInterval(int intervals, DateIntervalUnits units) {
            _intervals = intervals;
            _units = units;
        }

        internal DateTime AddTo(DateTime date) {
            if (_units == DateIntervalUnits.Months)
                return date.AddMonths(_intervals);
            return date.AddDays(_units == DateIntervalUnits.Weeks ? 7 * _intervals : _intervals);
        }
    }

    public class Project {
        public Guid Id { get; internal set; }
        public string Key { get; internal set; }
        public string Name { get; internal set; }
        public DateTime StartDate { get; internal set; }
    }

    public class Task {
        internal UltraCalendarInfo _calendarInfo;
        private readonly Dictionary<string, object> _customProperties = new Dictionary<string, object>();

        public Task() {
            Tasks = new TasksCollection(null);
        }

        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public DateTime StartDateTime { get; set; }
        public TimeSpan Duration { get; set; }
        public Project Project { get; internal set; }
        public Task Parent { get; internal set; }
        public TasksCollection Tasks { get; private set; }
        public TaskConstraint Constraint { get; internal set; }
        public DateTime ConstraintDateTime { get; internal set; }
        public int PercentComplete { get; internal set; }
        public string Notes { get; internal set; }
        /// <summary>The task's row in the view that shows it.</summary>
        public int RowNumber { get; internal set; }

        public DateTime EndDateTime {
            get { return StartDateTime + Duration; }
        }

        public bool IsSummary {
            get { return Tasks.Count > 0; }
        }

        /// <summary>The value set for the custom column, else the column's default.</summary>
        public object GetCustomProperty(string key) {
            object value;
            return _customProperties.TryGetValue(key, out value) ? value : _calendarInfo.CustomTaskColumns[key].DefaultValue;
        }

        /// <summary>Sets the custom column's value as it is given.</summary>
        public void SetCustomProperty(string key, object value) {
            _customProperties[key] = value;
        }
    }

    public class TasksCollection : IEnumerable<Task> {
        private readonly UltraCalendarInfo _owner;
        internal List<Task> _tasks = new List<Task>();

        internal TasksCollection(UltraCalendarInfo owner) {
            _owner = owner;
        }

        public int Count {
            get { return _tasks.Count; }
        }

        public Task this[int index] {
            get { return _tasks[index]; }
        }

        /// <summary>The fields that keep every level of the calendar's tasks sorted.</summary>
        public SortedTaskFieldsCollection SortedFields {
            get { return _owner.SortedFields; }
        }

        public IEnumerator<Task> GetEnumerator() {
            return _tasks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public class SortedTaskFieldsCollection {
        private readonly UltraCalendarInfo _owner;
        private readonly List<SortOrder> _orders = new List<SortOrder>();

        internal SortedTaskFieldsCollection(UltraCalendarInfo owner) {
            _owner = owner;
        }

        internal int Count {
            get { return _orders.Count; }
        }

        /// <summary>
        /// This stub ignores the field argument, and Compare always orders by Notes. The real
        /// collection sorts by the field passed in.
        /// </summary>
        public void Add(SortableTaskField field, SortOrder sortOrder) {
            _orders.Add(sortOrder);
            _owner.DataBindingsForTasks.Dirty = true;
            _owner.OnDataChanged();
        }

        internal int Compare(Task x, Task y) {
            foreach (SortOrder order in _orders) {
                int result = string.Compare(x.Notes, y.Notes);
                if (result != 0)
                    return order == SortOrder.Descending ? -result : result;
            }
            return 0;
        }
    }

    public class CustomTaskColumn {
        internal CustomTaskColumn(string key, object defaultValue) {
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; private set; }
        public object DefaultValue { get; private set; }
    }

    public class CustomTaskColumnsCollection : System.Collections.ObjectModel.KeyedCollection<string, CustomTaskColumn> {
        /// <summary>
        /// This stub keeps only the key and the default value, and drops dataType and readOnly. In
        /// the real collection the column takes the given data type, and readOnly keeps it from
        /// being edited.
        /// </summary>
        public void Add(string key, Type dataType, bool readOnly, object defaultValue) {
            Add(new CustomTaskColumn(key, defaultValue));
        }

        protected override string GetKeyForItem(CustomTaskColumn item) {
            return item.Key;
        }
    }

    /// <summary>
    /// Reads the rows of a bound list by member names. The rows are read when they are next
    /// needed after the binding or the list has changed.
    /// </summary>
    public class DataBinding {
        private readonly UltraCalendarInfo _owner;
        private CurrencyManager _currencyManager;
        private PropertyDescriptorCollection _properties;
        internal bool Dirty = true;

        internal DataBinding(UltraCalendarInfo owner) {
            _owner = owner;
        }

        public Control BindingContextControl { get; set; }
        public string IdMember { get; set; }
        public string NameMember { get; set; }

        public void SetDataBinding(object dataSource, string dataMember) {
            IBindingList list = _currencyManager == null ? null : _currencyManager.List as IBindingList;
            if (list != null)
                list.ListChanged -= OnListChanged;

            _currencyManager = (CurrencyManager)BindingContextControl.BindingContext[dataSource, dataMember];
            list = _currencyManager.List as IBindingList;
            if (list != null)
                list.ListChanged += OnListChanged;
            OnListChanged(list, null);
        }

        private void OnListChanged(object sender, ListChangedEventArgs e) {
            Dirty = true;
            _owner.OnDataChanged();
        }

        internal IList Read() {
            Dirty = false;
            if (_currencyManager == null)
                return new object[0];
            _properties = _currencyManager.GetItemProperties();
            return _currencyManager.List;
        }

        internal object Value(object row, string member) {
            object value = member == null ? null : _properties[member].GetValue(row);
            return value is DBNull ? null : value;
        }
    }

    public class ProjectsDataBinding : DataBinding {
        internal ProjectsDataBinding(UltraCalendarInfo owner) : base(owner) {
        }

        public string KeyMember { get; set; }
        public string StartDateMember { get; set; }
    }

    public class TasksDataBinding : DataBinding {
        internal TasksDataBinding(UltraCalendarInfo owner) : base(owner) {
        }

        public string StartDateTimeMember { get; set; }
        public string DurationMember { get; set; }
        public string ProjectKeyMember { get; set; }
        public string ParentTaskIdMember { get; set; }
        public string ConstraintMember { get; set; }
        public string ConstraintDateTimeMember { get; set; }
        public string PercentCompleteMember { get; set; }
        public string NotesMember { get; set; }
    }

    /// <summary>
    /// Holds the projects and tasks read from the data bindings. Projects[0] is the calendar's own
    /// project, for tasks that name no bound project.
    /// </summary>
    public class UltraCalendarInfo {
        private readonly List<Project> _projects = new List<Project>();
        private readonly TasksCollection _tasks;

        public UltraCalendarInfo() {
            _projects.Add(new Project { Key = String.Empty, Name = String.Empty });
            _tasks = new TasksCollection(this);
            SortedFields = new SortedTaskFieldsCollection(this);
            CustomTaskColumns = new CustomTaskColumnsCollection();
            DataBindingsForProjects = new ProjectsDataBinding(this);
            DataBindingsForTasks = new TasksDataBinding(this);
        }

        public event TaskConstraintViolationHandler TaskConstraintViolation;

        /// <summary>Raised when the bound data or the sort has changed.</summary>
        internal event EventHandler DataChanged;

        public ProjectsDataBinding DataBindingsForProjects { get; private set; }
        public TasksDataBinding DataBindingsForTasks { get; private set; }
        public CustomTaskColumnsCollection CustomTaskColumns { get; private set; }
        internal SortedTaskFieldsCollection SortedFields { get; private set; }

        public List<Project> Projects {
            get { EnsureData(); return _projects; }
        }

        /// <summary>The root tasks; each holds its children.</summary>
        public TasksCollection Tasks {
            get { EnsureData(); return _tasks; }
        }

        internal void OnDataChanged() {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        internal void OnTaskConstraintViolation(TaskConstraintViolationEventArgs e) {
            if (TaskConstraintViolation != null)
                TaskConstraintViolation(this, e);
        }

        private void EnsureData() {
            if (DataBindingsForProjects.Dirty) {
                ReadProjects();
                DataBindingsForTasks.Dirty = true;
            }
            if (DataBindingsForTasks.Dirty)
                ReadTasks();
        }

        private void ReadProjects() {
            ProjectsDataBinding binding = DataBindingsForProjects;
            _projects.RemoveRange(1, _projects.Count - 1);
            foreach (object row in binding.Read()) {
                _projects.Add(new Project {
                    Id = new Guid(binding.Value(row, binding.IdMember).ToString()),
                    Key = Convert.ToString(binding.Value(row, binding.KeyMember)),
                    Name = Convert.ToString(binding.Value(row, binding.NameMember)),
                    StartDate = binding.Value(row, binding.StartDateMember) as DateTime? ?? DateTime.Today
                });
            }
        }

        private void ReadTasks() {
            TasksDataBinding binding = DataBindingsForTasks;
            Dictionary<Guid, Task> tasksById = new Dictionary<Guid, Task>();
            List<KeyValuePair<Task, object>> parentIds = new List<KeyValuePair<Task, object>>();
            _tasks._tasks.Clear();

            foreach (object row in binding.Read()) {
                object constraint = binding.Value(row, binding.ConstraintMember);
                string projectKey = Convert.ToString(binding.Value(row, binding.ProjectKeyMember));
                Task task = new Task {
                    _calendarInfo = this,
                    Id = new Guid(binding.Value(row, binding.IdMember).ToString()),
                    Name = Convert.ToString(binding.Value(row, binding.NameMember)),
                    StartDateTime = binding.Value(row, binding.StartDateTimeMember) as DateTime? ?? DateTime.Today,
                    Duration = binding.Value(row, binding.DurationMember) as TimeSpan? ?? TimeSpan.Zero,
                    Project = _projects.FirstOrDefault(p => p.Key == projectKey) ?? _projects[0],
                    Constraint = constraint == null ? TaskConstraint.AsSoonAsPossible : (TaskConstraint)Convert.ToInt32(constraint),
                    ConstraintDateTime = binding.Value(row, binding.ConstraintDateTimeMember) as DateTime? ?? DateTime.MinValue,
                    PercentComplete = Convert.ToInt32(binding.Value(row, binding.PercentCompleteMember)),
                    Notes = Convert.ToString(binding.Value(row, binding.NotesMember))
                };
                tasksById[task.Id] = task;
                parentIds.Add(new KeyValuePair<Task, object>(task, binding.Value(row, binding.ParentTaskIdMember)));
            }

            // A task whose parent is not among the rows is a root task.
            foreach (KeyValuePair<Task, object> pair in parentIds) {
                Task parent;
                if (pair.Value != null && tasksById.TryGetValue(new Guid(pair.Value.ToString()), out parent)) {
                    pair.Key.Parent = parent;
                    parent.Tasks._tasks.Add(pair.Key);
                }
                else _tasks._tasks.Add(pair.Key);
            }
            Sort(_tasks);
        }

        private void Sort(TasksCollection tasks) {
            if (SortedFields.Count > 0)
                tasks._tasks = tasks._tasks.OrderBy(t => t, Comparer<Task>.Create(SortedFields.Compare)).ToList();
            foreach (Task task in tasks)
                Sort(task.Tasks);
        }
    }
}

namespace Infragistics.Win.UltraWinSchedule.TaskUI {
    public class TaskDialogDisplayingEventArgs : CancelEventArgs {
    }

    public delegate void TaskDialogDisplayingHandler(object sender, TaskDialogDisplayingEventArgs e);
}
