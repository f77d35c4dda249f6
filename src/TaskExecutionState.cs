using System;

namespace GanttSample {
    /// <summary>
    /// タスクの実行状態を表現した値
    /// </summary>
    [System.Flags]
    public enum TaskExecutionState {
        /// <summary>不明</summary>
        Undefined = 1,
        /// <summary>提案済みタスク</summary>
        Proposed = 1 << 2,
        /// <summary>計画済みタスク</summary>
        Scheduled = 1 << 4,
        /// <summary>着手中のタスク</summary>
        InProcess = 1 << 6,
        /// <summary>終了したタスク</summary>
        Performed = 1 << 8,
        /// <summary>ｷｬﾝｾﾙされたﾀｽｸ</summary>
        Cancelled = 1 << 10,
    }
}
