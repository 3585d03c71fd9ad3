/*
 * Wraps a palette entry for the browser. The constructor copies ToolTip, ClassName, Type and
 * ImageSource from the given palette item and links the placed UIElement and its canvas. Control
 * and Delete raise change notifications only when their value actually changes.
 */
namespace IS.Controls {
    using System.Windows;
    public class ISBrowserItem : ISPaletteItem{

        public ISBrowserItem(ISPaletteItem pi, UIElement control, ISCanvas canvas) {
            _Canvas = canvas;
            this.ToolTip = pi.ToolTip;
            this.ClassName = pi.ClassName;
            this.Type = pi.Type;
            this.ImageSource = pi.ImageSource;
            this.Control = control;
        }

        private ISCanvas _Canvas;



        private UIElement _Control;

        public UIElement Control {
            get {
                return _Control;
            }
            set {
                if (_Control == value) { return; }
                _Control = value;
                this.OnChange("Control");
            }
        }

        private bool _Delete = false;
        public bool Delete {
            get {
                return _Delete;
            }
            set {
                if (_Delete == value) { return; }
                // Any change of Delete, to true or back to false, removes Control from the canvas
                // when a canvas was given.
                _Delete = value;
                this.OnChange("Delete");

                //delete also from Canvas
                if(_Canvas != null) {
                    _Canvas.RemoveChild(Control);
                }
            }
        }
    }
}
