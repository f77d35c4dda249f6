// Stand-in for the Infragistics controls (not served by any registry here): a plain Gantt view,
// grid rows on the left and a day timeline on the right, written from its callers in src/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.Editors;
using Infragistics.Win.UltraWinGanttView.UIElements;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinSchedule;
using Infragistics.Win.UltraWinSchedule.TaskUI;

namespace Infragistics.Win.UltraWinGrid {
    public enum RowSelectorHeaderStyle { None }

    /// <summary>The grid part that holds the rows; its first child is their container.</summary>
    public class RowColRegionIntersectionUIElement : UIElement {
        public RowColRegionIntersectionUIElement(UIElement parent) : base(parent) {
        }
    }

    public class CellActivatingEventArgs : CancelEventArgs {
    }

    public delegate void CellActivatingHandler(object sender, CellActivatingEventArgs e);
}

namespace Infragistics.Win.UltraWinGanttView.UIElements {
    /// <summary>The chart part that holds a TaskUIElement for each shown task.</summary>
    public class TaskAreaUIElement : UIElement {
        public TaskAreaUIElement(UIElement parent) : base(parent) {
        }
    }

    public class TaskUIElement : UIElement {
        public TaskUIElement(UIElement parent) : base(parent) {
        }
    }

    public class TaskBarUIElement : UIElement {
        public TaskBarUIElement(UIElement parent) : base(parent) {
            BackColor = Color.SteelBlue;
            BorderColor = Color.MidnightBlue;
        }
    }

    public class TaskBarTextUIElement : TextUIElement {
        public TaskBarTextUIElement(UIElement parent) : base(parent) {
            ForeColor = Color.White;
            TextHAlign = HAlign.Center;
        }
    }
}

namespace Infragistics.Win.UltraWinGanttView {
    public enum BarTextField { Resources }

    public enum TaskElementDragPhase { Start, Drag }

    public class InitializeTaskGridRowEventArgs : EventArgs {
        internal InitializeTaskGridRowEventArgs(Task task) {
            Task = task;
        }

        public Task Task { get; private set; }
    }

    public class TaskElementDraggingEventArgs : EventArgs {
        internal TaskElementDraggingEventArgs(Task task, TaskElementDragPhase phase) {
            Task = task;
            Phase = phase;
        }

        public Task Task { get; private set; }
        public TaskElementDragPhase Phase { get; private set; }
    }

    public class TaskElementDragCompleteEventArgs : EventArgs {
        internal TaskElementDragCompleteEventArgs(Task task) {
            Task = task;
        }

        public Task Task { get; private set; }
    }

    public class ActiveTaskChangedEventArgs : EventArgs {
    }

    public delegate void InitializeTaskGridRowHandler(object sender, InitializeTaskGridRowEventArgs e);
    public delegate void TaskElementDraggingHandler(object sender, TaskElementDraggingEventArgs e);
    public delegate void TaskElementDragCompleteHandler(object sender, TaskElementDragCompleteEventArgs e);
    public delegate void ActiveTaskChangedHandler(object sender, ActiveTaskChangedEventArgs e);

    /// <summary>The view's own texts: a grid caption is "TaskProxy_PropertyDisplayName_Task." and the field.</summary>
    public static class Resources {
        private static readonly Infragistics.Shared.ResourceCustomizer _customizer = new Infragistics.Shared.ResourceCustomizer();

        public static Infragistics.Shared.ResourceCustomizer Customizer {
            get { return _customizer; }
        }
    }

    public class TaskColumnSettings {
        public TaskColumnSettings() {
            Width = 100;
        }

        public DefaultableBoolean Visible { get; set; }
        public int VisiblePosition { get; set; }
        public int Width { get; set; }
    }

    /// <summary>Column settings by TaskField name or custom column key, made when first asked for.</summary>
    public class TaskColumnSettingsCollection {
        private readonly Dictionary<string, TaskColumnSettings> _settings = new Dictionary<string, TaskColumnSettings>();

