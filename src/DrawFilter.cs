using System.Drawing;
using Infragistics.Win;

namespace GanttSample {
    /// <summary>ガントチャートの描画フィルタクラス: 描画を引き継ぐ段階はなく、各要素は自分で描画する
    /// </summary>
    public class DrawFilter : IUIElementDrawFilter {
        /// <summary>引き継ぐ描画段階を返す</summary>
        /// <param name="element">対象オブジェクト</param>
        /// <returns>引き継ぐ描画段階</returns>
        public DrawPhase GetPhasesToFilter(UIElement element) {
            return DrawPhase.None;
        }

        /// <summary>引き継いだ描画段階を描画する</summary>
        /// <param name="phase">描画段階</param>
        /// <param name="element">対象オブジェクト</param>
        /// <param name="graphics">描画先</param>
        public void DrawElement(DrawPhase phase, UIElement element, Graphics graphics) {
        }
    }
}
