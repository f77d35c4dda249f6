// Stand-in for the Infragistics controls (not served by any registry here): the element tree,
// its filters and the plain controls that src/ uses, written from their callers in src/.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Infragistics.Shared {
    /// <summary>Strings that replace the controls' own texts, by resource name.</summary>
    public class ResourceCustomizer {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public void SetCustomizedString(string name, string value) {
            _strings[name] = value;
        }

        /// <summary>The customized string, or null when none is set.</summary>
        public string GetCustomizedString(string name) {
            string value;
            return _strings.TryGetValue(name, out value) ? value : null;
        }
    }
}

namespace Infragistics.Win {
    public enum HAlign { Left, Center, Right }

    public enum VAlign { Top, Middle, Bottom }

    /// <summary>The parts of an element's drawing that a draw filter can take over.</summary>
    [Flags]
    public enum DrawPhase { None = 0, Background = 1, Foreground = 2 }

    public interface IUIElementCreationFilter {
        /// <summary>Returns true when the filter has made the element's children itself.</summary>
        bool BeforeCreateChildElements(UIElement parent);
        void AfterCreateChildElements(UIElement parent);
    }

    public interface IUIElementDrawFilter {
        DrawPhase GetPhasesToFilter(UIElement element);
        /// <summary>Draws a phase that GetPhasesToFilter took over, in place of the element.</summary>
        void DrawElement(DrawPhase phase, UIElement element, Graphics graphics);
    }

    public class PropertyChangedEventArgs : EventArgs {
    }

    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

    /// <summary>A rectangle of a control that draws itself and holds child elements.</summary>
    public class UIElement {
        private readonly UIElement _parent;
        private readonly List<UIElement> _childElements = new List<UIElement>();
        internal object Context;
        internal Color BackColor;
        internal Color BorderColor;

        public UIElement(UIElement parent) {
            _parent = parent;
        }

        public UIElement Parent {
            get { return _parent; }
        }

        public List<UIElement> ChildElements {
            get { return _childElements; }
        }

        public Rectangle Rect { get; set; }

        /// <summary>The object of the given type that this element or one of its parents stands for.</summary>
        public object GetContext(Type type) {
            for (UIElement element = this; element != null; element = element.Parent) {
                if (type.IsInstanceOfType(element.Context))
                    return element.Context;
            }
            return null;
        }

        /// <summary>The first element of the given type below this one, depth first.</summary>
        public UIElement GetDescendant(Type type) {
            foreach (UIElement child in _childElements) {
                UIElement found = type.IsInstanceOfType(child) ? child : child.GetDescendant(type);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The deepest element that holds the point, the last drawn first.</summary>
        internal UIElement ElementFromPoint(Point point) {
            for (int i = _childElements.Count - 1; i >= 0; i--) {
                UIElement found = _childElements[i].ElementFromPoint(point);
                if (found != null)
                    return found;
            }
            return Rect.Contains(point) ? this : null;
        }

        internal void Draw(Graphics graphics, IUIElementDrawFilter drawFilter) {
            GraphicsState state = graphics.Save();
            graphics.IntersectClip(Rect);
            DrawPhase phases = drawFilter == null ? DrawPhase.None : drawFilter.GetPhasesToFilter(this);
            if ((phases & DrawPhase.Background) != 0)
                drawFilter.DrawElement(DrawPhase.Background, this, graphics);
            else DrawBackground(graphics);
            if ((phases & DrawPhase.Foreground) != 0)
                drawFilter.DrawElement(DrawPhase.Foreground, this, graphics);
            else DrawForeground(graphics);

            foreach (UIElement child in _childElements)
                child.Draw(graphics, drawFilter);
            graphics.Restore(state);
        }

        protected virtual void DrawBackground(Graphics graphics) {
            if (!BackColor.IsEmpty) {
                using (Brush brush = new SolidBrush(BackColor))
                    graphics.FillRectangle(brush, Rect);
            }
            if (!BorderColor.IsEmpty) {
                using (Pen pen = new Pen(BorderColor))
                    graphics.DrawRectangle(pen, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
            }
        }

        protected virtual void DrawForeground(Graphics graphics) {
        }
    }

    public class TextUIElement : UIElement {
        internal Color ForeColor = Color.Black;

        public TextUIElement(UIElement parent) : base(parent) {
            TextVAlign = VAlign.Middle;
        }

        public string Text { get; set; }
        public HAlign TextHAlign { get; set; }
        public VAlign TextVAlign { get; set; }

        protected override void DrawForeground(Graphics graphics) {
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush brush = new SolidBrush(ForeColor)) {
                format.Alignment = (StringAlignment)TextHAlign;
                format.LineAlignment = (StringAlignment)TextVAlign;
                format.Trimming = StringTrimming.EllipsisCharacter;
                Rectangle rect = Rectangle.Inflate(Rect, -3, 0);
                graphics.DrawString(Text, Control.DefaultFont, brush, rect, format);
            }
        }
    }

    public class ImageUIElement : UIElement {
        private readonly Image _image;

        public ImageUIElement(UIElement parent, Image image) : base(parent) {
            _image = image;
        }

        public bool CenterImage { get; set; }

        protected override void DrawForeground(Graphics graphics) {
            if (_image == null)
                return;
            if (CenterImage)
                graphics.DrawImage(_image, Rect.X + (Rect.Width - _image.Width) / 2, Rect.Y + (Rect.Height - _image.Height) / 2, _image.Width, _image.Height);
            else graphics.DrawImage(_image, Rect);
        }
    }
}

namespace Infragistics.Win.Editors {
    /// <summary>A setting that is on, off, or left to the control.</summary>
    public enum DefaultableBoolean { Default, True, False }
}

namespace Infragistics.Win.Misc {
    /// <summary>A panel whose client area holds the child controls.</summary>
    public class UltraPanel : Panel {
        public Control ClientArea {
            get { return this; }
        }
    }

    public class UltraLabel : Label {
    }
}

namespace Infragistics.Win.UltraWinEditors {
    /// <summary>A spin editor for whole numbers; Value holds an int.</summary>
    public class UltraNumericEditor : NumericUpDown {
        public UltraNumericEditor() {
            Maximum = int.MaxValue;
        }

        public new object Value {
            get { return (int)base.Value; }
            set { base.Value = Convert.ToDecimal(value); }
        }
    }
}
