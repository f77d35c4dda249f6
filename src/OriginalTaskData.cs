/*
 * Snapshots selected attributes of a schedule Task and writes them back later. The class derives
 * from Task so it can store the start time in the inherited StartDateTime. BackupTaskData reads
 * custom properties by literal names, parsing two of them as Guid and the state as int.
 * RestoreTaskData writes the values back under the Identifier names, but only to a task whose Id
 * matches the saved one. Call BackupTaskData before changing a task and RestoreTaskData
 * afterwards.
 */
using System;
using Infragistics.Win.UltraWinSchedule;

namespace GanttSample {
    /// <summary>
    /// タスク入れ替えのために、実行前の対象タスクの属性情報を管理するデータ
    /// </summary>
    class OriginalTaskData : Task {
        private Guid _originalId;
        private Guid _taskDefId;
        private TaskExecutionState _taskState;
        private Guid _responsibleUserId;
        private string _responsibleUserName;

        #region "プロパティ"
        /// <summary>処理前のタスクID値を取得する</summary>
        public Guid OriginalId {
            get { return _originalId; }
        }
        /// <summary>タスク定義IDを取得する</summary>
        public Guid TaskDefId {
            get { return _taskDefId; }
        }
        /// <summary>タスクの実行状態を取得する</summary>
        public TaskExecutionState TaskExecutionState {
            get { return _taskState; }
        }
        /// <summary>タスクの責任者のユーザ識別キーを取得する</summary>
        public Guid ResponsibleUserId {
            get { return _responsibleUserId; }
        }
        /// <summary>タスクの責任者のユーザ名を取得する</summary>
        public string ResponsibleUserName {
            get { return _responsibleUserName; }
        }
        #endregion

        /// <summary>参照不可　初期化用のコンストラクタ</summary>
        private OriginalTaskData() {
        }

        /// <summary>
        /// 処理対象のタスク属性値をバックアップする
        /// </summary>
        /// <param name="task">バックアップ対象のタスク</param>
        /// <returns>バックアップされたデータ</returns>
        public static OriginalTaskData BackupTaskData(Task task) {

            // new Guid throws FormatException on text that is not a GUID, and int.Parse throws on
            // non-numeric text. The enum cast accepts any integer, including combinations of flag
            // values.
            return new OriginalTaskData {
                _originalId = task.Id,
                _taskDefId = new Guid(task.GetCustomProperty("TaskDefinitionId").ToString()),
                _responsibleUserId = new Guid(task.GetCustomProperty("ResponsibleUserId").ToString()),
                _responsibleUserName = task.GetCustomProperty("ResponsibleUser").ToString(),
                _taskState = (TaskExecutionState)int.Parse(task.GetCustomProperty("TaskExecutionState").ToString()),
                StartDateTime = task.StartDateTime
            };
        }
        /// <summary>
        /// 処理対象のタスク属性値をバックアップから戻す
        /// </summary>
        /// <param name="task">バックアップから値を戻すタスク</param>
        public void RestoreTaskData(ref Task task) {
            // A task with a different Id is left unchanged, with no error.
            if (task.Id == this.OriginalId) {
                task.SetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSERID, this.ResponsibleUserId);
                task.SetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER, this.ResponsibleUserName);
                // The state is written back as an int, matching the form it was parsed from during
                // backup.
                task.SetCustomProperty(Identifier.COLNAME_TASKSTATE, (int)this.TaskExecutionState);
                // This value is the base-class StartDateTime captured in BackupTaskData.
                task.StartDateTime = this.StartDateTime;
            }
        }
    }
}