        public TaskColumnSettings GetValue(string key) {
            TaskColumnSettings settings;
            if (!_settings.TryGetValue(key, out settings))
                _settings[key] = settings = new TaskColumnSettings();
            return settings;
        }

        public TaskColumnSettings this[string key] {
            get { return GetValue(key); }
        }

        public TaskColumnSettings this[TaskField field] {
            get { return GetValue(field.ToString()); }
        }
    }

    public class GridSettings {
        private readonly TaskColumnSettingsCollection _columnSettings = new TaskColumnSettingsCollection();

        public TaskColumnSettingsCollection ColumnSettings {
            get { return _columnSettings; }
        }

        public RowSelectorHeaderStyle RowSelectorHeaderStyle { get; set; }
    }

    public class BarSettings {
        public BarSettings() {
            BarHeight = 20;
        }

        public int BarHeight { get; set; }
        /// <summary>
        /// This stub never reads BarTextRight: it draws no text beside a bar and puts the task name
        /// inside the bar instead. The real view shows the chosen field to the right of each bar.
        /// </summary>
        public BarTextField BarTextRight { get; set; }
        public DefaultableBoolean BarVisible { get; set; }
        public DefaultableBoolean StartIndicatorVisible { get; set; }
        public DefaultableBoolean EndIndicatorVisible { get; set; }
    }

    public class TimelineSettings {
        private readonly BarSettings _barSettings = new BarSettings();
        private readonly BarSettings _barSettingsSummary = new BarSettings();

        public TimelineSettings() {
            PrimaryInterval = new DateInterval(1, DateIntervalUnits.Days);
        }

        /// <summary>The span of one timeline column.</summary>
        public DateInterval PrimaryInterval { get; set; }

        public BarSettings BarSettings {
            get { return _barSettings; }
        }

        public BarSettings BarSettingsSummary {
            get { return _barSettingsSummary; }
        }
    }

    /// <summary>
    /// Shows the tasks of one project: grid rows on the left, GridAreaWidth wide, and a bar for each
    /// task on the timeline on the right. The element tree is made anew at each layout.
    /// </summary>
    public class UltraGanttView : Control, ISupportInitialize {
        private const int HeaderHeight = 24;
        private const int IntervalWidth = 60;
        private const int SplitterGrip = 3;

        private readonly VScrollBar _scrollBar = new VScrollBar();
        private readonly List<Task> _rows = new List<Task>();
        private readonly GridSettings _gridSettings = new GridSettings();
        private readonly TimelineSettings _timelineSettings = new TimelineSettings();
        private UltraCalendarInfo _calendarInfo;
        private Project _project;
        private Task _activeTask;
        private Task _activeCellTask;
        private int _activeCellX;
        private int _gridAreaWidth = 250;
        private bool _rowsDirty = true;
        private int _updateCount;
        private UIElement _uiElement;
        private DateTime _origin = DateTime.Today;

        private bool _splitterDragging;
        private Task _dragTask;
        private bool _dragging;
        private int _dragStartX;
        private DateTime _dragOriginalStart;

