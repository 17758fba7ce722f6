using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Common;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// One writing pad: its pages, the page shown, and the drawing context that decides what
    /// input does on the pages.
    /// </summary>
    public class WritingPadController : ViewModelBase
    {
        private DrawingConfig _selectedPen;
        private DrawingConfig _selectedShape;
        private DrawingConfig _selectedText;
        private DrawingModeContext _currentDrawingContext = new DrawingModeContext(DrawingMode.Pen, null);
        private DrawingConfig _currentDrawingConfig;
        private DrawingPage _currentPage;

        public WritingPadController()
            : this(DrawingConfig.DefaultConfigs)
        {
        }

        /// <summary>
        /// The first pen, shape and text config of the array become the selected ones.
        /// </summary>
        public WritingPadController(DrawingConfig[] configs)
        {
            _selectedPen = configs.OfType<PenConfig>().FirstOrDefault();
            _selectedShape = configs.OfType<AutoShapeConfig>().FirstOrDefault();
            _selectedText = configs.OfType<TextInputConfig>().FirstOrDefault();
            UpdateDrawingConfig();
        }

        public int ID { get; set; }

        public ObservableCollection<DrawingPage> DocumentPages { get; } = new ObservableCollection<DrawingPage>();

        public DrawingConfig SelectedPen
        {
            get { return _selectedPen; }
            set { if (SetField(ref _selectedPen, value)) UpdateDrawingConfig(); }
        }

        public DrawingConfig SelectedShape
        {
            get { return _selectedShape; }
            set { if (SetField(ref _selectedShape, value)) UpdateDrawingConfig(); }
        }

        public DrawingConfig SelectedText
        {
            get { return _selectedText; }
            set { if (SetField(ref _selectedText, value)) UpdateDrawingConfig(); }
        }

        public DrawingModeContext CurrentDrawingContext
        {
            get { return _currentDrawingContext; }
            set { if (SetField(ref _currentDrawingContext, value)) UpdateDrawingConfig(); }
        }

        /// <summary>
        /// The config input draws with now; its DrawingMode is the context's mode.
        /// </summary>
        public DrawingConfig CurrentDrawingConfig
        {
            get { return _currentDrawingConfig; }
            private set { SetField(ref _currentDrawingConfig, value); }
        }

        /// <summary>
        /// The page the views show: the last one added or loaded.
        /// </summary>
        public DrawingPage CurrentPage
        {
            get { return _currentPage; }
            private set { SetField(ref _currentPage, value); }
        }

        public DrawingPage NewPage()
        {
            DrawingPage page = new DrawingPage { Config = _currentDrawingConfig };
            DocumentPages.Add(page);
            CurrentPage = page;
            return page;
        }

        /// <summary>
        /// Drops every page and releases the canvases on them.
        /// </summary>
        public void ClearDocumentPages()
        {
            foreach (DrawingPage page in DocumentPages)
            {
                page.Dispose();
            }

            DocumentPages.Clear();
            CurrentPage = null;
        }

        /// <summary>
        /// Replaces the pages with the given ones.
        /// </summary>
        public void LoadFrom(IEnumerable<DrawingPage> pages)
        {
            ClearDocumentPages();
            foreach (DrawingPage page in pages)
            {
                page.Config = _currentDrawingConfig;
                DocumentPages.Add(page);
            }

            CurrentPage = DocumentPages.LastOrDefault();
        }

        /// <summary>
        /// Places the picture with its top-left corner at position on the current page, starting
        /// a page when there is none.
        /// </summary>
        public void AddImage(BitmapSource image, Point position, Size size)
        {
            (CurrentPage ?? NewPage()).AddImage(image, position, size);
        }

        /// <summary>
        /// True when nothing is written on the pages, or the user agrees to lose it.
        /// </summary>
        public bool Close()
        {
            return DocumentPages.All(x => x.IsEmpty) ||
                MessageBox.Show("What is written on the pad will be lost. Close it anyway?", "Writing Pad", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        private void UpdateDrawingConfig()
        {
            DrawingConfig config = _currentDrawingContext.Config;
            if (config == null)
            {
                switch (_currentDrawingContext.DrawingMode)
                {
                    case DrawingMode.Pointer:
                        config = new DrawingConfig();
                        break;
                    case DrawingMode.Pen:
                        config = _selectedPen;
                        break;
                    case DrawingMode.Text:
                        config = _selectedText;
                        break;
                    default:
                        config = _selectedShape;
                        break;
                }
            }

            if (config != null)
            {
                config.DrawingMode = _currentDrawingContext.DrawingMode;
            }

            CurrentDrawingConfig = config;
            foreach (DrawingPage page in DocumentPages)
            {
                page.Config = config;
            }
        }
    }
}
