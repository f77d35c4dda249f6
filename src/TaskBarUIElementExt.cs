/*
 * Makes a task bar element that takes the place of an existing bar: the static factory passes the
 * old bar's parent to the private constructor and copies the old bar's rectangle.
 */
using Infragistics.Win;
using Infragistics.Win.UltraWinGanttView.UIElements;

namespace GanttSample {
    /// <summary>タスクバーの拡張クラス: 元のバーと同じ親と位置に立ち、同じタスクを表す
    /// </summary>
    public class TaskBarUIElementExt : TaskBarUIElement {
        /// <summary>参照不可　初期化用のコンストラクタ</summary>
        private TaskBarUIElementExt(UIElement parent) : base(parent) {
        }

        /// <summary>元のバーから拡張バーを作成する</summary>
        /// <param name="taskBar">元のバー</param>
        /// <returns>拡張バー</returns>
        public static TaskBarUIElementExt FromTaskBarUIElement(TaskBarUIElement taskBar) {
            return new TaskBarUIElementExt(taskBar.Parent) { Rect = taskBar.Rect };
        }
    }
}