        public UltraGanttView() {
            DoubleBuffered = true;
            BackColor = Color.White;
            _scrollBar.Dock = DockStyle.Right;
            _scrollBar.ValueChanged += delegate { Invalidate(); };
            Controls.Add(_scrollBar);
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event InitializeTaskGridRowHandler InitializeTaskGridRow;
        public event TaskElementDraggingHandler TaskElementDragging;
        public event TaskElementDragCompleteHandler TaskElementDragComplete;
        public event CellActivatingHandler CellActivating;
        public event ActiveTaskChangedHandler ActiveTaskChanged;
        public event TaskDialogDisplayingHandler TaskDialogDisplaying;

        #endregion Events

        #region Properties

        public UltraCalendarInfo CalendarInfo {
            get { return _calendarInfo; }
            set {
                if (_calendarInfo != null)
                    _calendarInfo.DataChanged -= OnDataChanged;
                _calendarInfo = value;
                if (_calendarInfo != null)
                    _calendarInfo.DataChanged += OnDataChanged;
                OnDataChanged(this, EventArgs.Empty);
                OnPropertyChanged();
            }
        }

        /// <summary>The project whose tasks are shown; the calendar's own project when none is set.</summary>
        public Project Project {
            get { return _project; }
            set {
                _project = value;
                OnDataChanged(this, EventArgs.Empty);
                OnPropertyChanged();
            }
        }

        public int GridAreaWidth {
            get { return _gridAreaWidth; }
            set {
                _gridAreaWidth = value;
                Invalidate();
                OnPropertyChanged();
            }
        }

        public int VerticalSplitterMinimumResizeWidth { get; set; }

        public GridSettings GridSettings {
            get { return _gridSettings; }
        }

        public TimelineSettings TimelineSettings {
            get { return _timelineSettings; }
        }

        public IUIElementCreationFilter CreationFilter { get; set; }
        public IUIElementDrawFilter DrawFilter { get; set; }

        public Task ActiveTask {
            get { return _activeTask; }
            set {
                if (value == _activeTask)
                    return;
                _activeTask = value;
                Invalidate();
                if (ActiveTaskChanged != null)
                    ActiveTaskChanged(this, new ActiveTaskChangedEventArgs());
            }
        }

        /// <summary>The root of the element tree, laid out for the view as it is now.</summary>
        public UIElement UIElement {
            get {
                EnsureRows();
                // On every read, this stub makes a new root element and rebuilds the whole tree,
                // so elements taken from an earlier read are left out of date. The real control
                // returns the same main element each time it is read.
                _uiElement = new UIElement(null) { Rect = new Rectangle(0, 0, ClientSize.Width - _scrollBar.Width, ClientSize.Height) };
                CreateElements(_uiElement);
                return _uiElement;
            }
        }

        private int RowHeight {
            get { return _timelineSettings.BarSettings.BarHeight + 8; }
        }

        private int VisibleRowCount {
            get { return Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight); }
        }

        private int TopRow {
            get { return _scrollBar.Value; }
            set { _scrollBar.Value = Math.Max(0, Math.Min(value, _rows.Count - VisibleRowCount)); }
        }

        private double TicksPerPixel {
            get { return (_timelineSettings.PrimaryInterval.AddTo(_origin) - _origin).Ticks / (double)IntervalWidth; }
        }

        #endregion Properties

        #region Methods

        public void BeginInit() {
        }

        public void EndInit() {
        }

        /// <summary>Stops repainting until EndUpdate.</summary>
        public void BeginUpdate() {
            _updateCount++;
        }

        public void EndUpdate() {
            if (_updateCount > 0 && --_updateCount == 0)
                Invalidate();
        }

        /// <summary>The task on the row at the point, in the grid or the chart.</summary>
        public Task TaskFromPoint(Point point) {
            EnsureRows();
            int row = point.Y < HeaderHeight ? -1 : TopRow + (point.Y - HeaderHeight) / RowHeight;
            return row >= 0 && row < _rows.Count ? _rows[row] : null;
        }

        /// <summary>Scrolls the task's row into view, as the top row when scrollToTop is true.</summary>
        public void EnsureTaskInView(Task task, bool scrollToTop) {
            EnsureRows();
            int row = _rows.IndexOf(task);
            if (row < 0)
                return;
            if (scrollToTop || row < TopRow)
                TopRow = row;
            else if (row >= TopRow + VisibleRowCount)
                TopRow = row - VisibleRowCount + 1;
        }

        private void OnPropertyChanged() {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs());
        }

        private void OnDataChanged(object sender, EventArgs e) {
            _rowsDirty = true;
            Invalidate();
        }

