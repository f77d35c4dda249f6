/*
 * Shows generated project and task data in an Infragistics Gantt view and lets the user drag task
 * bars by whole days. Clicking the bind button builds fresh Projects and Tasks tables from the two
 * numeric editors. The first click adds them to a DataSet that stays with the form. Later clicks
 * diff the new tasks against that DataSet and merge in only the added, deleted and changed rows.
 * Bind attaches the calendar info to that DataSet the first time only, so later merges reach the
 * view through the existing bindings. Grid-row and drag events then copy extra row columns onto
 * each task, snap start times to midnight and check the task's state before a move is kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;

using Infragistics.Win;
using Infragistics.Win.Editors;
using Infragistics.Win.UltraWinGanttView;
using Infragistics.Win.UltraWinSchedule;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinGrid;
using System.Diagnostics;
using Infragistics.Win.UltraWinSchedule.TaskUI;
using Infragistics.Win.UltraWinEditors;

namespace GanttSample
{
    /// <summary>
    /// Form hosting the Gantt view, the bind button and two editors that set how many parent tasks
    /// and child tasks per parent are generated.
    /// </summary>
    public class Form1 : Form
    {
    #region Variables / Consts

      /// <summary>
      /// Both filters are created in the constructor and assigned to the Gantt view there.
      /// </summary>
      private CreationFilter _creationFilter;
      private DrawFilter _drawFilter;

      /// <summary>
      /// True until the first Bind, so data bindings are created exactly once however often Bind
      /// runs.
      /// </summary>
      private bool _firstTime;
      
      /// <summary>
      /// DataSet that stays with the form across clicks and is bound to the view; later clicks
      /// merge task changes into it instead of replacing it.
      /// </summary>
      private DataSet _resultSet;

      /// <summary>
      /// DataSet last passed to Bind; the binding setup reads its Projects and Tasks tables, and
      /// InitializeTaskGridRow looks rows up in its Tasks table.
      /// </summary>
      private DataSet _ganttData;

      /// <summary>
      /// Created in CustomizeUI before anything else touches it; holds the custom task columns, the
      /// bindings and the sort order.
      /// </summary>
      private UltraCalendarInfo _calendarInfo;

      /// <summary>
      /// Choices for the timeline's primary interval; the index is set to 0 in the constructor, so
      /// the timeline starts at one day per interval.
      /// </summary>
      private List<DateInterval> _dateIntervalList;
      private int _currentDateIntervalIdx;

      private DateTime _oldTaskStartDate;

      /// <summary>
      /// Snapshot taken when a drag starts; HandleTaskAfterDragDrop reads its state and can restore
      /// the task from it, so a drag must begin before it completes.
      /// </summary>
      private OriginalTaskData taskData;

      /// <summary>
      /// Captured by BeforeDataUpdate and looked up again by Id in AfterDataUpdate, so the view can
      /// return to the same rows after the data changes.
      /// </summary>
      private Task _firstVisibleTask = null;
      private Task _lastActiveTask = null;
      /// <summary>
      /// Rows between the active task and the first visible task, or -1 when either of them was
      /// missing.
      /// </summary>
      private int _lastActiveTaskScrollOffset = -1;

    #endregion Variables / Consts

    #region Windows Form Designer generated code

      private System.ComponentModel.IContainer components = null;

      private UltraGanttView ultraGanttView;
      private UltraPanel ultraPanel1;
      private Button btnBind;
      private UltraNumericEditor uneTasks;
      private UltraLabel lblTasks;
      private UltraLabel lblParentTasks;
      private UltraNumericEditor uneParentTasks;

      /// <summary>
      /// Builds the controls and hooks up the button click, the Gantt view's Paint and the form's
      /// Load. The constructor runs CustomizeUI afterwards, so the column positions and grid width
      /// set here are overwritten by the values set there.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
         this.ultraPanel1 = new UltraPanel();
         this.btnBind = new Button();
         this.ultraGanttView = new UltraGanttView();
         this.uneParentTasks = new UltraNumericEditor();
         this.lblParentTasks = new UltraLabel();
         this.lblTasks = new UltraLabel();
         this.uneTasks = new UltraNumericEditor();
         this.ultraPanel1.ClientArea.SuspendLayout();
         this.ultraPanel1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.ultraGanttView)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.uneParentTasks)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.uneTasks)).BeginInit();
         this.SuspendLayout();
         // 
         // ultraPanel1
         // 
         this.ultraPanel1.ClientArea.Controls.Add(this.uneTasks);
         this.ultraPanel1.ClientArea.Controls.Add(this.lblTasks);
         this.ultraPanel1.ClientArea.Controls.Add(this.lblParentTasks);
         this.ultraPanel1.ClientArea.Controls.Add(this.uneParentTasks);
         this.ultraPanel1.ClientArea.Controls.Add(this.btnBind);
         resources.ApplyResources(this.ultraPanel1, "ultraPanel1");
         this.ultraPanel1.Name = "ultraPanel1";
         // 
         // btnBind
         // 
         resources.ApplyResources(this.btnBind, "btnBind");
         this.btnBind.Name = "btnBind";
         this.btnBind.UseVisualStyleBackColor = true;
         this.btnBind.Click += new System.EventHandler(this.btnBind_Click);
         // 
         // ultraGanttView
         // 
         resources.ApplyResources(this.ultraGanttView, "ultraGanttView");
         this.ultraGanttView.GridAreaWidth = 502;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Constraint").VisiblePosition = 6;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("ConstraintDateTime").VisiblePosition = 7;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Dependencies").VisiblePosition = 4;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Deadline").VisiblePosition = 8;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Duration").VisiblePosition = 1;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("EndDateTime").VisiblePosition = 3;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Milestone").VisiblePosition = 9;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Name").VisiblePosition = 0;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Notes").VisiblePosition = 10;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("PercentComplete").VisiblePosition = 11;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("Resources").VisiblePosition = 5;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("StartDateTime").VisiblePosition = 2;
         this.ultraGanttView.GridSettings.ColumnSettings.GetValue("RowNumber").VisiblePosition = 12;
         this.ultraGanttView.Name = "ultraGanttView";
         this.ultraGanttView.VerticalSplitterMinimumResizeWidth = 10;
         this.ultraGanttView.Paint += new PaintEventHandler(this.ultraGanttView_Paint);
         // 
         // uneParentTasks
         // 
         resources.ApplyResources(this.uneParentTasks, "uneParentTasks");
         this.uneParentTasks.Name = "uneParentTasks";
         // 
         // lblParentTasks
         // 
         resources.ApplyResources(this.lblParentTasks, "lblParentTasks");
         this.lblParentTasks.Name = "lblParentTasks";
         // 
         // lblTasks
         // 
         resources.ApplyResources(this.lblTasks, "lblTasks");
         this.lblTasks.Name = "lblTasks";
         // 
         // uneTasks
         // 
         resources.ApplyResources(this.uneTasks, "uneTasks");
         this.uneTasks.Name = "uneTasks";
         // 
         // Form1
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = AutoScaleMode.Font;
         this.Controls.Add(this.ultraPanel1);
         this.Controls.Add(this.ultraGanttView);
         this.Name = "Form1";
         this.Load += new System.EventHandler(this.GanttTableView_Load);
         this.ultraPanel1.ClientArea.ResumeLayout(false);
         this.ultraPanel1.ClientArea.PerformLayout();
         this.ultraPanel1.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.ultraGanttView)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.uneParentTasks)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.uneTasks)).EndInit();
         this.ResumeLayout(false);
      }

    #endregion Windows Form Designer generated code
      
    #region Construction / Destruction

      /// <summary>
      /// The order matters: the controls must exist before the filters are assigned, and the
      /// interval list must exist before CustomizeUI reads an entry from it.
      /// </summary>
      public Form1()
      {
         InitializeComponent();

         _creationFilter = new CreationFilter();
         ultraGanttView.CreationFilter = _creationFilter;

         _drawFilter = new DrawFilter();
         ultraGanttView.DrawFilter = _drawFilter;

         _firstTime = true;

         _dateIntervalList = CreateDateIntervalList();
         _currentDateIntervalIdx = 0;

         // With these defaults a click generates 50 parents plus 50 × 10 children, 550 task rows
         // in all.
         uneParentTasks.Value = 50;
         uneTasks.Value = 10;


         CustomizeResources();
         // Creates _calendarInfo, which the Load handler and the binding code expect to already
         // exist.
         CustomizeUI();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
      }

    #endregion Construction / Destruction

    #region Methods

      /// <summary>
      /// Sets the task view's sort and, only on the first call, connects the calendar info to the
      /// data. Later calls change only _ganttData and the sort, so the bindings stay on the first
      /// DataSet passed in.
      /// </summary>
      public void Bind(DataSet data) 
      {
        // Try to make some performance tracking
        Stopwatch sw = new Stopwatch();
        sw.Start();

        _ganttData = data;

        // We want to display the tasks sorted.
        _ganttData.Tables["Tasks"].DefaultView.Sort = "SortString ASC";

        // btnBind_Click always passes the same _resultSet, so the bindings set up here keep seeing
        // the rows merged into it later.
        if (_firstTime)
        {
          CreateDataBindings();
          _firstTime = false;
        }

        Debug.WriteLine("Bind: {0}ms", sw.ElapsedMilliseconds);
        sw.Stop();
      }

    #region Data-Bindings

      /// <summary>
      /// Binds projects before tasks, then selects a project for the view and logs how long each
      /// step took.
      /// </summary>
      private void CreateDataBindings()
      {
        Stopwatch sw = new Stopwatch(); // Need it for debugging only - feel free to remove it if you need to...
        sw.Start();

        CreateDataBindingsForProjects();
        CreateDataBindingsForTasks();

        Debug.WriteLine(String.Format("DataBindings created: {0}ms", sw.ElapsedMilliseconds));
        sw.Restart();
        // Index 1 is the first project after the one at index 0; the count check keeps the code
        // from indexing past the end when only one project exists.
        if ( _calendarInfo.Projects.Count > 1 )
          ultraGanttView.Project = _calendarInfo.Projects[1];
        
        Debug.WriteLine(String.Format("Project assigned: {0}ms", sw.ElapsedMilliseconds));
        sw.Restart();
      }

      /// <summary>
      /// Maps the Tasks table's columns onto task fields; the names must match the columns created
      /// in CreateTaskDataTable.
      /// </summary>
      private void CreateDataBindingsForTasks() 
      {
        _calendarInfo.DataBindingsForTasks.BindingContextControl = this;
        
        _calendarInfo.DataBindingsForTasks.SetDataBinding(_ganttData, "Tasks");
        _calendarInfo.DataBindingsForTasks.IdMember = "Id";
        _calendarInfo.DataBindingsForTasks.NameMember = "Name";
        _calendarInfo.DataBindingsForTasks.StartDateTimeMember = "StartDate";
        _calendarInfo.DataBindingsForTasks.DurationMember = "Duration";

        // ParentTaskId points at a parent's Id, which is how FillTasks nests each child under its
        // parent; ProjectKey ties every task to the project row whose key has the same text.
        _calendarInfo.DataBindingsForTasks.ProjectKeyMember = "ProjectKey";
        _calendarInfo.DataBindingsForTasks.ParentTaskIdMember = "ParentTaskId";

        _calendarInfo.DataBindingsForTasks.ConstraintMember = "Constraint";
        _calendarInfo.DataBindingsForTasks.ConstraintDateTimeMember = "ConstraintDateTime";

        _calendarInfo.DataBindingsForTasks.PercentCompleteMember = "PercentComplete";

        // SortString is fed into Notes because the Load handler sorts tasks by Notes, which puts
        // them in SortString order.
        _calendarInfo.DataBindingsForTasks.NotesMember = "SortString";
      }

      /// <summary>
      /// Maps the one generated project row; its KeyMember value "ProjectKey" is the same text that
      /// every task row carries.
      /// </summary>
      private void CreateDataBindingsForProjects() 
      {
        _calendarInfo.DataBindingsForProjects.BindingContextControl = this;
       
        _calendarInfo.DataBindingsForProjects.SetDataBinding(_ganttData, "Projects");
        _calendarInfo.DataBindingsForProjects.IdMember = "Id";
        _calendarInfo.DataBindingsForProjects.KeyMember = "ProjectKey";
        _calendarInfo.DataBindingsForProjects.NameMember = "Name";
        _calendarInfo.DataBindingsForProjects.StartDateMember = "StartDate";
      }

    #endregion Data-Bindings

    #region Events

      /// <summary>
      /// Runs after the constructor, so _calendarInfo exists; the sort added here orders tasks by
      /// Notes, which is bound to SortString.
      /// </summary>
      private void GanttTableView_Load(object sender, EventArgs e)
      {
        ultraGanttView.PropertyChanged += new PropertyChangedEventHandler(ultraGanttView_PropertyChanged);

        // We want to sort the tasks by a hidden sort-column...
        _calendarInfo.Tasks.SortedFields.Add(SortableTaskField.Notes, SortOrder.Ascending);
      }

      private void ultraGanttView_PropertyChanged(object sender, PropertyChangedEventArgs e) 
      {
        Debug.WriteLine("ultraGanttView_PropertyChanged");
      }

      /// <summary>
      /// Returns the number of grid rows initialized since the Paint handler last reset the
      /// counter.
      /// </summary>
      public int GetItems()
      {
        return this.items;
      }

      public long GetMsecs()
      {
        return this.msecs;
      }

      /// <summary>
      /// Counts each task in the calendar's collection once and adds all of its descendants through
      /// GetItemSubCount, however deep they are nested.
      /// </summary>
      public int GetItemCount() 
      {
        int cnt = 0;

        foreach (Task parent in ultraGanttView.CalendarInfo.Tasks)
        {
          cnt++;
          // Process the parent's tasks
          if (parent.Tasks.Count > 0)
            cnt += GetItemSubCount(parent.Tasks);
        }

        return cnt;
      }

      /// <summary>
      /// Recursive count: a task with two children, one of which has three children, gives 1 + 2 +
      /// 3 = 6 items.
      /// </summary>
      private int GetItemSubCount(TasksCollection tCol) 
      {
        int cnt = 0;
        foreach ( Task task in tCol ) 
        {
          cnt++;

          if (task.Tasks.Count > 0)
            cnt += GetItemSubCount(task.Tasks);
        }

        return cnt;
      }

      /// <summary>
      /// Filled by InitializeTaskGridRow and set back to zero by the Paint handler once both are
      /// positive.
      /// </summary>
      private int items = -1;
      private long msecs = -1;
      
      /// <summary>
      /// Runs for each task row the grid initializes. It looks up the matching DataRow by Id,
      /// copies the extra columns onto the task as custom properties, and truncates the start of
      /// each non-summary task to midnight. Any exception is written to the debug output and does
      /// not reach the grid.
      /// </summary>
      private void ultraGanttView_InitializeTaskGridRow(object sender, InitializeTaskGridRowEventArgs e) 
      {
        Stopwatch sw = new Stopwatch(); // Need it for debugging only - feel free to remove it if you need to...
        sw.Start();
        try 
        {
            // lets attach the datarow to the task so that we can use the custom properties....
            DataRow dr = _ganttData.Tables["Tasks"].Rows.Find(e.Task.Id);
          
            // When no row matches the Id, the custom properties keep the defaults registered in
            // CustomizeUI.
            if ( dr != null ) 
            {
              Guid taskDefId = Guid.Empty;
              // A value that does not parse leaves the id as Guid.Empty, which is also the custom
              // column's default.
              Guid.TryParse(dr["TaskDefinitionId"].ToString(), out taskDefId);
              Guid respId = Guid.Empty;
              Guid.TryParse(dr["ResponsibleUserId"].ToString(), out respId);
  				    e.Task.SetCustomProperty("TaskKey", dr["Key"].ToString());
              e.Task.SetCustomProperty("ResponsibleUserId", respId);
              e.Task.SetCustomProperty("ResponsibleUser", dr["ResponsibleUser"].ToString());
              // A value that cannot be converted to an int throws here, and the catch below only
              // logs it.
              e.Task.SetCustomProperty("TaskExecutionState", Convert.ToInt32(dr["TaskExecutionState"]));
              e.Task.SetCustomProperty("Path", dr["Path"].ToString());
              e.Task.SetCustomProperty("TaskDefinitionId", taskDefId);
            }

            // This Filter is needed because startDate is DayView-relevant and so we need
            // the date only...
            if (e.Task.IsSummary == false)
                e.Task.StartDateTime = e.Task.StartDateTime.Date;
        }
        catch ( Exception ex ) 
        {
          Debug.WriteLine(
            "UltraGanttView: An unexpected error occurred! Task: " + e.Task.Name + " | " + e.Task.StartDateTime + "\n" + ex.Message,
            "Unexpected error!");
        }

        Debug.WriteLine(String.Format("ultraGanttView_InitializeTaskGridRow: RNr: {4} @ {0}ms (Name: {1}, Key: {2}, Id: {3})", sw.ElapsedMilliseconds, e.Task.Name, "", e.Task.Id, e.Task.RowNumber));
        // Counts and timings build up over many rows until the next paint logs them.
        items++;
        msecs += sw.ElapsedMilliseconds;
      }

      /// <summary>
      /// The backup is taken only in phase 0, which is the start of the drag, so the snapshot holds
      /// the task as it was before the move.
      /// </summary>
      private void ultraGanttView_TaskElementDragging(object sender, TaskElementDraggingEventArgs e) 
      {
        // The taskData stored can be used...
        if (e.Phase == 0)
        {
            taskData = OriginalTaskData.BackupTaskData(e.Task);
        }
      }

       /// <summary>
       /// When HandleTaskAfterDragDrop accepts the move, the start is rounded to the nearest
       /// midnight; when it refuses, the task has already been restored and is left alone.
       /// </summary>
       private void ultraGanttView_TaskElementDragComplete(object sender, TaskElementDragCompleteEventArgs e) 
       {
         // Here I set the StartDate to DayView relevent Time...
         Debug.WriteLine(String.Format("Task dropped @ {0}", DateTime.Now.ToLongTimeString()));
         if ( HandleTaskAfterDragDrop( e.Task ) ) 
         {
          // Noon and later rounds up: a drop at 14:30 starts the task at the next midnight, while
          // one at 11:59 snaps back to midnight of the same day.
          if (e.Task.StartDateTime.TimeOfDay >= TimeSpan.FromHours(12)) 
             // If the Task is drawn into the next day, set the date properly
             e.Task.StartDateTime = e.Task.StartDateTime.Date.AddDays(1);
           else e.Task.StartDateTime = e.Task.StartDateTime.Date;
         }
       }

    #endregion Events

    #region Inits

      /// <summary>
      /// Replaces the grid's column header texts with strings from the project's resources, keyed
      /// by task property.
      /// </summary>
      private void CustomizeResources() {

        Infragistics.Shared.ResourceCustomizer res = Infragistics.Win.UltraWinGanttView.Resources.Customizer;
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.RowNumber", Properties.Resources.GanttView_ColName_RowNumber);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Name", Properties.Resources.GanttView_ColName_Name);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.PercentComplete", Properties.Resources.GanttView_ColName_PercentComplete);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Constraint", Properties.Resources.GanttView_ColName_Constraint);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.ConstraintDateTime", Properties.Resources.GanttView_ColName_ConstraintDateTime);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Duration", Properties.Resources.GanttView_ColName_Duration);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.StartDateTime", Properties.Resources.GanttView_ColName_StartDateTime);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.EndDateTime", Properties.Resources.GanttView_ColName_EndDateTime);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Deadline", Properties.Resources.GanttView_ColName_Deadline);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Milestone", Properties.Resources.GanttView_ColName_Milestone);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Dependencies", Properties.Resources.GanttView_ColName_Dependencies);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Resources", Properties.Resources.GanttView_ColName_Resources);
        res.SetCustomizedString("TaskProxy_PropertyDisplayName_Task.Notes", Properties.Resources.GanttView_ColName_Notes);
      }

      /// <summary>
      /// Creates the calendar info and registers the six custom task columns. It then sets which
      /// grid columns show, their order and widths, and the timeline bars. Last, it wires every
      /// Gantt and calendar event handler used in this form.
      /// </summary>
      private void CustomizeUI()
      {
          _calendarInfo = new UltraCalendarInfo();
          
          // These names must match the custom properties set in InitializeTaskGridRow and the
          // column keys used further down.
          _calendarInfo.CustomTaskColumns.Add("TaskKey", typeof(string), false, String.Empty);
          _calendarInfo.CustomTaskColumns.Add("ResponsibleUserId", typeof(Guid), false, Guid.Empty);
          _calendarInfo.CustomTaskColumns.Add("ResponsibleUser", typeof(string), false, String.Empty);
          _calendarInfo.CustomTaskColumns.Add("TaskExecutionState", typeof(int), false, (int)TaskExecutionState.Undefined);
          _calendarInfo.CustomTaskColumns.Add("Path", typeof(string), false, String.Empty);
          _calendarInfo.CustomTaskColumns.Add("TaskDefinitionId", typeof(Guid), false, Guid.Empty);

          ultraGanttView.CalendarInfo = _calendarInfo;

        // Four columns are shown: Name, Resources, Notes, which holds SortString, and TaskKey.
        TaskColumnSettingsCollection taskColumnSettings = ultraGanttView.GridSettings.ColumnSettings;
        taskColumnSettings[TaskField.Name].Visible = DefaultableBoolean.True;
        taskColumnSettings[TaskField.StartDateTime].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.EndDateTime].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Duration].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Dependencies].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Resources].Visible = DefaultableBoolean.True;
        taskColumnSettings[TaskField.PercentComplete].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Constraint].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.ConstraintDateTime].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Deadline].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Milestone].Visible = DefaultableBoolean.False;
        taskColumnSettings[TaskField.Notes].Visible = DefaultableBoolean.True;
        taskColumnSettings[TaskField.RowNumber].Visible = DefaultableBoolean.False;
        taskColumnSettings["TaskKey"].Visible = DefaultableBoolean.True;
        taskColumnSettings["ResponsibleUserId"].Visible = DefaultableBoolean.False;
        taskColumnSettings["ResponsibleUser"].Visible = DefaultableBoolean.False;
        taskColumnSettings["TaskExecutionState"].Visible = DefaultableBoolean.False;
        taskColumnSettings["Path"].Visible = DefaultableBoolean.False;
        taskColumnSettings["TaskDefinitionId"].Visible = DefaultableBoolean.False;



        // RowNumber sits first but has width 0, so TaskKey and Path come right after Name.
        taskColumnSettings[TaskField.RowNumber].VisiblePosition = 0;
        taskColumnSettings[TaskField.Name].VisiblePosition = 1;
        taskColumnSettings["TaskKey"].VisiblePosition = 2;
        taskColumnSettings["Path"].VisiblePosition = 3;
        taskColumnSettings[TaskField.StartDateTime].VisiblePosition = 4;
        taskColumnSettings[TaskField.EndDateTime].VisiblePosition = 5;
        taskColumnSettings[TaskField.Duration].VisiblePosition = 6;
        taskColumnSettings[TaskField.Dependencies].VisiblePosition = 7;        
        taskColumnSettings[TaskField.Resources].VisiblePosition = 8;
        taskColumnSettings[TaskField.PercentComplete].VisiblePosition = 9;
        taskColumnSettings[TaskField.Constraint].VisiblePosition = 10;
        taskColumnSettings[TaskField.ConstraintDateTime].VisiblePosition = 11;
        taskColumnSettings[TaskField.Deadline].VisiblePosition = 12;
        taskColumnSettings[TaskField.Milestone].VisiblePosition = 13;
        taskColumnSettings[TaskField.Notes].VisiblePosition = 14;

        taskColumnSettings[TaskField.RowNumber].Width = 0;
        taskColumnSettings["TaskKey"].Width = 120;
        taskColumnSettings[TaskField.Name].Width = 350;
        taskColumnSettings[TaskField.Resources].Width = 70;

        // The grid area is sized to the sum of these four widths: 0 + 120 + 350 + 70 = 540 pixels.
        ultraGanttView.GridAreaWidth = taskColumnSettings[TaskField.RowNumber].Width + taskColumnSettings["TaskKey"].Width + taskColumnSettings[TaskField.Name].Width + taskColumnSettings[TaskField.Resources].Width;

        // Index 0 of the list, one day per interval.
        ultraGanttView.TimelineSettings.PrimaryInterval = _dateIntervalList[_currentDateIntervalIdx];

        ultraGanttView.TimelineSettings.BarSettings.BarHeight = 25;
        // Bars are 25 pixels tall and show their resources as text to the right.
        ultraGanttView.TimelineSettings.BarSettings.BarTextRight = BarTextField.Resources;

        // Summary tasks draw no bar and no start or end markers, so only leaf tasks appear on the
        // timeline.
        ultraGanttView.TimelineSettings.BarSettingsSummary.BarVisible = DefaultableBoolean.False;
        ultraGanttView.TimelineSettings.BarSettingsSummary.StartIndicatorVisible = DefaultableBoolean.False;
        ultraGanttView.TimelineSettings.BarSettingsSummary.EndIndicatorVisible = DefaultableBoolean.False;

        ultraGanttView.GridSettings.RowSelectorHeaderStyle = RowSelectorHeaderStyle.None;

        // The handlers are wired here, after the custom columns exist, so InitializeTaskGridRow
        // can set their values.
        ultraGanttView.PropertyChanged += new PropertyChangedEventHandler(ultraGanttView_PropertyChanged);
        ultraGanttView.InitializeTaskGridRow += new InitializeTaskGridRowHandler(ultraGanttView_InitializeTaskGridRow);
        ultraGanttView.TaskElementDragging += new TaskElementDraggingHandler(ultraGanttView_TaskElementDragging);
        ultraGanttView.TaskElementDragComplete += new TaskElementDragCompleteHandler(ultraGanttView_TaskElementDragComplete);
        ultraGanttView.CellActivating += new CellActivatingHandler(ultraGanttView_CellActivating);
        ultraGanttView.ActiveTaskChanged += new ActiveTaskChangedHandler(ultraGanttView_ActiveTaskChanged);
        ultraGanttView.TaskDialogDisplaying += new TaskDialogDisplayingHandler(ultraGanttView_TaskDialogDisplaying);

        _calendarInfo.TaskConstraintViolation += new TaskConstraintViolationHandler(_calendarInfo_TaskConstraintViolation);
      }

      /// <summary>
      /// Resolves every constraint violation without asking the user.
      /// </summary>
      private void _calendarInfo_TaskConstraintViolation(object sender, TaskConstraintViolationEventArgs e)
      {
          // Cancel the message box and just truncate the task's duration.
          e.PromptUser = false;
          // The violating task keeps its constraint, and its duration is shortened instead.
          e.Action = TaskConstraintViolationAction.TruncateDuration;
      }

      /// <summary>
      /// Day, week and month intervals, chosen by index through _currentDateIntervalIdx.
      /// </summary>
      private List<DateInterval> CreateDateIntervalList()
      {
          return new List<DateInterval>() 
            {
                new DateInterval(1, DateIntervalUnits.Days),
                new DateInterval(1, DateIntervalUnits.Weeks),
                new DateInterval(1, DateIntervalUnits.Months)
            };
      }

      /// <summary>
      /// Cancelling every cell activation means no grid cell ever becomes active or editable.
      /// </summary>
      private void ultraGanttView_CellActivating(object sender, CellActivatingEventArgs e)
      {
          // This causes the ActiveCell pointers etc. to disappear...
          e.Cancel = true;
      }

      private void ultraGanttView_ActiveTaskChanged(object sender, ActiveTaskChangedEventArgs e)
      {

      }

      /// <summary>
      /// The task dialog is never shown.
      /// </summary>
      private void ultraGanttView_TaskDialogDisplaying(object sender, TaskDialogDisplayingEventArgs e)
      {
          e.Cancel = true;
      }

    #endregion Inits

    #region Data-Handling

      /// <summary>
      /// Regenerates all data from the editors. On the first click the new tables go into
      /// _resultSet as they are. On later clicks only the task changes are merged into it, and the
      /// freshly built project table is not used. Either way it ends by calling Bind.
      /// </summary>
      private void btnBind_Click(object sender, EventArgs e)
      {
          Debug.WriteLine("btnBind_Click()");

          // Created once and kept, so the bindings made in the first Bind remain valid.
          if (_resultSet == null)
              _resultSet = new DataSet();

          DataTable tblProject = null;
          DataTable tblTask = null;
          Stopwatch sw = new Stopwatch();
          sw.Start();

          // Both tables are new objects on every click; task ids repeat across clicks because they
          // are derived from the loop counters.
          tblProject = FillProject();
          tblTask = FillTasks();

          Debug.WriteLine(String.Format("Data created in {0}ms", sw.ElapsedMilliseconds));

          // Merge the incoming with the old data... (may get this in own function!)
          if (_resultSet.Tables.Count == 0)
          {
              // First click: the generated tables become the bound Projects and Tasks tables.
              _resultSet.Tables.Add(tblProject);
              _resultSet.Tables.Add(tblTask);
          }
          else 
          {
              // Need to  copy the tables structure for modification
              DataTable tblTaskOld = _resultSet.Tables["Tasks"].Copy();
              // After AcceptChanges every row in the copy is Unchanged, so GetChanges below
              // returns only what this method does to it.
              tblTaskOld.AcceptChanges(); // Disable the IsModified flag

              // Get changes - start with new rows...
              // Note: I should have used a explicit loop here (foreach) rather than a LINQ - the Delegates in LINQ
              // are massive memory consumers...
              lock (_resultSet) 
              {
              
              Debug.WriteLine("Determine changes...");
              
              // All three lists are built before the copy is modified. For example, going from 50
              // parents to 40 (10 children each) gives 110 deleted rows and 440 changed
              // candidates.
              List<DataRow> rowsAdded = (from r in tblTask.AsEnumerable() where tblTaskOld.Rows.Find(r["Id"]) == null select r).ToList();
              List<DataRow> rowsChanged = (from r in tblTask.AsEnumerable() where !(tblTaskOld.Rows.Find(r["Id"]) == null) select r).ToList();
              List<DataRow> rowsDeleted = (from r in tblTaskOld.AsEnumerable() where tblTask.Rows.Find(r["Id"]) == null select r).ToList();

              // Marks rows as Deleted rather than removing them, so the merge can carry the
              // deletions over to _resultSet.
              foreach (DataRow r in rowsDeleted)
                  r.Delete();

              // Rows made with Rows.Add are in the Added state, and importing them keeps that
              // state for GetChanges.
              foreach (DataRow r in rowsAdded)
                  tblTaskOld.ImportRow(r);

              foreach (DataRow r in rowsChanged)
              {
                  DataRow dr = tblTaskOld.Rows.Find(r["Id"]);

                  foreach (DataColumn column in dr.Table.Columns)
                  {
                      // Only values that differ are written, so a row with no differing column
                      // stays Unchanged and is left out of the change set.
                      if (!dr[column.Ordinal].Equals(r[column.Ordinal]))
                          dr[column.Ordinal] = r[column.Ordinal];
                  }
              }

              // Collects added, deleted and modified rows into a table named Tasks that holds the
              // same primary key.
              DataTable tblTaskChanges = tblTaskOld.GetChanges(DataRowState.Added | DataRowState.Deleted | DataRowState.Modified);
              Debug.WriteLine(String.Format("Changes processed in {0}ms ({1} changes)", sw.ElapsedMilliseconds, tblTaskChanges != null ? tblTaskChanges.Rows.Count : 0));

              sw.Restart();

              // A second click with the same counts on the same day generates identical rows, so
              // there are no changes and the merge is skipped.
              if (tblTaskChanges != null)
              {
                  tblTaskChanges.DefaultView.Sort = "SortString ASC";
                  Debug.WriteLine("ResultSet has " + (_resultSet.HasChanges() ? "" : "no ") + "uncommitted changes!");
                  // Merge matches rows by table name and primary key, so these changes land in the
                  // bound Tasks table.
                  _resultSet.Merge(tblTaskChanges);
              }
              else Debug.WriteLine("No changes, thus skipping data merge!");
              
              Debug.WriteLine("Merge: {0}ms", sw.ElapsedMilliseconds);
              }
          }
          
          // Bind does not rebind after the first call; the bound view reflects the merged rows.
          Bind(_resultSet); // This triggers refresh!
      }

      /// <summary>
      /// Actually fills the Project table
      /// </summary>
      private DataTable FillProject()
      {
          // One project whose key text is the same as the ProjectKey value written on every task
          // row.
          DataTable tblProject = this.CreateProjectDataTable();

          DataRow dr = tblProject.NewRow();
          dr["Id"] = Guid.NewGuid();
          dr["ProjectKey"] = "ProjectKey";
          dr["Name"] = "ProjectKey";
          dr["StartDate"] = DateTime.Now;

          tblProject.Rows.Add(dr);

          return tblProject;
      }

      /// <summary>
      /// Actually fills the task table
      /// </summary>
      private DataTable FillTasks() 
      {
          // Builds one row per parent followed by its children, with ids derived from the loop
          // counters so the same counts produce the same ids on every click.
          DataTable tblTasks = CreateTaskDataTable();
          Guid guid;

          DataRow row;
          for (int i = 0; i < (int)uneParentTasks.Value; i++)
          {
              row = tblTasks.NewRow();
              // The counter fills five digits, so i = 7 gives
              // 10000007-0000-0000-0000-000000000000; the field holds 0 to 99999.
              Guid.TryParse(String.Format("100{0:00000}-0000-0000-0000-000000000000", i), out guid);
              row["Id"] = guid;
              row["Name"] = "ParentTask " + i;
              row["StartDate"] = DateTime.Now.Date;
              row["Duration"] = TimeSpan.FromDays(1);
              row["ProjectKey"] = "ProjectKey";
              row["ParentTaskId"] = null;
              row["PercentComplete"] = 0;
              row["Constraint"] = TaskConstraint.StartNoEarlierThan;
              row["ConstraintDateTime"] = DateTime.Now.Date;

              // A parent's sort key is its own id string, so parents sort by counter.
              row["SortString"] = guid.ToString();

              // Parents show their name as key; children get an empty key.
              row["Key"] = row["Name"];
              row["ResponsibleUser"] = "User " + i;
              row["ResponsibleUserId"] = guid;
              row["TaskExecutionState"] = 0;
              row["Path"] = guid;
              row["TaskDefinitionId"] = guid;

              tblTasks.Rows.Add(row);

              Guid childGuid;
              for (int ii = 0; ii < (int)uneTasks.Value; ii++)
              {
                  row = tblTasks.NewRow();
                  // i = 3, ii = 12 gives 20000003-0012-0000-0000-000000000000; the second field
                  // holds ii from 0 to 9999.
                  Guid.TryParse(String.Format("200{0:00000}-{1:0000}-0000-0000-000000000000", i, ii), out childGuid);
                  row["Id"] = childGuid;
                  row["Name"] = String.Format("Task {0}.{1}", i, ii);
                  row["StartDate"] = DateTime.Now.Date;
                  row["Duration"] = TimeSpan.FromDays(1);
                  row["ProjectKey"] = "ProjectKey";
                  row["ParentTaskId"] = guid;
                  row["PercentComplete"] = 0;
                  row["Constraint"] = TaskConstraint.StartNoEarlierThan;
                  row["ConstraintDateTime"] = DateTime.Now.Date;

                  // The child key starts with the parent's key and then "/", so it sorts right
                  // after its parent and before the next parent, 10000004-….
                  row["SortString"] = guid.ToString() + "/" + childGuid.ToString();

                  row["Key"] = "";
                  row["ResponsibleUser"] = String.Format("User {0}.{1}", i, ii);
                  row["ResponsibleUserId"] = childGuid;
                  row["TaskExecutionState"] = TaskExecutionState.Proposed;
                  row["Path"] = guid + "/" + childGuid;
                  row["TaskDefinitionId"] = childGuid;

                  tblTasks.Rows.Add(row);
              }
          }

          return tblTasks;
      }

      /// <summary>
      /// Id is a string column and the primary key, which Rows.Find and DataSet.Merge depend on.
      /// </summary>
      private DataTable CreateProjectDataTable() 
      {
          DataTable tbl = new DataTable("Projects");
          tbl.Columns.Add("Id");
          tbl.Columns.Add("ProjectKey");
          tbl.Columns.Add("Name");
          tbl.Columns.Add("StartDate", typeof(DateTime));
          
          tbl.Columns["Id"].Unique = true;
          tbl.PrimaryKey = new DataColumn[] { tbl.Columns["Id"] };

          return tbl;
      }

    #region DataTables
      
      /// <summary>
      /// Schema shared by the generated table and the copy of the bound one; the diff in
      /// btnBind_Click compares columns by position, so both must come from this method.
      /// </summary>
      private DataTable CreateTaskDataTable()
      {
          DataTable tbl;

          tbl = new DataTable("Tasks");
          // Columns added without a type hold strings, so Guid values written to them are stored
          // as text.
          tbl.Columns.Add("Id");
          tbl.Columns.Add("Name");
          tbl.Columns.Add("StartDate", typeof(DateTime));
          tbl.Columns.Add("Duration", typeof(TimeSpan));
          tbl.Columns.Add("ProjectKey");
          tbl.Columns.Add("ParentTaskId");
          tbl.Columns.Add("Constraint", typeof(object));
          tbl.Columns.Add("ConstraintDateTime", typeof(DateTime));
          tbl.Columns.Add("PercentComplete", typeof(int));
          tbl.Columns.Add("SortString", typeof(string));
          tbl.Columns.Add("Key", typeof(string));
          tbl.Columns.Add("ResponsibleUser", typeof(string));
          tbl.Columns.Add("ResponsibleUserId");
          tbl.Columns.Add("TaskExecutionState", typeof(int));
          tbl.Columns.Add("Path", typeof(string));
          tbl.Columns.Add("TaskDefinitionId");

          tbl.Columns["Id"].Unique = true;
          // The key makes Rows.Find work and lets DataSet.Merge match rows by Id.
          tbl.PrimaryKey = new DataColumn[] { tbl.Columns["Id"] };

          return tbl;
      }

    #endregion DataTables

      #endregion Data-Handling

      #region Dragging

    /// <summary>
    /// Accepts a drop only if the task was already scheduled when the drag began, or if the user
    /// now agrees to schedule it. Otherwise it restores the task from the drag snapshot and returns
    /// false, so the start is not rounded.
    /// </summary>
    private Boolean HandleTaskAfterDragDrop(Task task) 
    {
        // Uses the state captured at drag start in taskData, not the task's current properties.
        if (taskData.TaskExecutionState < TaskExecutionState.Scheduled)
          {
              DialogResult res = MessageBox.Show("Nur eingeplante Aufträge können verschoben werden.\nMöchten Sie den Auftrag jetzt einplanen?", "Auftragsplanung", MessageBoxButtons.YesNo);
              // Yes only changes the task's state custom property; the dragged position is kept.
              if (res == DialogResult.Yes)
                  task.SetCustomProperty("TaskExecutionState", (int)TaskExecutionState.Scheduled);
              else taskData.RestoreTaskData(ref task);

              return res == DialogResult.Yes;
          }

        return true;
    }
    

    #endregion Dragging

      #region PublicInterface

      /// <summary>
      /// Helper function to find a task in the taskCollection.
      /// This method traverses the summary-task structure and therefore is ugly as sh!t.
      /// </summary>
      private Task FindTask(TasksCollection taskCollection, Task task) {
        // Returns null for a missing collection, a missing task or an empty collection.
        if ( (taskCollection == null) || 
              (task == null) ||
              (taskCollection.Count == 0)) return null;
        
        Task rTask = null;
        // If the task is a child task, we'll search in its parents tasks...
        if (task.Parent != null) 
        {
            // Matches by Id because the task objects can be different instances after a data
            // update. Only one level is searched, so a task is found when it is top-level or a
            // direct child of a top-level task.
            rTask = taskCollection.FirstOrDefault(t => t.Id.Equals(task.Parent.Id));
            if (rTask != null)
            taskCollection = rTask.Tasks;
        }

        // Searches the parent's children when the parent was found, otherwise the collection that
        // was passed in.
        return taskCollection.FirstOrDefault(t => t.Id.Equals(task.Id));
      }

    // These methods are used to preserve the GanttView's settings as much as wanted.

      public void BeforeDataUpdate() {
          
          // Call before changing the bound data and always pair with AfterDataUpdate, which ends
          // the update started here.
          if (ultraGanttView.ActiveTask != null)
            _lastActiveTask = ultraGanttView.ActiveTask;
          else _lastActiveTask = null;

          // Find the first visible task....
          RowColRegionIntersectionUIElement ri = ultraGanttView.UIElement.GetDescendant(typeof(RowColRegionIntersectionUIElement)) as RowColRegionIntersectionUIElement;
          // The first child of the row and column intersection element holds the row elements; a
          // point just inside its top-left corner falls on the first visible row.
          UIElement rowContainer = ri.ChildElements[0]; // Container for RowUIElements

          // The point is offset by one pixel in each direction so it lies inside the row's bounds
          // rather than on its edge.
          Task task = ultraGanttView.TaskFromPoint(new Point(rowContainer.Rect.X + 1, rowContainer.Rect.Y + 1));
          if (task != null)
            _firstVisibleTask = task;
          else _firstVisibleTask = null;

          // For example, an active task on row 42 with row 30 first visible gives an offset of 12.
          _lastActiveTaskScrollOffset = -1;
          if (_lastActiveTask != null && _firstVisibleTask != null)
              _lastActiveTaskScrollOffset = _lastActiveTask.RowNumber - _firstVisibleTask.RowNumber;

          // Try to stop the layout process here to avoid message and repaint troubles
          ultraGanttView.BeginUpdate();
          // Layout and painting stay suspended until AfterDataUpdate resumes them.
          ultraGanttView.SuspendLayout();

      }

      /// <summary>
      /// Finds the remembered active and first-visible tasks again by Id, restores the active task
      /// and scrolls the first-visible task back into view. It then resumes layout and ends the
      /// update.
      /// </summary>
      public void AfterDataUpdate() 
      {
          Task task = null;
          Stopwatch sw = new Stopwatch(); // Need it for debugging only - feel free to remove it if you need to...

          sw.Start();

          // A task that no longer exists leaves the active task unchanged.
          if (_lastActiveTask != null)
          {
              task = FindTask(_calendarInfo.Tasks, _lastActiveTask);
              if (task != null)
                  ultraGanttView.ActiveTask = task;
          }

          Debug.WriteLine(String.Format("AfterDataUpdate - ActiveTask: {0}ms", sw.ElapsedMilliseconds));
          sw.Restart();

          if ( _firstVisibleTask != null ) 
          {
              // Scrolls the old first-visible task back into view so the visible rows stay roughly
              // where they were.
              task = FindTask(_calendarInfo.Tasks, _firstVisibleTask);
              if ( task != null )
                  ultraGanttView.EnsureTaskInView(task, true);
          }

          Debug.WriteLine(String.Format("AfterDataUpdate - FirstVisibleTask: {0}ms", sw.ElapsedMilliseconds));
          sw.Restart();

          // Resumed in the opposite order to BeforeDataUpdate, which called BeginUpdate and then
          // SuspendLayout.
          ultraGanttView.ResumeLayout();
          ultraGanttView.EndUpdate();

          Debug.WriteLine(String.Format("AfterDataUpdate - ResumeLayout: {0}ms", sw.ElapsedMilliseconds));
          sw.Restart();
      }
      #endregion

      /// <summary>
      /// Logs the row count and time accumulated since the last log, then starts both counters
      /// again from zero.
      /// </summary>
      private void ultraGanttView_Paint(object sender, PaintEventArgs e)
      {
          // Nothing is logged until at least one row has been initialized and some time has been
          // measured.
          if (items > 0 && msecs > 0) { 
            Debug.WriteLine("Initialize: {0} items in {1}ms.", items, msecs);
            items = 0;
            msecs = 0;
        }
      }

    #endregion Methods
    }
}
