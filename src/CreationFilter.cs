/*
 * Implements IUIElementCreationFilter to adjust Gantt view elements after the control has built
 * their children. BeforeCreateChildElements returns false, and AfterCreateChildElements then
 * branches on the runtime type name of the parent element. For a task row, it swaps each
 * TaskBarUIElement child for a TaskBarUIElementExt. For bar text, it shows the task's responsible
 * user. For each bar, it adds an image element just right of the bar in the task area. The text
 * and image changes apply only to tasks whose Parent is not null.
 */
using System.Collections.Generic;
using Infragistics.Win;
using Infragistics.Win.UltraWinGanttView.UIElements;
using Infragistics.Win.UltraWinSchedule;

namespace GanttSample {
    /// <summary>ガントチャートの表示アイテムを修正するためのフィルタクラス
    /// </summary>
    public class CreationFilter : IUIElementCreationFilter {
        /// <summary>描画前の処理</summary>
        /// <param name="parent">対象オブジェクト</param>
        /// <returns>処理判定フラグ</returns>
        public bool BeforeCreateChildElements(UIElement parent) {
            // Returning false lets the control create its default child elements, so they exist
            // when AfterCreateChildElements runs.
            return false;
        }

        /// <summary>描画実施後の処理</summary>
        /// <param name="parent">対象オブジェクト</param>
        public void AfterCreateChildElements(UIElement parent) {
            if (parent == null) return;

            // Matching on the exact type name skips subclasses unless they are listed, which is
            // why TaskBarUIElementExt needs its own case.
            switch (parent.GetType().Name) {
                case "TaskUIElement":
                    TaskUIElement taskUIElement = parent as TaskUIElement;
                    if (taskUIElement == null)
                        return;

                    // The bars are collected first and removed afterwards because removing items
                    // from ChildElements while the foreach enumerates it would break the
                    // enumeration.
                    List<TaskBarUIElement> _orgList = new List<TaskBarUIElement>();
                    List<TaskBarUIElementExt> _extList = new List<TaskBarUIElementExt>();

                    foreach (UIElement element in taskUIElement.ChildElements) {
                        TaskBarUIElement tb = element as TaskBarUIElement;

                        if (tb != null) {
                            _orgList.Add(tb);
                            _extList.Add(TaskBarUIElementExt.FromTaskBarUIElement(tb));
                        }
                    }

                    foreach (TaskBarUIElement tb in _orgList) {
                        taskUIElement.ChildElements.Remove(tb);
                    }

                    // The replacements are appended after any remaining non-bar children, not put
                    // back at the original bars' positions.
                    taskUIElement.ChildElements.AddRange(_extList);
                    break;
                case "TaskBarTextUIElement":
                    Task _taskText = parent.GetContext(typeof(Task)) as Task;
                    if (_taskText != null && _taskText.Parent != null) {
                        // The bar's own text is replaced by the value of the responsible user
                        // custom property.
                        string _respsName = _taskText.GetCustomProperty(Identifier.COLNAME_RESPONSIBLEUSER).ToString();
                        TextUIElement _taskElementText = (TextUIElement)parent;

                        _taskElementText.Text = _respsName;
                        _taskElementText.TextHAlign = HAlign.Left; // 左寄せ
                        _taskElementText.TextVAlign = VAlign.Middle; // 中央寄せ
                    }
                    break;
                case "TaskBarUIElement":
                case "TaskBarUIElementExt":
                    Task _taskBar = parent.GetContext(typeof(Task)) as Task;
                    if (_taskBar != null && _taskBar.Parent != null) {
                        // The image goes into the grandparent, read as the task area, instead of
                        // the bar, so it can sit outside the bar's bounds.
                        TaskAreaUIElement taskArea = parent.Parent.Parent as TaskAreaUIElement;
                        ImageUIElement imageElement = new ImageUIElement(parent, null);

                        // For a bar at X=100 with Width=50, the image starts at X=152 and is 20
                        // wide, with the bar's Y and Height.
                        imageElement.Rect = new System.Drawing.Rectangle(parent.Rect.X + parent.Rect.Width + 2, parent.Rect.Y, 20, parent.Rect.Height);
                        imageElement.CenterImage = true;
                        taskArea.ChildElements.Add(imageElement);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
