/*
 * A WPF control that shows a circular tool wheel. The wheel steers a DrawingCanvas by storing the
 * chosen mode and config and pushing them to the canvas. Initialize must run before AddMenu: it
 * builds the main ring from eleven configs, and AddMenu appends to that list. Clicks on the main
 * ring select items and run their commands, and group items also open a second ring. Holding a
 * drawing item opens a popup whose color picker edits that item's config. The wheel's position is
 * a TranslateTransform on wheelLayout, moved by mouse drag, touch manipulation or Move, and
 * OnWheelLocationChanged animates the activation button back inside rootContainer after a move or
 * resize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace Annotator
{
    /// <summary>
    /// Interaction logic for AnnotationWheel.xaml
    /// </summary>
    public partial class AnnotationWheel : UserControl
    {
        /// <summary>
        /// Assigning a canvas pushes the last stored config and mode to it, so a canvas attached
        /// after SetDrawingMode still gets the current tool; assigning null only drops the
        /// reference.
        /// </summary>
        public DrawingCanvas DrawingCanvas
        {
            get { return _drawingCanvas; }
            set
            {
                _drawingCanvas = value;
                if (_drawingCanvas != null)
                {
                    _drawingCanvas.Config = _drawingConfig;
                    _drawingCanvas.DrawingMode = _drawingMode;
                }
            }
        }

        /// <summary>
        /// Binds two-way by default, and every change runs OnStateChanged, which animates the disk
        /// and switches the canvas mode.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(AnnotationWheel), new FrameworkPropertyMetadata(false, OnIsActiveChanged) { BindsTwoWayByDefault = true });
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AnnotationWheel).OnStateChanged();
        }

        /// <summary>
        /// Bubbles up from the wheel; raised when the activation button is held: a mouse press of
        /// 500 ms or more that moves less than 5 units, or a stylus HoldEnter gesture.
        /// </summary>
        public static readonly RoutedEvent CalloutEvent = EventManager.RegisterRoutedEvent(
            "Callout", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnnotationWheel));
        public event RoutedEventHandler Callout
        {
            add { AddHandler(CalloutEvent, value); }
            remove { RemoveHandler(CalloutEvent, value); }
        }

        private CircularPanel _mainPanel;
        private CircularPanel _subPanel;
        /// <summary>
        /// Read by the window-level preview handlers so that only an open sub ring is closed by a
        /// press outside it.
        /// </summary>
        private bool _subPanelOpened = false;
        /// <summary>
        /// The last tool chosen is kept here even while the wheel is inactive, so reactivating
        /// restores it on the canvas.
        /// </summary>
        private CanvasDrawingMode _drawingMode;
        private DrawingConfig _drawingConfig;
        private DrawingCanvas _drawingCanvas;
        /// <summary>
        /// Times a mouse press on the activation button, to tell a quick tap from a hold.
        /// </summary>
        private Stopwatch _stopwatch = new Stopwatch();
        private bool _dragging = false;
        /// <summary>
        /// _lastPosition advances on every move to give per-event deltas, while _originalPosition
        /// stays at the press point to measure net travel on release.
        /// </summary>
        private Point _lastPosition, _originalPosition;

        public AnnotationWheel()
        {
            InitializeComponent();
            this.SizeChanged += (s, e) => OnWheelLocationChanged();
            // Window handlers are attached on Loaded and detached on Unloaded because
            // Window.GetWindow needs the control to be in a window's tree.
            this.Loaded += (s, e) =>
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.PreviewMouseDown += Window_PreviewMouseDown;
                    window.PreviewTouchDown += Window_PreviewTouchDown;
                }

                ScaleTransform scale = wheelDisk.RenderTransform as ScaleTransform;
                // Sets the disk scale directly, without animation, so the first render matches the
                // initial IsActive.
                scale.ScaleX = scale.ScaleY = IsActive ? 1 : 0;
                // Runs here because it reads RenderSize values, which are only meaningful once
                // layout has run.
                InitializeLocation();
            };
            this.Unloaded += (s, e) =>
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.PreviewMouseDown -= Window_PreviewMouseDown;
                    window.PreviewTouchDown -= Window_PreviewTouchDown;
                }
            };
        }

        /// <summary>
        /// Stores the pair and applies it at once if a canvas is attached; later activation changes
        /// reuse the stored mode.
        /// </summary>
        public void SetDrawingMode(CanvasDrawingMode mode, DrawingConfig config)
        {
            _drawingMode = mode;
            _drawingConfig = config;
            if (_drawingCanvas != null)
            {
                _drawingCanvas.Config = config;
                _drawingCanvas.DrawingMode = mode;
            }
        }

        /// <summary>
        /// Casts ItemsSource to the List that Initialize creates, so it throws if called before
        /// Initialize.
        /// </summary>
        public void AddMenu(BaseMenuItem item)
        {
            (mainMenu.ItemsSource as System.Collections.Generic.List<BaseMenuItem>).Add(item);
        }

        /// <summary>
        /// Returns a fresh array on each call, so callers may change the configs without affecting
        /// later defaults. The order is the order Initialize consumes: four freehand pens, then
        /// rectangle, filled rectangle, ellipse, filled ellipse, line and arrow, then text.
        /// </summary>
        public static DrawingConfig[] DefaultDrawingConfigs
        {
            get
            {
                return new DrawingConfig[]
                {
                    new DrawingConfig(){ PenColor = Colors.Green, PenThickness = 4 },
                    new DrawingConfig(){ PenColor = Colors.GreenYellow, PenThickness = 6 },
                    new DrawingConfig(){ PenColor = Colors.DarkBlue, PenThickness = 10 },
                    new DrawingConfig(){ PenColor = Colors.Red, PenThickness = 2 },

                    new DrawingConfig(){ PenColor = Colors.Red, PenThickness = 2 },
                    new DrawingConfig(){ FillColor = Colors.Green },
                    new DrawingConfig(){ PenColor = Colors.Red, PenThickness = 2 },
                    new DrawingConfig(){ FillColor = Colors.Orange },

                    new DrawingConfig(){ PenColor = Colors.Red, PenThickness = 2 },
                    new DrawingConfig(){ PenColor = Colors.Green, PenThickness = 5 },

                    new DrawingConfig(){ PenColor = Colors.DeepSkyBlue, FontName="Arial", FontSize=36 },
                };
            }
        }

        /// <summary>
        /// configs must not be null. An array of any length other than eleven is replaced entirely
        /// by the defaults; for example, ten configs yields all defaults, not a mix.
        /// </summary>
        public void Initialize(DrawingConfig[] configs)
        {
            DrawingConfig[] defaultConfigs = DefaultDrawingConfigs;

            if (configs.Length != defaultConfigs.Length)
            {
                configs = defaultConfigs;
            }

            // Array initializer elements are evaluated left to right, so i hands configs[0..3] to
            // the freehand group, configs[4..9] to the shape group and configs[10] to texting.
            int i = 0;
            // Main ring positions are 0 Select, 1 Redo, 2 Undo, 3 erase group, 4 freehand group, 5
            // shape group and 6 texting; click handlers look items up by these indices.
            mainMenu.ItemsSource = new System.Collections.Generic.List<BaseMenuItem>(
                new BaseMenuItem[]
                {
                    new DrawingMenuItem(CanvasDrawingMode.Select, "Select.png"),
                    new CommandMenuItem("Redo.png"){ Command = x => Redo() },
                    new CommandMenuItem("Undo.png"){ Command = x => Undo() },
                    new GroupMenuItem(
                        new DrawingMenuItem(CanvasDrawingMode.EraseByPoint, "Eraser.png"),
                        new DrawingMenuItem(CanvasDrawingMode.EraseByObject, "EraseShape.png"),
                        new CommandMenuItem("EraseAll.png"){ Command = x => EraseAll() }),
                    new GroupMenuItem(
                        new DrawingMenuItem(CanvasDrawingMode.Freehand, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Freehand, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Freehand, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Freehand, configs[i++])),
                    new GroupMenuItem(
                        new DrawingMenuItem(CanvasDrawingMode.Rectangle, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.FilledRectangle, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Ellipse, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.FilledEllipse, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Line, configs[i++]),
                        new DrawingMenuItem(CanvasDrawingMode.Arrow, configs[i++])),
                    new DrawingMenuItem(CanvasDrawingMode.Texting, configs[i++])
                });
        }

        /// <summary>
        /// Shifts the wheel relative to its current spot. It does not run the keep-in-view check.
        /// </summary>
        public void Move(double offsetX, double offsetY)
        {
            TranslateTransform translate = wheelLayout.RenderTransform as TranslateTransform;
            translate.X += offsetX;
            translate.Y += offsetY;
        }

        private void InitializeLocation()
        {
            TranslateTransform translate = wheelLayout.RenderTransform as TranslateTransform;

            // With wheelLayout at the container origin and the button centered in it, this puts
            // the button's right edge 90 units from the right edge. For example, width 1000,
            // layout 400 and button 60 give X = 1000 - 230 - 90 = 680, so the button spans 850 to
            // 910.
            translate.X = rootContainer.RenderSize.Width - (wheelLayout.RenderSize.Width + activationButton.RenderSize.Width) / 2 - 90;
            // Centers the wheel vertically in the container.
            translate.Y = (rootContainer.RenderSize.Height - wheelLayout.RenderSize.Height) / 2;
        }

        /// <summary>
        /// Undo, Redo and EraseAll do nothing while no canvas is attached.
        /// </summary>
        private void Undo()
        {
            if (DrawingCanvas != null)
                DrawingCanvas.Undo();
        }

        private void Redo()
        {
            if (DrawingCanvas != null)
                DrawingCanvas.Redo();
        }

        private void EraseAll()
        {
            if (DrawingCanvas != null)
                DrawingCanvas.EraseAll();
        }

        private void OnStateChanged()
        {
            // Grows the disk from 0 to 1 on activation and shrinks it from 1 to 0 on deactivation,
            // over 300 ms.
            double from = IsActive ? 0 : 1;
            double to = IsActive ? 1 : 0;

            ScaleTransform scale = wheelDisk.RenderTransform as ScaleTransform;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, ScaleAnimator(from, to));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, ScaleAnimator(from, to));

            if (_drawingCanvas != null)
            {
                // Deactivating sets the canvas to None but leaves _drawingMode untouched, so the
                // next activation brings the same tool back.
                _drawingCanvas.DrawingMode = IsActive ? _drawingMode : CanvasDrawingMode.None;
            }
        }

        private void OnWheelLocationChanged()
        {
            // Only the activation button has to stay visible. Its rectangle is found by mapping
            // the point where a button centered in wheelLayout would have its top-left corner into
            // rootContainer coordinates.
            Rect visualRect = new Rect(rootContainer.RenderSize);
            Rect wheelRect = new Rect(
                wheelLayout.TranslatePoint(new Point(
                    (wheelLayout.RenderSize.Width - activationButton.RenderSize.Width) / 2,
                    (wheelLayout.RenderSize.Height - activationButton.RenderSize.Height) / 2), rootContainer),
                activationButton.RenderSize);

            if (!visualRect.Contains(wheelRect))
            {
                double offsetX = 0, offsetY = 0;

                // Each axis is corrected on its own. For example, a button whose left edge is at
                // -30 in a container starting at 0 gets offsetX = 30; a button with right edge 830
                // in a container 800 wide gets offsetX = -30.
                if (wheelRect.Left < visualRect.Left)
                    offsetX = visualRect.Left - wheelRect.Left;
                else if (wheelRect.Right > visualRect.Right)
                    offsetX = visualRect.Right - wheelRect.Right;

                if (wheelRect.Top < visualRect.Top)
                    offsetY = visualRect.Top - wheelRect.Top;
                else if (wheelRect.Bottom > visualRect.Bottom)
                    offsetY = visualRect.Bottom - wheelRect.Bottom;

                TranslateTransform translate = wheelLayout.RenderTransform as TranslateTransform;
                // Slides the wheel by the correction with an overshooting ease. On completion the
                // held value is read, the animation is removed and the value is written back as a
                // plain local value. Without this, the animation would keep holding X and override
                // later drag updates made with +=.
                if (offsetX != 0)
                    wheelLayout.RenderTransform.BeginAnimation(TranslateTransform.XProperty,
                        BackInAnimator(translate.X, translate.X + offsetX, () =>
                        {
                            double x = translate.X;
                            translate.BeginAnimation(TranslateTransform.XProperty, null);
                            translate.X = x;
                        }));
                if (offsetY != 0)
                    wheelLayout.RenderTransform.BeginAnimation(TranslateTransform.YProperty,
                        BackInAnimator(translate.Y, translate.Y + offsetY, () =>
                        {
                            double y = translate.Y;
                            translate.BeginAnimation(TranslateTransform.YProperty, null);
                            translate.Y = y;
                        }));

                // Uses the rectangle measured before the slide, so a button that was entirely off
                // screen also turns the wheel inactive while it is pulled back.
                if (!visualRect.IntersectsWith(wheelRect))
                    IsActive = false;
            }
        }

        /// <summary>
        /// Ties the sub ring's Degree two-way to the main ring's, so rotating either ring rotates
        /// both. _subPanel must already have been set by SubPanel_Loaded, or this call fails on
        /// null.
        /// </summary>
        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            _mainPanel = sender as CircularPanel;
            _subPanel.SetBinding(CircularPanel.DegreeProperty, new Binding("Degree")
                {
                    Source = _mainPanel,
                    Mode = BindingMode.TwoWay,
                });
        }

        private void SubPanel_Loaded(object sender, RoutedEventArgs e)
        {
            _subPanel = sender as CircularPanel;
        }

        /// <summary>
        /// The hover and press handlers write flags onto the menu item bound to the
        /// ContentPresenter that raised the event.
        /// </summary>
        private void MenuItem_HoverEnter(object sender, RoutedEventArgs e)
        {
            ((sender as ContentPresenter).Content as BaseMenuItem).IsMouseOver = true;
        }

        private void MenuItem_HoverLeave(object sender, RoutedEventArgs e)
        {
            ((sender as ContentPresenter).Content as BaseMenuItem).IsMouseOver = false;
        }

        private void MenuItem_Pressed(object sender, RoutedEventArgs e)
        {
            ((sender as ContentPresenter).Content as BaseMenuItem).IsPressed = true;
        }

        private void MenuItem_Unpressed(object sender, RoutedEventArgs e)
        {
            ((sender as ContentPresenter).Content as BaseMenuItem).IsPressed = false;
        }

        /// <summary>
        /// Keeps each item's IsSelected in step with the ring's selection; an index of -1 means
        /// nothing was or is selected, so that side is skipped.
        /// </summary>
        private void MainMenu_SelectedIndexChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            ItemsControl control = sender as ItemsControl;
            if (e.OldValue != -1)
            {
                (control.Items[e.OldValue] as BaseMenuItem).IsSelected = false;
            }
            if (e.NewValue != -1)
            {
                (control.Items[e.NewValue] as BaseMenuItem).IsSelected = true;
            }
        }

        /// <summary>
        /// The clicked item is the DataContext of the element that was hit. Only drawing and group
        /// items move the main selection, so Undo and Redo run without changing the highlighted
        /// tool.
        /// </summary>
        private void MainPanel_Click(object sender, RoutedEventArgs e)
        {
            ClosePopupIfOpened();
            BaseMenuItem item = (e.OriginalSource as FrameworkElement).DataContext as BaseMenuItem;
            if (item is DrawingMenuItem || item is GroupMenuItem)
            {
                _mainPanel.SelectedIndex = mainMenu.Items.IndexOf(item);
            }

            // A group opens its sub ring and re-runs the command of its remembered item, so
            // clicking a group switches back to the tool last used in it. A group with no
            // remembered item only opens.
            if (item is GroupMenuItem)
            {
                GroupMenuItem group = item as GroupMenuItem;
                OpenSubMenu(group);

                if (group.SelectedItem != null)
                {
                    group.SelectedItem.Command(this);
                }
            }
            else
            {
                item.Command(this);
            }
        }

        /// <summary>
        /// A drawing item becomes its group's remembered item and is highlighted in the sub ring;
        /// command items such as erase-all only run.
        /// </summary>
        private void SubPanel_Click(object sender, RoutedEventArgs e)
        {
            ClosePopupIfOpened();
            BaseMenuItem item = (e.OriginalSource as FrameworkElement).DataContext as BaseMenuItem;
            if (item is DrawingMenuItem)
            {
                GroupMenuItem group = item.Parent as GroupMenuItem;
                group.SelectedItem = item;
                _subPanel.SelectedIndex = group.SelectedIndex;
            }
            item.Command(this);
        }

        /// <summary>
        /// Only drawing items with a config react to a hold: the tool is activated first, then its
        /// settings popup opens. The main selection is not changed here.
        /// </summary>
        private void MainPanel_Hold(object sender, RoutedEventArgs e)
        {
            ClosePopupIfOpened();
            DrawingMenuItem item = (e.OriginalSource as FrameworkElement).DataContext as DrawingMenuItem;
            if (item != null && item.Config != null)
            {
                item.Command(this);
                OpenPopup(item);
            }
        }

        /// <summary>
        /// Does the same selection bookkeeping as SubPanel_Click before activating the tool and
        /// opening its popup.
        /// </summary>
        private void SubPanel_Hold(object sender, RoutedEventArgs e)
        {
            ClosePopupIfOpened();
            DrawingMenuItem item = (e.OriginalSource as FrameworkElement).DataContext as DrawingMenuItem;
            if (item != null && item.Config != null)
            {
                GroupMenuItem group = item.Parent as GroupMenuItem;
                group.SelectedItem = item;
                _subPanel.SelectedIndex = group.SelectedIndex;
                item.Command(this);
                OpenPopup(item);
            }
        }

        /// <summary>
        /// Writes the picked color straight into the config object of the item shown in the popup,
        /// so that item's later commands use the new color.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Common.ColorHSV> e)
        {
            (settingsPopup.DataContext as DrawingMenuItem).Config.PenColor = e.NewValue.Color;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePopupIfOpened();
        }

        private void OpenSubMenu(GroupMenuItem parent)
        {
            _subPanelOpened = true;
            subMenu.ItemsSource = parent.SubMenus;
            // Rotates the sub ring so its items fan out centered on the parent's angle. 360 /
            // _mainPanel.Children.Count is integer division: with 7 items, group 5 sits at 51 * 5
            // = 255. With MinItemCount 12 and 6 sub children, the centering term is 30 * 5 / 2 =
            // 75, giving an offset of 180.
            _subPanel.Offset = 360 / _mainPanel.Children.Count * mainMenu.Items.IndexOf(parent) - 360 / _subPanel.MinItemCount.Value * (_subPanel.Children.Count - 1) / 2;
            _subPanel.SelectedIndex = parent.SelectedIndex;
            Array.ForEach(parent.SubMenus, x => x.IsSelected = true);

            // The sub ring starts at the main ring's relative size and grows to full size. For
            // example, radii 100 and 150 start it at about 0.667.
            double from = _mainPanel.Radius / _subPanel.Radius;

            ScaleTransform scale = subMenu.RenderTransform as ScaleTransform;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, ScaleAnimator(from, 1));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, ScaleAnimator(from, 1));
        }

        private void CloseSubMenu()
        {
            // Clears the items before the shrink animation runs, so the ring shrinks from 1 back
            // to the main ring's relative size.
            _subPanelOpened = false;
            subMenu.ItemsSource = null;

            double to = _mainPanel.Radius / _subPanel.Radius;

            ScaleTransform scale = subMenu.RenderTransform as ScaleTransform;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, ScaleAnimator(1, to));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, ScaleAnimator(1, to));
        }

        private void ActivationButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stylus and touch input promoted to mouse events is skipped because those have their
            // own gesture and manipulation handlers. Capturing the mouse keeps moves arriving
            // after the pointer leaves the button.
            if (e.StylusDevice == null && activationButton.CaptureMouse())
            {
                e.Handled = true;

                _dragging = true;
                _originalPosition = _lastPosition = e.GetPosition(rootContainer);
                _stopwatch.Restart();
            }
        }

        private void ActivationButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                e.Handled = true;

                _dragging = false;
                activationButton.ReleaseMouseCapture();
                _stopwatch.Stop();

                // Net travel under 5 units counts as a press, not a drag; a pointer dragged away
                // and back also counts. Under 500 ms it toggles IsActive, otherwise it raises
                // Callout. A real drag ends with the keep-in-view check.
                if ((_originalPosition - _lastPosition).Length < 5)
                {
                    if (_stopwatch.ElapsedMilliseconds < 500)
                    {
                        IsActive = !IsActive;
                    }
                    else
                    {
                        this.RaiseEvent(new RoutedEventArgs(CalloutEvent));
                    }
                }
                else
                {
                    OnWheelLocationChanged();
                }
            }
        }

        private void ActivationButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                e.Handled = true;

                TranslateTransform translate = wheelLayout.RenderTransform as TranslateTransform;

                // Positions are taken in rootContainer coordinates because the button moves with
                // the transform, and positions relative to itself would shift under the pointer.
                Point current = e.GetPosition(rootContainer);
                translate.X += current.X - _lastPosition.X;
                translate.Y += current.Y - _lastPosition.Y;

                _lastPosition = current;
            }
        }

        private void ActivationButton_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.Handled = true;
            // Manipulation deltas are reported in the fixed container's frame, not the moving
            // button's frame.
            e.ManipulationContainer = rootContainer;
        }

        private void ActivationButton_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            e.Handled = true;
            TranslateTransform translate = wheelLayout.RenderTransform as TranslateTransform;

            translate.X += e.DeltaManipulation.Translation.X;
            translate.Y += e.DeltaManipulation.Translation.Y;

            // Inertia is stopped once the tracked rectangle is wholly outside the container: the
            // whole wheel while active, only the button while inactive. Complete then leads to
            // ManipulationCompleted, which pulls the wheel back into view.
            if (e.DeltaManipulation.Translation.Length != 0)
            {
                Rect visualRect = new Rect(rootContainer.RenderSize);
                Rect wheelRect;

                if (IsActive)
                {
                    wheelRect = new Rect(wheelLayout.TranslatePoint(new Point(0, 0), rootContainer), wheelLayout.RenderSize);
                }
                else
                {
                    wheelRect = new Rect(
                        wheelLayout.TranslatePoint(new Point(
                            (wheelLayout.RenderSize.Width - activationButton.RenderSize.Width) / 2,
                            (wheelLayout.RenderSize.Height - activationButton.RenderSize.Height) / 2), rootContainer),
                        activationButton.RenderSize);
                }

                if (e.IsInertial
                    && !visualRect.IntersectsWith(wheelRect))
                {
                    e.Complete();
                }
            }
        }

        private void ActivationButton_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            e.Handled = true;
            // Sets how fast a flung wheel slows down, in device-independent units per millisecond
            // squared.
            e.TranslationBehavior.DesiredDeceleration = 0.00192;
        }

        private void ActivationButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
            // Every manipulation, inertial or not, ends with the keep-in-view check.
            OnWheelLocationChanged();
        }

        /// <summary>
        /// The stylus counterpart of the mouse tap and hold: a tap toggles IsActive and a hold
        /// raises Callout.
        /// </summary>
        private void ActivationButton_StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            if (e.SystemGesture == SystemGesture.Tap)
            {
                IsActive = !IsActive;
            }
            else if (e.SystemGesture == SystemGesture.HoldEnter)
            {
                this.RaiseEvent(new RoutedEventArgs(CalloutEvent));
            }
        }

        /// <summary>
        /// Runs as a preview on the window, so any press outside the open sub ring closes it before
        /// other handlers run. Stylus-promoted presses are skipped here because the touch handler
        /// below covers them.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_subPanel != null
                && _subPanelOpened
                && e.StylusDevice == null
                && !_subPanel.IsMouseOver)
            {
                CloseSubMenu();
            }
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (_subPanel != null
                && _subPanelOpened
                && !_subPanel.AreAnyTouchesOver)
            {
                CloseSubMenu();
            }
        }

        /// <summary>
        /// A linear 300 ms animation. The Completed handler is attached before Freeze, because a
        /// frozen animation can no longer be modified.
        /// </summary>
        private DoubleAnimation ScaleAnimator(double from, double to, Action onCompleted = null)
        {
            DoubleAnimation animator = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(300));
            if (onCompleted != null)
            {
                animator.Completed += (s, e) =>
                {
                    onCompleted();
                };
            }
            animator.Freeze();
            return animator;
        }

        /// <summary>
        /// Like ScaleAnimator, but its BackEase runs slightly past the target and then settles on
        /// it.
        /// </summary>
        private DoubleAnimation BackInAnimator(double from, double to, Action whenDone)
        {
            DoubleAnimation animator = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new BackEase()
                {
                    EasingMode = EasingMode.EaseOut
                }
            };
            if (whenDone != null)
            {
                animator.Completed += (s, e) =>
                {
                    whenDone();
                };
            }
            animator.Freeze();
            return animator;
        }

        /// <summary>
        /// DataContext is set first because ColorPicker_SelectedColorChanged reads the item from
        /// it.
        /// </summary>
        private void OpenPopup(DrawingMenuItem item)
        {
            settingsPopup.DataContext = item;
            settingsPopup.IsOpen = true;
            colorPicker.SetConfig(item.Config, item.DrawingMode);
        }

        private void ClosePopupIfOpened()
        {
            if (settingsPopup.IsOpen)
            {
                settingsPopup.IsOpen = false;
                // Resets the offsets so the next popup opens at its default spot instead of
                // wherever it was last dragged.
                settingsPopup.HorizontalOffset = 0;
                settingsPopup.VerticalOffset = 0;
            }
        }

        private void DraggingThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Accumulates thumb drag deltas to move the popup.
            settingsPopup.HorizontalOffset += e.HorizontalChange;
            settingsPopup.VerticalOffset += e.VerticalChange;
        }

        private void Popup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses on the popup itself, not on its child controls, are passed to
            // draggingThumb, so bare popup area can be used to drag the popup.
            if (sender == e.Source)
            {
                draggingThumb.RaiseEvent(e);
            }
        }
    }
}