        /// <summary>Makes a grid row for each task of the shown project, after a binding or a data change.</summary>
        private void EnsureRows() {
            if (!_rowsDirty)
                return;
            _rowsDirty = false;
            _rows.Clear();
            if (_calendarInfo != null) {
                Project project = _project ?? _calendarInfo.Projects[0];
                foreach (Task task in _calendarInfo.Tasks) {
                    if (task.Project == project)
                        AddRows(task);
                }
            }
            foreach (Task task in _rows) {
                if (InitializeTaskGridRow != null)
                    InitializeTaskGridRow(this, new InitializeTaskGridRowEventArgs(task));
            }
            _origin = _rows.Count == 0 ? DateTime.Today : _rows.Min(t => t.StartDateTime).Date.AddDays(-1);
            if (!_rows.Contains(_activeTask))
                ActiveTask = null;
            UpdateScrollBar();
        }

        private void AddRows(Task task) {
            task.RowNumber = _rows.Count;
            _rows.Add(task);
            foreach (Task child in task.Tasks)
                AddRows(child);
        }

        private void UpdateScrollBar() {
            _scrollBar.Maximum = Math.Max(0, _rows.Count - 1);
            _scrollBar.LargeChange = VisibleRowCount;
            TopRow = TopRow;
        }

        /// <summary>The keys of the shown grid columns, by VisiblePosition.</summary>
        private List<string> VisibleColumns() {
            IEnumerable<string> keys = Enum.GetNames(typeof(TaskField));
            if (_calendarInfo != null)
                keys = keys.Concat(_calendarInfo.CustomTaskColumns.Select(c => c.Key));
            return keys.Where(k => _gridSettings.ColumnSettings[k].Visible != DefaultableBoolean.False)
                .OrderBy(k => _gridSettings.ColumnSettings[k].VisiblePosition).ToList();
        }

        private static string Caption(string key) {
            return Resources.Customizer.GetCustomizedString("TaskProxy_PropertyDisplayName_Task." + key) ?? key;
        }

        private object CellValue(Task task, string key) {
            if (_calendarInfo.CustomTaskColumns.Contains(key))
                return task.GetCustomProperty(key);
            switch (key) {
                case "Name": return task.Name;
                case "StartDateTime": return task.StartDateTime;
                case "EndDateTime": return task.EndDateTime;
                case "Duration": return task.Duration;
                case "PercentComplete": return task.PercentComplete;
                case "Constraint": return task.Constraint;
                case "ConstraintDateTime": return task.ConstraintDateTime;
                case "Notes": return task.Notes;
                case "RowNumber": return task.RowNumber;
                default: return null;
            }
        }

        private int DateToX(DateTime date) {
            return Math.Min(_gridAreaWidth, ClientSize.Width) + (int)((date - _origin).Ticks / TicksPerPixel);
        }

        private static T Add<T>(UIElement parent, T child, Rectangle rect) where T : UIElement {
            child.Rect = rect;
            parent.ChildElements.Add(child);
            return child;
        }

        /// <summary>
        /// Makes the element's children unless the creation filter made them, then goes on into the
        /// children as the filter left them.
        /// </summary>
        private void CreateElements(UIElement element) {
            if (CreationFilter == null || !CreationFilter.BeforeCreateChildElements(element))
                CreateChildElements(element);
            if (CreationFilter != null)
                CreationFilter.AfterCreateChildElements(element);
            foreach (UIElement child in element.ChildElements.ToArray())
                CreateElements(child);
        }

