/*
 * A WPF panel that places children through eight attached offsets (left, right, top, bottom and
 * their centre variants), can size itself to its content, and acts as an editing surface.
 * Selection drives most behaviour: mouse presses set CurrentSelectedShape, which swaps adorners
 * and starts a drag that rewrites the offsets. The same selection feeds context-menu, keyboard,
 * copy/paste and z-order commands. AddChild and RemoveChild keep Children, the Shapes browser list
 * and CanvasData in step. Palette items dropped on the canvas become new instances at the drop
 * point. Serialize writes serializable children in ascending Z order.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace IS.Controls
{
    /// <summary>
    /// The IISCanvasControl part is met by __Canvas returning the instance itself. The IDisposable
    /// part tears down every child through RemoveChild.
    /// </summary>
    public class ISCanvas : Panel, INotifyPropertyChanged, IISSerializable, IISCanvasControl, IDisposable
    {
        public Project _project;

        /// <summary>
        /// Depth-first, pre-order search over the visual tree. Each child is tested before its own
        /// descendants, and before any later sibling, so the first match in that order wins. The
        /// starting parent is never tested itself. A null parent gives null.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject parent, Func<DependencyObject, bool> predicate)
        {
            if (parent == null) return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (predicate(child))
                    return child;
                DependencyObject foundChild = FindChild(child, predicate);
                if (foundChild != null) return foundChild;
            }

            return null;
        }

        /// <summary>
        /// Searches the whole visual subtree, not only direct Children, using an exact,
        /// case-sensitive comparison on ShapeName. When several shapes share a name, the first one
        /// in FindChild's depth-first order is returned.
        /// </summary>
        public IISCanvasShape FindByShapeName(string name)
        {
            return FindChild(this, (child1) =>
            {
                IISCanvasShape shape = child1 as IISCanvasShape;
                if (shape != null && shape.ShapeName == name)
                    return true;

                return false;
            }) as IISCanvasShape;
        }

        /// <summary>
        /// Looks the name up in the applied template. The result is null when no such part exists
        /// or when it is not a T.
        /// </summary>
        public T GetChildControl<T>(string ctrlName) where T : DependencyObject
        {
            return this.GetTemplateChild(ctrlName) as T;
        }

        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Called from OnCurrentSelectedShapeChange with the new selection cast to
        /// IISCanvasControl. A selected element that does not implement that interface, or a
        /// cleared selection, is reported as null.
        /// </summary>
        void NotifySelectionChanged(IISCanvasControl shape)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(shape));
        }

        /// <summary>
        /// Initialise runs first because it creates the Shapes collection and the context menu that
        /// later code relies on. InitTimer must run before HighlightToCurrentSelectedShape is used,
        /// since that method toggles HighlightTimer.
        /// </summary>
        public ISCanvas()
        {
            Initialise();
            PreviewKeyDown += ISCanvas_PreviewKeyDown;
            InitTimer();
        }

        /// <summary>
        /// The handler is attached to this canvas's own PreviewKeyDown, so sender is the canvas.
        /// Delete and Backspace remove the current selection unless the sender's ToString text
        /// contains "runtime" in any letter case.
        /// </summary>
        private void ISCanvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                if (sender != null && !sender.ToString().ToLower().Contains("runtime"))
                {
                    DeleteSelection();
                }
            }
        }

        /// <summary>
        /// When true, measureOverride reports the width spanned by the children's offsets instead
        /// of Size.Empty.
        /// </summary>
        public bool SizeWidthToContent
        {
            get { return (bool)GetValue(SizeWidthToContentProperty); }
            set { SetValue(SizeWidthToContentProperty, value); }
        }
        public static readonly DependencyProperty SizeWidthToContentProperty =
            DependencyProperty.Register("SizeWidthToContent", typeof(Boolean), typeof(ISCanvas),
            new PropertyMetadata(false, new PropertyChangedCallback(OnSizeWidthToContentPropertyChanged)));

        /// <summary>
        /// The static callback only unpacks the boxed booleans and forwards them to the virtual
        /// instance method, so subclasses can react by overriding.
        /// </summary>
        private static void OnSizeWidthToContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ISCanvas)d;
            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;
            instance.OnSizeWidthToContentPropertyChanged(oldValue, newValue);
        }
        /// <summary>
        /// The flags are read by Invalidate after the change, so the new value decides between a
        /// measure pass and an arrange pass.
        /// </summary>
        protected virtual void OnSizeWidthToContentPropertyChanged(bool oldValue, bool newValue)
        {
            //Invalidate the measure of the canvas so that it is aware of new size.
            Invalidate();
            NotifyPropertyChanged("SizeWidthToContent");
        } //OnSizeWidthToContentPropertyChanged

        /// <summary>
        /// Height counterpart of SizeWidthToContent, read by the height branch of measureOverride.
        /// </summary>
        public bool SizeHeightToContent
        {
            get { return (bool)GetValue(SizeHeightToContentProperty); }
            set { SetValue(SizeHeightToContentProperty, value); }
        }
        public static readonly DependencyProperty SizeHeightToContentProperty =
            DependencyProperty.Register("SizeHeightToContent", typeof(Boolean), typeof(ISCanvas),
            new PropertyMetadata(false, new PropertyChangedCallback(OnSizeHeightToContentPropertyChanged)));
        /// <summary>
        /// Forwards to the virtual instance handler, as the width callback does.
        /// </summary>
        private static void OnSizeHeightToContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ISCanvas)d;
            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;
            instance.OnSizeHeightToContentPropertyChanged(oldValue, newValue);
        }
        /// <summary>
        /// Requests a fresh layout through Invalidate, then tells PropertyChanged listeners about
        /// the new value.
        /// </summary>
        protected virtual void OnSizeHeightToContentPropertyChanged(bool oldValue, bool newValue)
        {
            //Invalidate the measure of the canvas so that it is aware of new size.
            Invalidate();
            NotifyPropertyChanged("SizeHeightToContent");
        } //OnSizeHeightToContentPropertyChanged

        //Bottom
        public static double GetBottom(UIElement element)
        {
            // A missing element is rejected before GetValue is called. A NaN result means no
            // bottom offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(BottomProperty);
        }

        public static void SetBottom(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(BottomProperty, value);
        }

        /// <summary>
        /// Attached distance from the element's bottom edge to the canvas's bottom edge. NaN, the
        /// default, means unset. ArrangeOverride uses it only when Top and CenterTop are both NaN.
        /// For example, with a canvas height of 300, an element height of 50 and Bottom 20, the
        /// element's top lands at 230.
        /// </summary>
        public static readonly DependencyProperty BottomProperty =
            DependencyProperty.RegisterAttached("Bottom", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnBottomPropertyChanged)));

        /// <summary>
        /// Throws ArgumentException for anything that is not a UIElement. Layout is only
        /// invalidated when the element's visual parent is an ISCanvas. A value set before the
        /// element is added is read later by the canvas's own layout passes.
        /// </summary>
        public static void OnBottomPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }


        //Left
        public static double GetLeft(UIElement element)
        {
            // Returns NaN when the element has no left offset. ArrangeOverride and ResolveOffset
            // treat NaN as unset.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(LeftProperty);
        }
        public static void SetLeft(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(LeftProperty, value);
        }
        /// <summary>
        /// Attached x of the element's left edge, measured from the canvas's left edge. It has the
        /// highest priority on the horizontal axis in ArrangeOverride. Dragging writes it whenever
        /// it was set, or when no horizontal side offset was set at all.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnLeftPropertyChanged)));
        /// <summary>
        /// Same rule as the bottom callback: only a direct ISCanvas parent is re-laid out when the
        /// value changes.
        /// </summary>
        public static void OnLeftPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //Right
        public static double GetRight(UIElement element)
        {
            // Returns NaN when no right offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(RightProperty);
        }
        public static void SetRight(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(RightProperty, value);
        }
        /// <summary>
        /// Attached distance from the element's right edge to the canvas's right edge. It is used
        /// only when Left and CenterLeft are NaN. For example, with an arrange width of 400, an
        /// element width of 100 and Right 30, x = 400 - 100 - 30 = 270.
        /// </summary>
        public static readonly DependencyProperty RightProperty =
            DependencyProperty.RegisterAttached("Right", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnRightPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a right offset changes.
        /// </summary>
        public static void OnRightPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //Top
        public static double GetTop(UIElement element)
        {
            // Returns NaN when no top offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(TopProperty);
        }
        public static void SetTop(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(TopProperty, value);
        }
        /// <summary>
        /// Attached y of the element's top edge. It has the highest priority on the vertical axis
        /// in ArrangeOverride. Dragging writes it unless only Bottom was set.
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnTopPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a top offset changes.
        /// </summary>
        public static void OnTopPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //CenterBottom
        public static double GetCenterBottom(UIElement element)
        {
            // Returns NaN when no centre-bottom offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(CenterBottomProperty);
        }
        public static void SetCenterBottom(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(CenterBottomProperty, value);
        }
        /// <summary>
        /// Attached distance from the element's vertical centre to the canvas's bottom edge. It is
        /// used only when Top, CenterTop and Bottom are all NaN. For example, with a height of 300,
        /// an element height of 40 and CenterBottom 50, y = 300 - 20 - 50 = 230.
        /// </summary>
        public static readonly DependencyProperty CenterBottomProperty =
            DependencyProperty.RegisterAttached("CenterBottom", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnCenterBottomPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a centre-bottom offset changes.
        /// </summary>
        public static void OnCenterBottomPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //CenterLeft
        public static double GetCenterLeft(UIElement element)
        {
            // Returns NaN when no centre-left offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(CenterLeftProperty);
        }
        public static void SetCenterLeft(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(CenterLeftProperty, value);
        }
        /// <summary>
        /// Attached x of the element's horizontal centre, measured from the left edge.
        /// ArrangeOverride subtracts half the desired width. For example, CenterLeft 100 with a
        /// width of 40 gives x = 80. It is used only when Left is NaN.
        /// </summary>
        public static readonly DependencyProperty CenterLeftProperty =
            DependencyProperty.RegisterAttached("CenterLeft", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnCenterLeftPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a centre-left offset changes.
        /// </summary>
        public static void OnCenterLeftPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //CenterRight
        public static double GetCenterRight(UIElement element)
        {
            // Returns NaN when no centre-right offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(CenterRightProperty);
        }
        public static void SetCenterRight(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(CenterRightProperty, value);
        }
        /// <summary>
        /// Attached distance from the element's horizontal centre to the canvas's right edge. It is
        /// the lowest horizontal priority. For example, with a width of 400, an element width of 40
        /// and CenterRight 50, x = 400 - 20 - 50 = 330.
        /// </summary>
        public static readonly DependencyProperty CenterRightProperty =
            DependencyProperty.RegisterAttached("CenterRight", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnCenterRightPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a centre-right offset changes.
        /// </summary>
        public static void OnCenterRightPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }

        //CenterTop
        public static double GetCenterTop(UIElement element)
        {
            // Returns NaN when no centre-top offset is set.
            if (element == null) throw new ArgumentNullException("element");
            return (double)element.GetValue(CenterTopProperty);
        }
        public static void SetCenterTop(UIElement element, double value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(CenterTopProperty, value);
        }
        /// <summary>
        /// Attached y of the element's vertical centre, measured from the top edge. ArrangeOverride
        /// subtracts half the desired height. It is used only when Top is NaN.
        /// </summary>
        public static readonly DependencyProperty CenterTopProperty =
            DependencyProperty.RegisterAttached("CenterTop", typeof(double), typeof(ISCanvas),
            new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnCenterTopPropertyChanged)));
        /// <summary>
        /// Re-lays out the parent ISCanvas, if any, after a centre-top offset changes.
        /// </summary>
        public static void OnCenterTopPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var element = dependencyObject as UIElement;
            if (!(dependencyObject is UIElement))
                throw new ArgumentException("dependencyObject");

            var canvas = (VisualTreeHelper.GetParent(element) as ISCanvas);
            if (canvas != null)
                canvas.Invalidate();
        }


        #region Some properties for ease of use in runtime

        /// <summary>
        /// WPF raises the change callback only when the stored value actually changes. The mouse
        /// handlers therefore set null before the clicked element, so clicking the already selected
        /// shape still rebuilds its adorner.
        /// </summary>
        internal static readonly DependencyProperty CurrentSelectedShapeProperty = DependencyProperty.Register("CurrentSelectedShape", typeof(UIElement), typeof(ISCanvas),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                                        new PropertyChangedCallback(OnCurrentSelectedShapeChanged)));
        public UIElement CurrentSelectedShape
        {
            get
            {
                return (UIElement)GetValue(CurrentSelectedShapeProperty);
            }
            set
            {
                SetValue(CurrentSelectedShapeProperty, value);
            }
        }

        /// <summary>
        /// Routes the static callback to the instance so that the adorner work can use the cached
        /// aLayer.
        /// </summary>
        private static void OnCurrentSelectedShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvas)d).OnCurrentSelectedShapeChange(e);
        }


        /// <summary>
        /// Removes only the first adorner found on the old element, using the layer cached from an
        /// earlier selection or highlight. The new element gets an ISAdorner only while
        /// AllowDragging is true. Listeners are notified last, after the adorners reflect the new
        /// state.
        /// </summary>
        internal void OnCurrentSelectedShapeChange(DependencyPropertyChangedEventArgs e)
        {
            // remove last selected shape
            if (aLayer != null && e.OldValue != null && e.OldValue is UIElement)
            {
                var adorners = aLayer.GetAdorners(e.OldValue as UIElement);
                if (adorners != null && adorners.Length > 0)
                    aLayer.Remove(adorners.First());
            }


            if (this.AllowDragging && e.NewValue != null && e.NewValue is UIElement)
            {
                // aLayer is replaced by the new element's layer, which is null when the element
                // has no adorner layer above it. In that case no ISAdorner is added.
                aLayer = AdornerLayer.GetAdornerLayer((Visual)(e.NewValue as UIElement));
                if (aLayer != null)
                    aLayer.Add(new ISAdorner(e.NewValue as UIElement)); //adorner that allows user to resize & move.
            }

            NotifyPropertyChanged("CurrentSelectedShape");
            NotifySelectionChanged(CurrentSelectedShape as IISCanvasControl);
            // Focus returns to the canvas so that its PreviewKeyDown handler receives Delete or
            // Backspace. Initialise sets Focusable so that this works.
            this.Focus();
        }

        /// <summary>
        /// The element that currently carries the highlight adorner. It is null when no highlight
        /// has been applied or after the next call has cleared it.
        /// </summary>
        private UIElement HighLightedShape;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a worker thread, not the UI thread.
        /// ClearHighlight therefore routes the adorner removal through the Dispatcher.
        /// </summary>
        private System.Timers.Timer HighlightTimer;

        /// <summary>
        /// Any earlier highlight is dropped first and the timer stopped, so repeated calls move the
        /// highlight and restart the countdown. Nothing is added when there is no selection.
        /// </summary>
        public void HighlightToCurrentSelectedShape()
        {
            if (aLayer != null && HighLightedShape != null)
            {
                var adorners = aLayer.GetAdorners(HighLightedShape);
                if (adorners != null && adorners.Length > 0)
                    aLayer.Remove(adorners.First());

                HighLightedShape = null;
                HighlightTimer.Enabled = false;
            }

            if (CurrentSelectedShape == null)
                return;

            if (CurrentSelectedShape != null)
            {
                // The highlight uses the current selection's adorner layer, and that layer becomes
                // the cached aLayer. Enabling the timer schedules the highlight's removal after
                // the interval.
                aLayer = AdornerLayer.GetAdornerLayer((Visual)CurrentSelectedShape);
                if (aLayer != null)
                    aLayer.Add(new AOTHighlightAdorner(CurrentSelectedShape)); //adorner that highlights selected shape.
                HighLightedShape = CurrentSelectedShape;
                HighlightTimer.Enabled = true;
            }
        }

        /// <summary>
        /// The interval is 10000 ms. AutoReset is true, but ClearHighlight disables the timer on
        /// its first tick, so each highlight fires the timer at most once. The timer starts
        /// disabled until a highlight is applied.
        /// </summary>
        void InitTimer()
        {
            HighlightTimer = new System.Timers.Timer();
            HighlightTimer.Interval = 10000;
            HighlightTimer.AutoReset = true;
            HighlightTimer.Enabled = false;
            HighlightTimer.Elapsed += ClearHighlight;
        }

        /// <summary>
        /// Removal of the first adorner on HighLightedShape is posted to the canvas's Dispatcher
        /// with BeginInvoke, so it runs later on the UI thread. HighLightedShape stays set;
        /// HighlightToCurrentSelectedShape resets it on its next call.
        /// </summary>
        void ClearHighlight(object sender, ElapsedEventArgs e)
        {
            if (aLayer != null && HighLightedShape != null)
            {
                var adorners = aLayer.GetAdorners(HighLightedShape);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (adorners != null && adorners.Length > 0)
                        aLayer.Remove(adorners.First());
                }));
            }

            HighlightTimer.Enabled = false;
        }

        /// <summary>
        /// Within this class it is read only by OnMouseMove, which shows a cross cursor while a
        /// palette item is chosen and the left button is up.
        /// </summary>
        internal static readonly DependencyProperty SelectedPaletteProperty =
            DependencyProperty.Register("SelectedPalette", typeof(ISPaletteItem), typeof(ISCanvas),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public ISPaletteItem SelectedPalette
        {
            get { return (ISPaletteItem)GetValue(SelectedPaletteProperty); }
            set { SetValue(SelectedPaletteProperty, value); }
        }

        #endregion

        #region Attached property

        #region CanBeDragged
        /// <summary>
        /// Defaults to true, so every element is draggable unless this is set to false. The
        /// ElementBeingDragged setter checks it, and the "Can be dragged" menu item toggles it.
        /// </summary>
        public static readonly DependencyProperty CanBeDraggedProperty =
         DependencyProperty.RegisterAttached("CanBeDragged", typeof(bool), typeof(ISCanvas), new UIPropertyMetadata(true));
        /// <summary>
        /// A null element reads as not draggable. This is what makes the ElementBeingDragged setter
        /// store null, with no mouse capture, when nothing is selected.
        /// </summary>
        public static bool GetCanBeDragged(UIElement uiElement)
        {
            if (uiElement == null) return false;
            return (bool)uiElement.GetValue(CanBeDraggedProperty);
        }
        /// <summary>
        /// A null element is ignored silently rather than throwing.
        /// </summary>
        public static void SetCanBeDragged(UIElement uiElement, bool value)
        {
            if (uiElement != null)
                uiElement.SetValue(CanBeDraggedProperty, value);
        }
        #endregion

        #endregion

        #region Settings for dragging

        /// <summary>
        /// Defaults to false. When true, OnSizeChanged rescales every child's position and size in
        /// proportion after the first sizing.
        /// </summary>
        public static readonly DependencyProperty AllowResizingProperty =
          DependencyProperty.Register("AllowResizing", typeof(bool), typeof(ISCanvas), new UIPropertyMetadata(false));
        public bool AllowResizing
        {
            get { return (bool)GetValue(AllowResizingProperty); }
            set { SetValue(AllowResizingProperty, value); }
        }


        /// <summary>
        /// Defaults to true. When false, a new selection gets no ISAdorner, and ElementBeingDragged
        /// always reads and stores null, so no drag can start.
        /// </summary>
        public static readonly DependencyProperty AllowDraggingProperty =
          DependencyProperty.Register("AllowDragging", typeof(bool), typeof(ISCanvas), new PropertyMetadata(true));
        public bool AllowDragging
        {
            get
            {
                return (bool)GetValue(AllowDraggingProperty);
            }
            set
            {
                SetValue(AllowDraggingProperty, value);
            }
        }


        /// <summary>
        /// Defaults to false. In that state onMouseMove clamps the dragged element so that its
        /// rendered rectangle stays inside ActualWidth by ActualHeight.
        /// </summary>
        public static readonly DependencyProperty AllowDragOutOfViewProperty =
         DependencyProperty.Register("AllowDragOutOfView", typeof(bool), typeof(ISCanvas), new UIPropertyMetadata(false));
        public bool AllowDragOutOfView
        {
            get { return (bool)GetValue(AllowDragOutOfViewProperty); }
            set { SetValue(AllowDragOutOfViewProperty, value); }
        }

        #endregion

        /// <summary>
        /// This class only reads it, in AddChild, and clears it in Dispose. While it is null,
        /// AddChild adds no browser item to Shapes.
        /// </summary>
        protected ISPaletteItems PaletteItems { get; set; }

        /// <summary>
        /// The metadata default is null. Initialise assigns each canvas its own collection, which
        /// AddChild and RemoveChild keep matched to Children.
        /// </summary>
        public static readonly DependencyProperty ShapesProperty =
           DependencyProperty.Register("Shapes", typeof(ISBrowserItems), typeof(ISCanvas), new UIPropertyMetadata(null));
        public ISBrowserItems Shapes
        {
            get { return (ISBrowserItems)GetValue(ShapesProperty); }
            set { SetValue(ShapesProperty, value); }
        }

        #region Do not add

        /// <summary>
        /// Adds a new instance to the Canvas. Used for Loading only.
        /// </summary>
        /// <param name="instance"></param>
        private void CreateInstance(UIElement instance)
        {
            CreateInstance(instance, false);
        }

        /// <summary>
        /// Defaults are applied before AddChild, so ApplyDefaults sees the instance before it is
        /// named, listed or registered in CanvasData.
        /// </summary>
        private void CreateInstance(UIElement instance, bool applyDefaults)
        {
            if (applyDefaults)
                ApplyDefaults(instance);
            AddChild(instance);
            this.Focus();
        }
        #endregion



        /// <summary>
        /// AllowDrop is needed for the drag-and-drop overrides to fire. The menu items are kept in
        /// fields because OnMenuItemClick identifies the clicked item by comparing e.Source by
        /// reference.
        /// </summary>
        private void Initialise()
        {
            this.Focusable = true;
            this.AllowDrop = true;
            Shapes = new ISBrowserItems();

            this.SizeChanged += OnSizeChanged;

            #region ContextMenu

            // Create the ContextMenu and MenuItem
            ContextMenu cm = new System.Windows.Controls.ContextMenu();
            // Opening the menu syncs the "Can be dragged" check mark with the selected shape.
            cm.Opened += OnContextMenuOpened;

            // Bring to front and Send to back both go through UpdateZOrder with the current
            // selection.
            menuItemBringToFront = new MenuItem() { Header = "Bring to front", Name = "PART_MenuItem_BringToFront" };
            menuItemBringToFront.Click += OnMenuItemClick;
            cm.Items.Add(menuItemBringToFront);

            menuItemSendToBack = new MenuItem() { Header = "Send to back", Name = "PART_MenuItem_SendToBack" };
            menuItemSendToBack.Click += OnMenuItemClick;
            cm.Items.Add(menuItemSendToBack);

            cm.Items.Add(new Separator());

            // Its IsChecked state is set on opening and flipped on click; it is not bound to the
            // attached property.
            menuItemCanBeDragged = new MenuItem() { Header = "Can be dragged", Name = "PART_MenuItem_CanBeDragged" };
            menuItemCanBeDragged.Click += OnMenuItemClick;
            cm.Items.Add(menuItemCanBeDragged);

            cm.Items.Add(new Separator());

            // Each icon comes from a separate GetContextItemIcon call, because one WPF Image
            // element can only have one parent.
            menuItemCopy = new MenuItem() { Header = "Copy", Name = "PART_MenuItem_Copy", Icon = GetContextItemIcon("Copy16.ico") };
            menuItemCopy.Click += OnMenuItemClick;
            cm.Items.Add(menuItemCopy);

            menuItemPaste = new MenuItem() { Header = "Paste", Name = "PART_MenuItem_Paste", Icon = GetContextItemIcon("Paste16.ico") };
            menuItemPaste.Click += OnMenuItemClick;
            cm.Items.Add(menuItemPaste);

            menuItemDelete = new MenuItem() { Header = "Delete", Name = "PART_MenuItem_Delete", Icon = GetContextItemIcon("Delete16.ico") };
            menuItemDelete.Click += OnMenuItemClick;
            cm.Items.Add(menuItemDelete);

            // the ContextMenu property to display it on right mouse button.
            this.ContextMenu = cm;

            #endregion
        }

        #region ContextMenu

        /// <summary>
        /// Builds a pack URI into the Images folder of this control's own assembly and returns a
        /// new Image on every call.
        /// </summary>
        private static Image GetContextItemIcon(string strImage)
        {
            Image img = new Image();
            string strPath = @"pack://application:,,,/" + typeof(ISCanvas).Assembly.FullName + ";component/Images/";
            img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(strPath + strImage));
            return img;
        }

        /// <summary>
        /// All six items share this handler. Any exception is logged through Injection.WriteLine
        /// and not rethrown, so a failing command leaves the menu usable.
        /// </summary>
        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Paste needs no selection; every other command requires one, so without a
                // selection the handler returns after an optional paste.
                if (CurrentSelectedShape == null) // only paste applies without a selection
                {
                    if (e.Source == menuItemPaste)
                        PasteSelection();
                    return;
                }
                if (e.Source == menuItemBringToFront || e.Source == menuItemSendToBack)
                {
                    if (e.Source == menuItemBringToFront)
                        BringToFront(CurrentSelectedShape);
                    else
                        SendToBack(CurrentSelectedShape);
                    return;
                }

                // Reads the selected element's current flag and writes its inverse. The check mark
                // is then set to the same value, so menu and property agree until the next
                // opening.
                if (e.Source == menuItemCanBeDragged) // toggle whether the shape can be dragged
                {
                    var state = ISCanvas.GetCanBeDragged(CurrentSelectedShape);
                    ISCanvas.SetCanBeDragged(CurrentSelectedShape, !state);
                    (e.Source as MenuItem).IsChecked = !state;
                }
                else if (e.Source == menuItemCopy)
                    CopySelection();
                else if (e.Source == menuItemDelete)
                    DeleteSelection();
            }
            catch (Exception ex) { Injection.WriteLine(ex); }
        }

        /// <summary>
        /// OnPreviewMouseRightButtonDown selects the clicked child before the menu opens, so the
        /// check mark refers to the shape under the cursor. With no selection, the previous check
        /// state is left as it was.
        /// </summary>
        void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            if (CurrentSelectedShape != null)
                menuItemCanBeDragged.IsChecked = ISCanvas.GetCanBeDragged(CurrentSelectedShape);
        }

        #endregion

        /// <summary>
        /// When either size-to-content flag is set, the canvas's desired size depends on the
        /// children's offsets, so a full measure pass is needed. Otherwise only positions change
        /// and an arrange pass is enough.
        /// </summary>
        private void Invalidate()
        {
            if (this.SizeHeightToContent || this.SizeWidthToContent)
            {
                /* The canvas calculates whether its size should be automatically based on the children
                 * within its children collection and set in the MeasureOverride method. The canvas
                 * must be invalidated so that it does the home work for us */
                this.InvalidateMeasure();
            }
            else
            {
                /* The layout doesn't change when its size changes. Only a call to invalidate its
                 * arrangement is needed */
                this.InvalidateArrange();
            }
        }
        /// <summary>
        /// Delegates to the virtual measureOverride so that subclasses can replace the sizing rule.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return measureOverride(constraint);
        }
        /// <summary>
        /// Children are measured with infinite space so that each DesiredSize is its natural size.
        /// Width is the largest Left plus width, or CenterLeft plus half width. If any
        /// right-anchored child would then start left of zero, the width grows by that overhang.
        /// For example, child A has Left 10 and width 100, giving 110. Child B has Right 20 and
        /// width 150, giving 110 - 20 - 150 = -60, so the width becomes 170.
        /// </summary>
        protected virtual Size measureOverride(Size constraint)
        {
            Size infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            if (this.SizeHeightToContent || this.SizeWidthToContent)
            {
                /* Go through the children of the class and first measure them */
                foreach (UIElement child in Children) child.Measure(infiniteSize);

                double maxWidth = 0;
                if (this.SizeWidthToContent)
                {
                    maxWidth =
                        EnumerableFunctions.MaxOrNullable(
                            Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetLeft(child))).Select((child) => GetLeft(child) + child.DesiredSize.Width)
                                    .Concat(Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetCenterLeft(child)))
                                    .Select((child) => GetCenterLeft(child) + child.DesiredSize.Width / 2))).GetValueOrDefault();
                    double negativeWidth =
                        EnumerableFunctions.MinOrNullable(
                            Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetRight(child))).Select((child) => maxWidth - GetRight(child) - child.DesiredSize.Width)
                                    .Concat(Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetCenterRight(child)))
                                    .Select((child) => maxWidth - GetCenterRight(child) - child.DesiredSize.Width / 2))).GetValueOrDefault();
                    if (negativeWidth < 0)
                        maxWidth = maxWidth + Math.Abs(negativeWidth);
                }
                double maxHeight = 0;
                if (this.SizeHeightToContent)
                {
                    // Same rule vertically: the tallest Top plus height, or CenterTop plus half
                    // height, grown by any overhang of bottom-anchored children above zero.
                    maxHeight =
                        EnumerableFunctions.MaxOrNullable(
                            Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetTop(child))).Select((child) => GetTop(child) + child.DesiredSize.Height)
                                    .Concat(Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetCenterTop(child)))
                                    .Select((child) => GetCenterTop(child) + child.DesiredSize.Height / 2))).GetValueOrDefault();
                    double negativeHeight =
                        EnumerableFunctions.MinOrNullable(
                            Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetBottom(child))).Select((child) => maxHeight - GetBottom(child) - child.DesiredSize.Height)
                                    .Concat(Children.Cast<UIElement>().Where((child) => !Double.IsNaN(GetCenterBottom(child)))
                                    .Select((child) => maxHeight - GetCenterBottom(child) - child.DesiredSize.Height / 2))).GetValueOrDefault();
                    if (negativeHeight < 0)
                        maxHeight = maxHeight + Math.Abs(negativeHeight);
                }

                return new Size(maxWidth, maxHeight);
            }
            else
            {
                //this can be the same as RenderSize
                foreach (UIElement child in Children)
                    if (child != null)
                        child.Measure(infiniteSize);
                // Children are still measured, because ArrangeOverride and the drag bounds read
                // their DesiredSize. The canvas itself reports Size.Empty rather than a content
                // size.
                return Size.Empty;
            }
        }
        /// <summary>
        /// Each child is placed at its DesiredSize, never stretched. Horizontal priority is Left,
        /// CenterLeft, Right, then CenterRight; vertical priority is Top, CenterTop, Bottom, then
        /// CenterBottom. When nothing is set on an axis, the child sits at 0. The canvas keeps the
        /// full size it was offered.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    double x = 0;
                    double y = 0;

                    double left = GetLeft(element);
                    double centerLeft = GetCenterLeft(element);
                    double width2 = element.DesiredSize.Width / 2;
                    if (!double.IsNaN(left))
                        x = left;
                    else if (!double.IsNaN(centerLeft))
                        x = centerLeft - width2;
                    else
                    {
                        double right = GetRight(element);
                        if (!double.IsNaN(right))
                            x = arrangeSize.Width - element.DesiredSize.Width - right;
                        else
                        {
                            double centerRight = GetCenterRight(element);
                            if (!double.IsNaN(centerRight))
                                x = arrangeSize.Width - width2 - centerRight;
                        }
                    }

                    double top = GetTop(element);
                    double centerTop = GetCenterTop(element);
                    double height2 = element.DesiredSize.Height / 2;
                    if (!double.IsNaN(top))
                        y = top;
                    else if (!double.IsNaN(centerTop))
                        y = centerTop - height2;
                    else
                    {
                        double bottom = GetBottom(element);
                        if (!double.IsNaN(bottom))
                            y = arrangeSize.Height - element.DesiredSize.Height - bottom;
                        else
                        {
                            double centerBottom = GetCenterBottom(element);
                            if (!double.IsNaN(centerBottom))
                                y = arrangeSize.Height - height2 - centerBottom;
                        }
                    }

                    element.Arrange(new Rect(new Point(x, y), element.DesiredSize));
                }
            }
            return arrangeSize;
        }



        /// <summary>
        /// Right-clicking selects the direct child under the pointer, or nothing on empty
        /// background, so the context menu acts on it. Any drag flag is cleared, but no new drag is
        /// started.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);

            var clickedElementSource = FindCanvasChild(e.Source as DependencyObject);
            CurrentSelectedShape = null;
            CurrentSelectedShape = clickedElementSource;
            this.isDragInProgress = false;
        }

        /// <summary>
        /// The selection must be updated before onMouseDown, because onMouseDown reads
        /// CurrentSelectedShape to choose the element to drag. Clicking the canvas background
        /// resolves to null and clears the selection.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            var clickedElementSource = FindCanvasChild(e.Source as DependencyObject);

            //first reset current selectedValue(resets all the adorners)
            CurrentSelectedShape = null;
            CurrentSelectedShape = clickedElementSource;

            this.isDragInProgress = false;

            onMouseDown(e);
        }

        /// <summary>
        /// A null Cursor makes the canvas fall back to the inherited cursor. The drag step runs
        /// after the base handler.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (SelectedPalette != null && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
                Cursor = System.Windows.Input.Cursors.Cross;
            else Cursor = null;

            base.OnMouseMove(e);
            onMouseMove(e);
        }

        /// <summary>
        /// Any button release ends the drag and releases mouse capture through the
        /// ElementBeingDragged setter.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) { base.OnPreviewMouseUp(e); onMouseUp(e); }

        //Drag & Drop
        protected override void OnDragEnter(DragEventArgs e) { base.OnDragEnter(e); onCheckDropTarget(e); }
        /// <summary>
        /// Enter, leave and over all run the same check, so the drop effect shown always matches
        /// whether the data holds a palette item.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e) { base.OnDragLeave(e); onCheckDropTarget(e); }
        protected override void OnDragOver(DragEventArgs e) { base.OnDragOver(e); onCheckDropTarget(e); }
        protected override void OnDrop(DragEventArgs e) { base.OnDrop(e); onDrop(e); }

        /// <summary>
        /// Copy is offered only for ISPaletteItem data. Marking the event handled stops the default
        /// effect logic from overriding this choice.
        /// </summary>
        protected virtual void onCheckDropTarget(DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(ISPaletteItem)) is ISPaletteItem))
                e.Effects = DragDropEffects.None;
            else
                e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// The new instance is placed at the drop point and CanvasData is marked dirty. Failures
        /// are written both to Injection.WriteLine and to this canvas's Trace log at Error level,
        /// and are not rethrown.
        /// </summary>
        protected virtual void onDrop(DragEventArgs e)
        {
            var palette = e.Data.GetData(typeof(ISPaletteItem)) as ISPaletteItem;
            if (palette == null) return;
            try
            {
                var type = palette.Type;
                if (type != null)
                {
                    CreateInstance(type, e);
                    CanvasData.IsDirty = true;
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                Trace(string.Format("Error: {0}", ex.ToString()), LogType.Error);
            }
        }

        /// <summary>
        /// The cursor position at mouse-down, relative to the canvas. Every drag step measures its
        /// delta from here, not from the previous move.
        /// </summary>
        Point origCursorLocation;
        /// <summary>
        /// Starting value of whichever side offset the drag writes on each axis.
        /// </summary>
        double origHorizOffset, origVertOffset;
        /// <summary>
        /// True means the drag writes Left or Top. False means it writes Right or Bottom, where the
        /// delta is subtracted because a larger Right or Bottom moves the element left or up.
        /// </summary>
        bool modifyLeftOffset, modifyTopOffset;
        /// <summary>
        /// Set only by onMouseDown once a draggable element is captured. Both button-down handlers
        /// clear it before anything else.
        /// </summary>
        private bool isDragInProgress;
        #region Context menu items

        /// <summary>
        /// Kept as fields so that click and open handlers can refer to specific items.
        /// </summary>
        private MenuItem menuItemBringToFront, menuItemSendToBack, menuItemCanBeDragged, menuItemCopy, menuItemPaste, menuItemDelete;
        #endregion

        /// <summary>
        /// The ElementBeingDragged setter filters by AllowDragging and CanBeDragged and captures
        /// the mouse. A null result returns early with no drag in progress. Centre offsets are not
        /// consulted: an element placed only by them starts from offset 0 on the Left and Top
        /// sides.
        /// </summary>
        protected virtual void onMouseDown(MouseEventArgs e)
        {
            origCursorLocation = e.GetPosition(this);

            ElementBeingDragged = CurrentSelectedShape;
            if (this.ElementBeingDragged == null) return;

            double left = GetLeft(this.ElementBeingDragged);
            double right = GetRight(this.ElementBeingDragged);
            double top = GetTop(this.ElementBeingDragged);
            double bottom = GetBottom(this.ElementBeingDragged);

            origHorizOffset = ResolveOffset(left, right, out modifyLeftOffset);
            origVertOffset = ResolveOffset(top, bottom, out modifyTopOffset);

            this.MouseDownPoint = e.GetPosition(this);

            // Marking the preview event handled keeps the matching bubbling MouseLeftButtonDown
            // from reaching handlers registered without handledEventsToo.
            e.Handled = true;
            this.isDragInProgress = true;
        }
        /// <summary>
        /// Same point as origCursorLocation. It is used only to skip moves whose position equals
        /// the press point, and is reset to (0,0) on mouse-up.
        /// </summary>
        Point MouseDownPoint;

        /// <summary>
        /// Mouse capture routes moves through the captured element and then up to this canvas, so
        /// dragging continues outside the element's bounds. For example, with Left 50 and the
        /// cursor moving from x 100 to 130, Left becomes 80; if Right 50 were set instead, Right
        /// becomes 20.
        /// </summary>
        protected virtual void onMouseMove(MouseEventArgs e)
        {
            if (ElementBeingDragged == null || !this.isDragInProgress) return;

            // Get the position of the mouse cursor, relative to the Canvas.
            Point cursorLocation = e.GetPosition(this);

            if (cursorLocation == this.MouseDownPoint)
                return; //position has not changed

            double newHorizontalOffset, newVerticalOffset;

            // Determine if the horizontal offset should be modified.
            if (modifyLeftOffset)
                newHorizontalOffset = origHorizOffset + (cursorLocation.X - origCursorLocation.X);
            else
                newHorizontalOffset = origHorizOffset - (cursorLocation.X - origCursorLocation.X);

            // Determine if the vertical offset should be modified.
            if (modifyTopOffset)
                newVerticalOffset = origVertOffset + (cursorLocation.Y - origCursorLocation.Y);
            else
                newVerticalOffset = origVertOffset - (cursorLocation.Y - origCursorLocation.Y);

            // CalculateDragElementRect turns the offsets into a rectangle in canvas coordinates. A
            // left overflow pins Left to 0, or sets Right to ActualWidth minus the element width.
            // For example, with a canvas of 400 and an element of 100 in Right mode, Right becomes
            // 300. Only one correction is applied per axis, so an element wider than the canvas is
            // aligned to the left.
            if (!this.AllowDragOutOfView)
            {
                Rect elemRect = this.CalculateDragElementRect(newHorizontalOffset, newVerticalOffset);

                //  if part or all of the element is out of the canvas bounds correct the offsets so that no part is outside the conatiner
                bool leftExceedsTheWidth = (elemRect.Left < 0);
                bool rightExceedsTheWidth = (elemRect.Right > this.ActualWidth);
                if (leftExceedsTheWidth)
                {
                    newHorizontalOffset = modifyLeftOffset ? 0 : this.ActualWidth - elemRect.Width;
                }
                else if (rightExceedsTheWidth)
                {
                    newHorizontalOffset = modifyLeftOffset ? this.ActualWidth - elemRect.Width : 0;
                }

                // Same clamp vertically: a top overflow wins over a bottom overflow.
                bool topExceedsTheHeight = (elemRect.Top < 0);
                bool bottomExceedsTheHeight = (elemRect.Bottom > this.ActualHeight);
                if (topExceedsTheHeight)
                {
                    newVerticalOffset = modifyTopOffset ? 0 : this.ActualHeight - elemRect.Height;
                }
                else if (bottomExceedsTheHeight)
                {
                    newVerticalOffset = modifyTopOffset ? this.ActualHeight - elemRect.Height : 0;
                }
            }

            // Set the offsets based on which Canvas attached properties are already set.

            if (modifyLeftOffset)
            {
                SetLeft(ElementBeingDragged, newHorizontalOffset);
                if (ElementBeingDragged is IISCanvasShape)
                    (ElementBeingDragged as IISCanvasShape).X = Math.Round(newHorizontalOffset, 0);
            }
            else
            {
                SetRight(ElementBeingDragged, newHorizontalOffset);
            }

            if (modifyTopOffset)
            {
                SetTop(ElementBeingDragged, newVerticalOffset);
                if (ElementBeingDragged is IISCanvasShape)
                    (ElementBeingDragged as IISCanvasShape).Y = Math.Round(newVerticalOffset, 0);
            }
            else
            {
                SetBottom(ElementBeingDragged, newVerticalOffset);
            }
        }
        /// <summary>
        /// Clearing ElementBeingDragged releases mouse capture. isDragInProgress is left for the
        /// next button-down to reset.
        /// </summary>
        protected virtual void onMouseUp(MouseButtonEventArgs e)
        {
            this.ElementBeingDragged = null;
            this.MouseDownPoint = new Point(0, 0);
        }
        /// <summary>
        /// Uses RenderSize, the last arranged size, rather than DesiredSize. Right and Bottom
        /// offsets are converted back to a top-left point: x = ActualWidth - offset - width.
        /// </summary>
        private Rect CalculateDragElementRect(double newHorizOffset, double newVertOffset)
        {
            if (ElementBeingDragged == null)
            {
                throw new InvalidOperationException("ElementBeingDragged is null.");
            }

            Size elemSize = ElementBeingDragged.RenderSize;

            double x;
            if (this.modifyLeftOffset) x = newHorizOffset;
            else x = this.ActualWidth - newHorizOffset - elemSize.Width;

            double y;
            if (this.modifyTopOffset) y = newVertOffset;
            else y = this.ActualHeight - newVertOffset - elemSize.Height;

            var topLeft = new Point(x, y);
            return new Rect(topLeft, elemSize);
        }
        /// <summary>
        /// Returns side1 when set. Otherwise it returns side2 with useSide1 false. When both are
        /// NaN, it returns 0 with useSide1 left true, so the drag then writes side1. For example,
        /// Left NaN and Right 40 give 40 and false.
        /// </summary>
        private static double ResolveOffset(double side1, double side2, out bool useSide1)
        {
            // Check if the Canvas.Left property is set.
            useSide1 = true;
            double result;
            if (Double.IsNaN(side1))
            {
                // Then check if the Canvas.Right property is set.
                if (Double.IsNaN(side2))
                    result = 0;
                else
                {
                    result = side2;
                    useSide1 = false;
                }
            }
            else
                result = side1;
            return result;
        }
        /// <summary>
        /// brings the shape to fron layer(This will make the shape to be infront)
        /// </summary>
        /// <param name="element">The uielement to be brimgin infront</param>
        public void BringToFront(UIElement element)
        {
            UpdateZOrder(element, true);
        }
        /// <summary>
        /// sends the shape to back layer(This will make the shape to be behind)
        /// </summary>
        /// <param name="element">The uielement to be shipping</param>
        public void SendToBack(UIElement element)
        {
            UpdateZOrder(element, false);
        }

        /// <summary>
        /// Backing field for the element under drag; it is reached only through the
        /// ElementBeingDragged property.
        /// </summary>
        private UIElement elementBeingDragged;
        /// <summary>
        /// The getter hides the stored element while AllowDragging is false. The setter always
        /// releases capture on the previous element first. It then keeps the new value only if
        /// dragging is allowed and the value is draggable, capturing the mouse for it. A null value
        /// is stored as null without capture.
        /// </summary>
        public UIElement ElementBeingDragged
        {
            get
            {
                if (!AllowDragging) return null;
                return this.elementBeingDragged;
            }
            protected set
            {
                if (this.elementBeingDragged != null) this.elementBeingDragged.ReleaseMouseCapture();
                if (!AllowDragging) this.elementBeingDragged = null;
                else if (GetCanBeDragged(value))
                {
                    this.elementBeingDragged = value;
                    this.elementBeingDragged.CaptureMouse();
                }
                else
                    this.elementBeingDragged = null;

                this.NotifyPropertyChanged("ElementBringDragged");
            }
        }
        /// <summary>
        /// Adorner layer of the element that last received a selection or highlight adorner. Both
        /// adorner types are removed through it later. It is null before the first selection.
        /// </summary>
        private AdornerLayer aLayer;

        /// <summary>
        /// Walks upward from the event source, using visual parents for Visual and Visual3D and
        /// logical parents for other objects such as text content. It stops at the first element
        /// directly in Children. The canvas is not in its own Children, so a background click walks
        /// past it and returns null.
        /// </summary>
        public UIElement FindCanvasChild(DependencyObject depObj)
        {
            while (depObj != null)
            {
                UIElement element = depObj as UIElement;
                if (element != null && this.Children.Contains(element))
                    break;

                if (depObj is System.Windows.Media.Visual
                    || depObj is System.Windows.Media.Media3D.Visual3D)
                    depObj = VisualTreeHelper.GetParent(depObj);
                else
                    depObj = LogicalTreeHelper.GetParent(depObj);
            }

            var returnValue = depObj as UIElement;

            return returnValue;
        }

        #region Copy/Paste
        /// <summary>
        /// Static, so a copy made in one canvas can be pasted into any other. Dispose on any canvas
        /// clears it.
        /// </summary>
        private static UIElement _CopiedShape { get; set; }
        /// <summary>
        /// Stores a reference, not a clone, so changes made to the original before pasting appear
        /// in the pasted copy.
        /// </summary>
        public void CopySelection()
        {
            _CopiedShape = this.CurrentSelectedShape;
        }
        /// <summary>
        /// Only IISCanvasShape elements can be pasted. The clone is added without defaults, then
        /// moved by 10 in X and Y. Because the clone becomes the new copy source, repeated pastes
        /// land at offsets of 10, 20, 30 and so on from the original.
        /// </summary>
        public void PasteSelection()
        {
            if (_CopiedShape == null) return;

            var _clone = (_CopiedShape as IISCanvasShape);
            if (_clone == null) return;
            UIElement obj = _clone.Clone(this);

            this.CreateInstance(obj);
            if (obj is IISCanvasShape)
            {
                (obj as IISCanvasShape).X += 10;
                (obj as IISCanvasShape).Y += 10;
            }

            _CopiedShape = obj; //replace copiedshape to new object, allows continuous paste
            this.CurrentSelectedShape = obj;
        }
        #endregion

        /// <summary>
        /// Clearing the selection after removal also drops its adorner through the change handler.
        /// The return value tells the caller whether anything was removed.
        /// </summary>
        public bool DeleteSelection()
        {
            if (this.CurrentSelectedShape != null)
            {
                this.RemoveChild(CurrentSelectedShape);
                this.CurrentSelectedShape = null;
                return true;
            }
            return false;
        }
        #region Create

        /// <summary>
        /// Actually creates an instance of the specified type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="e"></param>
        void CreateInstance(Type type, DragEventArgs e)
        {
            // The drop position relative to the canvas becomes the new shape's X and Y. The new
            // instance is then selected, so it gets its adorner immediately.
            Point dragPoint = e.GetPosition(this);
            double x = dragPoint.X;
            double y = dragPoint.Y;

            this.CurrentSelectedShape = CreateInstance(type, x, y);
            if (this.CurrentSelectedShape is IISCanvasDataItem)
                this.CanvasData.AddItem((this.CurrentSelectedShape as IISCanvasDataItem).DataItem);
        }
        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor. A result that is not
        /// a UIElement is logged and null is returned. X, Y and Canvas are set before the instance
        /// is added, so ApplyDefaults and AddChild see its position.
        /// </summary>
        public UIElement CreateInstance(Type type, double x, double y)
        {
            UIElement newInstance = Activator.CreateInstance(type) as UIElement;
            if (newInstance == null)
            {
                Trace(string.Format("Error. Instance creation failed, of type: {0}", type), LogType.Error);
                return null;
            }

            Trace(string.Format("New instance created, of type: {0}", type), LogType.TrackInfo);

            if (newInstance is IISCanvasShape)
            {
                (newInstance as IISCanvasShape).X = x;
                (newInstance as IISCanvasShape).Y = y;
                (newInstance as IISCanvasShape).Canvas = this;
            }

            CreateInstance(newInstance, true);
            return newInstance;
        }


        /// <summary>
        /// The count starts at the number of existing children with exactly the same runtime type;
        /// the new shape is not yet in Children at this point. The count then rises until no
        /// same-type child has that name, compared ignoring case. For example, with Btn_0 and Btn_2
        /// present, the count starts at 2, Btn_2 is taken, and Btn_3 is returned.
        /// </summary>
        protected virtual string GetShapeName(IISCanvasShape shape)
        {
            int count = 0;
            foreach (object child in Children)
            {
                if (child is IISCanvasShape && shape.GetType() == child.GetType())
                    count++;
            }

            do
            {
                string name = string.Format("{0}_{1}", shape.PrefixShapeName, count);
                bool nameUnique = true;
                foreach (var child in Children)
                {
                    if (child is IISCanvasShape && shape.GetType() == child.GetType() && name.Equals((child as IISCanvasShape).ShapeName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        count++;
                        nameUnique = false;
                        break;
                    }
                }
                if (nameUnique)
                    return name;
            } while (true);
        }
        /// <summary>
        /// Hook for subclasses. It runs only for instances created through CreateInstance with a
        /// type, before they are added.
        /// </summary>
        protected virtual void ApplyDefaults(UIElement instance)
        {
            //do nothing
        }

        #endregion



        /// <summary>
        /// The foreach casts every child to IISCanvasShape, so all children must implement it when
        /// the size changes.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var actualWidth = this.ActualWidth;
            var actualHeight = this.ActualHeight;

            // On the first sizing from 0x0, any value below 1, including negatives, is treated as
            // a fraction of the new size. For example, X 0.25 on a width of 800 becomes 200, while
            // X 5 stays 5.
            if (e.PreviousSize == new Size())
            {   //Fresh load
                foreach (IISCanvasShape child in this.Children)
                {
                    if (child.X < 1)
                        child.X = child.X * e.NewSize.Width;

                    if (child.Y < 1)
                        child.Y = child.Y * e.NewSize.Height;

                    if (child.Width < 1)
                        child.Width = child.Width * e.NewSize.Width;

                    if (child.Height < 1)
                        child.Height = child.Height * e.NewSize.Height;
                }
            }
            else if (AllowResizing)
            {
                foreach (IISCanvasShape child in this.Children)
                {
                    double NewX = child.X * (e.NewSize.Width / e.PreviousSize.Width);
                    double NewY = child.Y * (e.NewSize.Height / e.PreviousSize.Height);
                    double NewWidth = child.Width * (e.NewSize.Width / e.PreviousSize.Width);
                    double NewHeight = child.Height * (e.NewSize.Height / e.PreviousSize.Height);

                    if (actualWidth < NewX + NewWidth)
                        NewX = actualWidth - NewWidth - 5;

                    if (actualHeight < NewY + NewHeight)
                        NewY = actualHeight - NewHeight - 5;

                    child.X = NewX;
                    child.Y = NewY;
                    child.Width = NewWidth;
                    child.Height = NewHeight;
                }
            }
        }

        /// <summary>
        /// Moves the selected shape by the given deltas through its X and Y. A null argument leaves
        /// that axis unchanged, and nothing happens when no IISCanvasShape is selected.
        /// </summary>
        public void MoveShape(double? h, double? v)
        {
            var selected = this.CurrentSelectedShape as IISCanvasShape;
            if (selected == null) return;
            if (h.HasValue) selected.X = selected.X + h.Value;
            if (v.HasValue) selected.Y = selected.Y + v.Value;
        }
        /// <summary>
        /// Requires the element to be a direct child. Bringing to front targets the number of
        /// non-collapsed children minus one and shifts down by 1 every other child with a Z at or
        /// above the element's old Z. For example, with A0, B1 and C2, bringing A to front gives
        /// B0, C1 and A2.
        /// </summary>
        private void UpdateZOrder(UIElement element, bool bringToFront)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (!this.Children.Contains(element))
                throw new ArgumentException("Must be a child element of the Canvas.", "element");

            // Determine the Z-index for the target UIElement.
            int targetZIndex = -1;
            if (bringToFront)
            {
                foreach (UIElement child in this.Children)
                    if (child.Visibility != Visibility.Collapsed)
                        ++targetZIndex;
            }
            else
            {
                // For each visible other child in Children order, the element's Z is overwritten
                // with that child's Z plus one. elementCurrentZIndex is read after this loop. For
                // example, with A0, B1 and C2, sending C back gives C a Z of 2, then A becomes 1,
                // B becomes 2 and C becomes 0.
                foreach (UIElement child in this.Children)
                {
                    if (child.Visibility == Visibility.Collapsed) continue;
                    if (child != element) Panel.SetZIndex(element, Panel.GetZIndex(child) + 1);
                }
                targetZIndex = 0;
            }
            int offset = (targetZIndex == 0) ? 1 : -1;
            int elementCurrentZIndex = Panel.GetZIndex(element);

            // Adjust the Z-index for all UIElement objects.
            foreach (UIElement child in this.Children)
            {
                if (child == element)
                    Panel.SetZIndex(element, targetZIndex);
                else
                {
                    int zIndex = Panel.GetZIndex(child);
                    if ((bringToFront && elementCurrentZIndex <=
                         zIndex) ||
                        (!bringToFront && zIndex <=
                         elementCurrentZIndex))
                        Panel.SetZIndex(child, zIndex + offset);
                }
            }
        }

        /// <summary>
        /// The category column is left-aligned to 6 characters and the message to at least 8, and
        /// the entry is written to the shared Logs.CurrentLog.
        /// </summary>
        public void Trace(string message, LogType type = LogType.TrackInfo)
        {
            Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", "ISCanvas", message), type);
        }

        /// <summary>
        /// The name is assigned before Children.Add, so GetShapeName's count does not include the
        /// new instance. The browser item's palette entry is found by matching the short type name,
        /// and is null when nothing matches. Only a non-null DataItem is registered in CanvasData.
        /// </summary>
        public virtual void AddChild(UIElement instance)
        {
            if (instance is IISCanvasShape && string.IsNullOrEmpty((instance as IISCanvasShape).ShapeName))
                (instance as IISCanvasShape).ShapeName = GetShapeName(instance as IISCanvasShape);

            this.Children.Add(instance);
            if (PaletteItems != null)
            {
                ISBrowserItem browserItem = new ISBrowserItem((PaletteItems.FirstOrDefault(pi => pi.ClassName == instance.GetType().Name)), instance, this);
                Shapes.Add(browserItem);
            }
            var di = instance as IISCanvasDataItem;
            if (di != null && di.DataItem != null)
                this.CanvasData.AddItem(di.DataItem);
        }

        /// <summary>
        /// Undoes AddChild's bookkeeping: the browser item is found by reference to the control,
        /// and any data item is removed and the data marked dirty. The selection is not cleared
        /// here; DeleteSelection does that.
        /// </summary>
        public virtual void RemoveChild(UIElement instance)
        {
            if (instance == null) return;
            this.Children.Remove(instance);
            ISBrowserItem browserItem = Shapes.FirstOrDefault(i => i.Control == instance);
            if (browserItem != null)
                Shapes.Remove(browserItem);
            if (instance is IISCanvasDataItem)
            {
                this.CanvasData.RemoveItem((instance as IISCanvasDataItem).DataItem);
                this.CanvasData.IsDirty = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name.
        /// </summary>
        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        // Custom serialization for runtime
        public void Serialize(StringBuilder sb)
        {
            // Custom serialization   
            // issue with duplicate/overlap [need to order index, add all into dictionary
            // into & sort dictionary key]
            List<DeserializeHelper> list = new List<DeserializeHelper>();
            // Only IISSerializable children are written, each paired with its Z index. OrderBy is
            // stable, so children with equal Z keep their Children order, and the back-most child
            // is written first.
            foreach (UIElement element in InternalChildren)
            {
                if (element is IISSerializable)
                {
                    int index = Panel.GetZIndex(element);
                    list.Add(new DeserializeHelper(index, element as IISSerializable));
                }
            }

            foreach (DeserializeHelper item in list.OrderBy(i => i.Index))
                item.Item.Serialize(sb);
        }
        public void Deserialize(XmlNode node) { }
        #region ISerializable Members


        /// <summary>
        /// Holds the Z index and the serializable child together so that Serialize can sort by Z
        /// before writing.
        /// </summary>
        class DeserializeHelper
        {
            public DeserializeHelper(int idx, IISSerializable item)
            {
                Index = idx;
                Item = item;
            }
            public int Index { get; set; }
            public IISSerializable Item { get; set; }
        }
        #endregion

        #region IProperty Members

        /// <summary>
        /// A new list is built on every read, naming the two canvas settings.
        /// </summary>
        public List<string> Properties { get { return new List<string> { "AllowDragging", "AllowResizing" }; } }

        #endregion


        #region IISCanvasControl
        /// <summary>
        /// Lets the canvas be used wherever an IISCanvasControl must report the canvas that owns
        /// it.
        /// </summary>
        public ISCanvas __Canvas { get { return this; } }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The children are copied into a list first, because RemoveChild changes Children during
        /// the loop. Disposable children are disposed before removal. The static copy buffer is
        /// cleared, which affects every canvas.
        /// </summary>
        public virtual void Dispose()
        {
            //Remove Children
            foreach (UIElement child in Children.Cast<UIElement>().ToList())
            {
                if (child is IDisposable)
                    (child as IDisposable).Dispose();
                this.RemoveChild(child);
            }
            this.Children.Clear();
            if (PaletteItems != null)
                PaletteItems.Clear();
            PaletteItems = null;
            _CopiedShape = null;
        }

        #endregion



        /// <summary>
        /// The default CanvasData object is created once at registration, so every canvas that
        /// never assigns its own shares that same object.
        /// </summary>
        public static readonly DependencyProperty CanvasDataProperty =
                   DependencyProperty.Register("CanvasData", typeof(CanvasData), typeof(ISCanvas), new UIPropertyMetadata(new CanvasData()));
        public CanvasData CanvasData
        {
            get { return (CanvasData)GetValue(CanvasDataProperty); }
            set { SetValue(CanvasDataProperty, value); }
        }
    }
}
