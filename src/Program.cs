/*
 * Starts the Windows Forms application on a single-threaded apartment thread. Identifier holds the
 * custom property names shared by the filter and the backup code.
 */
using System.Windows.Forms;

namespace GanttSample {
    static class Program {
        [System.STAThread]
        static void Main() {
            // Run blocks and pumps messages until Form1 closes.
            Application.Run(new Form1());
        }
    }

    class Identifier {
        // タスクの一意キーを表すプロパティ名
        public const string COLNAME_TASKKEY = "TaskKey";
        // タスク責任者のユーザ識別キーを表すプロパティ名
        public const string COLNAME_RESPONSIBLEUSERID = "ResponsibleUserId";
        // タスク責任者のユーザ名を表すプロパティ名
        public const string COLNAME_RESPONSIBLEUSER = "ResponsibleUser";
        // タスクの実行状態を表すプロパティ名
        public const string COLNAME_TASKSTATE = "TaskExecutionState";
        // タスクのパスを表すプロパティ名
        public const string COLNAME_PATH = "Path";
        // タスク定義IDを表すプロパティ名
        public const string COLNAME_TASKDEFID = "TaskDefinitionId";
    }
}