        private void CreateChildElements(UIElement element) {
            Rectangle rect = element.Rect;
            int split = Math.Min(_gridAreaWidth, rect.Width);
            int rowCount = Math.Min(VisibleRowCount + 1, _rows.Count - TopRow);

            if (element == _uiElement) {
                UIElement grid = Add(element, new UIElement(element), new Rectangle(0, 0, split, rect.Height));
                grid.BorderColor = SystemColors.ControlDark;
                Add(grid, new RowColRegionIntersectionUIElement(grid), new Rectangle(0, HeaderHeight, split, rect.Height - HeaderHeight));
                int x = 0;
                foreach (string key in VisibleColumns()) {
                    int width = _gridSettings.ColumnSettings[key].Width;
                    TextUIElement caption = Add(grid, new TextUIElement(grid), new Rectangle(x, 0, width, HeaderHeight));
                    caption.Text = Caption(key);
                    caption.BackColor = SystemColors.Control;
                    caption.BorderColor = SystemColors.ControlDark;
                    x += width;
                }

                UIElement chart = Add(element, new UIElement(element), new Rectangle(split, 0, rect.Width - split, rect.Height));
                for (DateTime date = _origin; DateToX(date) < rect.Width; date = _timelineSettings.PrimaryInterval.AddTo(date)) {
                    int left = DateToX(date);
                    TextUIElement caption = Add(chart, new TextUIElement(chart), new Rectangle(left, 0, DateToX(_timelineSettings.PrimaryInterval.AddTo(date)) - left, rect.Height));
                    caption.Text = date.ToString("dd.MM.");
                    caption.TextVAlign = VAlign.Top;
                    caption.BorderColor = SystemColors.ControlLight;
                }
                Add(chart, new TaskAreaUIElement(chart), new Rectangle(split, HeaderHeight, rect.Width - split, rect.Height - HeaderHeight));
            }
            else if (element is RowColRegionIntersectionUIElement) {
                UIElement rowContainer = Add(element, new UIElement(element), rect);
                List<string> columns = VisibleColumns();
                for (int i = 0; i < rowCount; i++) {
                    Task task = _rows[TopRow + i];
                    UIElement row = Add(rowContainer, new UIElement(rowContainer), new Rectangle(rect.X, rect.Y + i * RowHeight, rect.Width, RowHeight));
                    row.Context = task;
                    row.BackColor = task == _activeTask ? Color.LightSteelBlue : Color.White;
                    int x = 0;
                    foreach (string key in columns) {
                        int width = _gridSettings.ColumnSettings[key].Width;
                        int indent = key == "Name" ? 12 * Depth(task) : 0;
                        TextUIElement cell = Add(row, new TextUIElement(row), new Rectangle(x + indent, row.Rect.Y, width - indent, RowHeight));
                        cell.Text = Convert.ToString(CellValue(task, key));
                        cell.BorderColor = Color.Gainsboro;
                        if (task == _activeCellTask && x == _activeCellX)
                            cell.BackColor = SystemColors.Highlight;
                        x += width;
                    }
                }
            }
            else if (element is TaskAreaUIElement) {
                for (int i = 0; i < rowCount; i++) {
                    Task task = _rows[TopRow + i];
                    TaskUIElement taskElement = Add(element, new TaskUIElement(element), new Rectangle(rect.X, rect.Y + i * RowHeight, rect.Width, RowHeight));
                    taskElement.Context = task;
                    if (task == _activeTask)
                        taskElement.BackColor = Color.AliceBlue;
                }
            }
            else if (element is TaskUIElement) {
                Task task = (Task)element.Context;
                BarSettings barSettings = task.IsSummary ? _timelineSettings.BarSettingsSummary : _timelineSettings.BarSettings;
                if (barSettings.BarVisible == DefaultableBoolean.False)
                    return;
                int left = DateToX(task.StartDateTime);
                TaskBarUIElement bar = Add(element, new TaskBarUIElement(element), new Rectangle(left, rect.Y + 4, Math.Max(2, DateToX(task.EndDateTime) - left), _timelineSettings.BarSettings.BarHeight));
                if (task.IsSummary)
                    bar.BackColor = Color.Black;
            }
            else if (element is TaskBarUIElement) {
                Add(element, new TaskBarTextUIElement(element), rect).Text = ((Task)element.GetContext(typeof(Task))).Name;
            }
        }

        private static int Depth(Task task) {
            return task.Parent == null ? 0 : 1 + Depth(task.Parent);
        }

        #endregion Methods

        #region Overrides

