/*
 * Shows a DrawingPage's RootCanvas inside canvasHolder and fades it in whenever the Page
 * dependency property changes, which the property callback routes through OnPageChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TouchFusion.WritingPad;

namespace DotCamViewer
{
    public partial class VideoPageView : UserControl
    {
        public static readonly DependencyProperty PageProperty = DependencyProperty.Register(
            nameof(Page),
            typeof(DrawingPage),
            typeof(VideoPageView),
            new FrameworkPropertyMetadata(null, (o, e) => ((VideoPageView)o).OnPageChanged(e)));

        public DrawingPage Page
        {
            get { return (DrawingPage)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        public VideoPageView()
        {
            InitializeComponent();
        }

        private void OnPageChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null page leaves the holder empty, but the fade still runs.
            canvasHolder.Child = (e.NewValue as DrawingPage)?.RootCanvas;
            // Resetting to 0 makes each new page fade in from invisible over one second, starting
            // slowly because of the ease-in.
            canvasHolder.Opacity = 0;
            var fadeIn = new DoubleAnimation(1, TimeSpan.FromMilliseconds(1000))
            {
                EasingFunction = new QuarticEase { EasingMode = EasingMode.EaseIn },
            };
            canvasHolder.BeginAnimation(OpacityProperty, fadeIn);
        }
    }
}
