/*
 * Edits a DrawingConfig through colour, thickness, fill and font-size pickers. When Config is set,
 * the pickers show its values and only the option groups that fit its concrete type are made
 * visible. Any picker change builds a changed clone and assigns it back to Config. That assignment
 * runs OnConfigChanged again, which re-selects the values just read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TouchFusion.WritingPad;

namespace DotCamViewer
{
  public partial class ColorPicker : UserControl
  {
    /// <summary>
    /// The callback receives null when the new value is not a DrawingConfig, and OnConfigChanged
    /// then ignores it.
    /// </summary>
    public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register(nameof (Config), typeof (DrawingConfig), typeof (ColorPicker), new FrameworkPropertyMetadata(null, (o, e) => ((ColorPicker) o).OnConfigChanged(e.NewValue as DrawingConfig)));

    public DrawingConfig Config
    {
      get
      {
        return (DrawingConfig) this.GetValue(ColorPicker.ConfigProperty);
      }
      set
      {
        this.SetValue(ColorPicker.ConfigProperty, value);
      }
    }

    public ColorPicker()
    {
      this.InitializeComponent();
      this.colorItems.ItemsSource = new Color[7]
      {
        Colors.Red,
        Colors.LimeGreen,
        Colors.RoyalBlue,
        Colors.Orange,
        Colors.Yellow,
        Colors.DarkViolet,
        Colors.White
      };
      // Each default selection is set before its handler is attached, so building the control does
      // not call InvalidateConfig.
      this.colorItems.SelectedIndex = 0;
      this.colorItems.SelectionChanged += (s, e) => this.InvalidateConfig();
      this.thicknessItems.ItemsSource = new double[7]
      {
        2.0,
        3.0,
        5.0,
        7.0,
        9.0,
        11.0,
        13.0
      };
      this.thicknessItems.SelectedIndex = 0;
      this.thicknessItems.SelectionChanged += (s, e) => this.InvalidateConfig();
      this.isFillCheckBox.Checked += (s, e) => this.InvalidateConfig();
      this.isFillCheckBox.Unchecked += (s, e) => this.InvalidateConfig();
      this.fontSizeItems.ItemsSource = new int[7]
      {
        18,
        24,
        36,
        48,
        64,
        72,
        96
      };
      this.fontSizeItems.SelectedIndex = 0;
      this.fontSizeItems.SelectionChanged += (s, e) => this.InvalidateConfig();
    }

    private void OnConfigChanged(DrawingConfig config)
    {
      if (config == null)
        return;
      this.colorItems.SelectedItem = config.PenColor;
      this.thicknessItems.SelectedItem = config.PenThickness;
      this.isFillCheckBox.IsChecked = config.IsFill;
      // The cast is needed because the list holds ints and SelectedItem matches by Equals: a boxed
      // 24.0 double would not equal the boxed 24 in the list.
      this.fontSizeItems.SelectedItem = (int) config.FontSize;
      // Pen options show for freehand and shape tools, shape options only for shapes, and text
      // options only for text input.
      this.penOptions.Visibility = config is PenConfig || config is AutoShapeConfig ? Visibility.Visible : Visibility.Collapsed;
      this.shapeOptions.Visibility = config is AutoShapeConfig ? Visibility.Visible : Visibility.Collapsed;
      this.textOptions.Visibility = config is TextInputConfig ? Visibility.Visible : Visibility.Collapsed;
    }

    private void InvalidateConfig()
    {
      // Picker changes made before any config is bound are ignored.
      if (this.Config == null)
        return;
      // A clone is used rather than the bound object itself, so the property gets a new reference
      // and raises its change callback; setting the same reference would not.
      DrawingConfig drawingConfig = this.Config.Clone();
      drawingConfig.PenColor = (Color) this.colorItems.SelectedItem;
      drawingConfig.PenThickness = (double) this.thicknessItems.SelectedItem;
      drawingConfig.IsFill = this.isFillCheckBox.IsChecked.GetValueOrDefault();
      drawingConfig.FontSize = (int) this.fontSizeItems.SelectedItem;
      this.Config = drawingConfig;
    }
  }
}