        protected override void OnPaint(PaintEventArgs e) {
            if (_updateCount > 0)
                return;
            UIElement.Draw(e.Graphics, DrawFilter);
            base.OnPaint(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            UpdateScrollBar();
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            TopRow -= Math.Sign(e.Delta) * 3;
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            Focus();
            if (e.Button != MouseButtons.Left)
                return;
            if (Math.Abs(e.X - _gridAreaWidth) <= SplitterGrip) {
                _splitterDragging = true;
                return;
            }
            Task task = TaskFromPoint(e.Location);
            if (task == null)
                return;
            ActiveTask = task;
            UIElement element = UIElement.ElementFromPoint(e.Location);
            if (e.X < _gridAreaWidth) {
                CellActivatingEventArgs args = new CellActivatingEventArgs();
                if (CellActivating != null)
                    CellActivating(this, args);
                if (!args.Cancel && element is TextUIElement) {
                    _activeCellTask = task;
                    _activeCellX = element.Rect.X;
                }
                return;
            }
            while (element != null && !(element is TaskBarUIElement))
                element = element.Parent;
            if (element != null) {
                _dragTask = task;
                _dragStartX = e.X;
                _dragOriginalStart = task.StartDateTime;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (_splitterDragging) {
                GridAreaWidth = Math.Max(VerticalSplitterMinimumResizeWidth, e.X);
                return;
            }
            Cursor = Math.Abs(e.X - _gridAreaWidth) <= SplitterGrip ? Cursors.VSplit : Cursors.Default;
            if (_dragTask == null || (!_dragging && Math.Abs(e.X - _dragStartX) < SplitterGrip))
                return;
            if (TaskElementDragging != null)
                TaskElementDragging(this, new TaskElementDraggingEventArgs(_dragTask, _dragging ? TaskElementDragPhase.Drag : TaskElementDragPhase.Start));
            _dragging = true;
            _dragTask.StartDateTime = DraggedStart(e.X);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            _splitterDragging = false;
            Task task = _dragTask;
            _dragTask = null;
            if (!_dragging)
                return;
            _dragging = false;
            task.StartDateTime = DraggedStart(e.X);

            TaskConstraintViolationAction action = TaskConstraintViolationAction.TruncateDuration;
            if (task.Constraint == TaskConstraint.StartNoEarlierThan && task.StartDateTime < task.ConstraintDateTime) {
                TaskConstraintViolationEventArgs args = new TaskConstraintViolationEventArgs();
                _calendarInfo.OnTaskConstraintViolation(args);
                if (args.PromptUser)
                    MessageBox.Show(String.Format("Der Vorgang kann nicht vor dem {0:d} beginnen.", task.ConstraintDateTime), task.Name);
                action = args.Action;
                // Cancel puts the task back; truncating starts it on its constraint date, ending where it was dropped.
                DateTime end = task.EndDateTime;
                task.StartDateTime = action == TaskConstraintViolationAction.Cancel ? _dragOriginalStart : task.ConstraintDateTime;
                if (action == TaskConstraintViolationAction.TruncateDuration)
                    task.Duration = end > task.StartDateTime ? end - task.StartDateTime : TimeSpan.Zero;
            }
            if (action != TaskConstraintViolationAction.Cancel && TaskElementDragComplete != null)
                TaskElementDragComplete(this, new TaskElementDragCompleteEventArgs(task));
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e) {
            base.OnMouseDoubleClick(e);
            Task task = TaskFromPoint(e.Location);
            if (task == null)
                return;
            TaskDialogDisplayingEventArgs args = new TaskDialogDisplayingEventArgs();
            if (TaskDialogDisplaying != null)
                TaskDialogDisplaying(this, args);
            if (!args.Cancel)
                new Form { Text = task.Name, Size = new Size(300, 100), StartPosition = FormStartPosition.CenterParent }.Show(FindForm());
        }

        private DateTime DraggedStart(int x) {
            return _dragOriginalStart + TimeSpan.FromTicks((long)((x - _dragStartX) * TicksPerPixel));
        }

        #endregion Overrides
    }
}
