/*
 * Shows a modal yes/no window over the application's main window and plays a beep as it opens. The
 * static Show fills in the text, starts the sound and blocks until the window closes, then reports
 * whether the user confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for ConfirmDialogBox.xaml
    /// </summary>
    public partial class ConfirmDialogBox : Window
    {
        MediaPlayer _soundPlayer;

        public ConfirmDialogBox()
        {
            InitializeComponent();
            // In design mode the owner is not set, so the designer does not reach for the running
            // application's main window.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Owner = Application.Current.MainWindow;                
            }
        }


        public static bool Show(string message)
        {
            var cfb = new ConfirmDialogBox { textBox = { Text = message } };
            cfb.SoundsEffect("ButtonBeep");

            // Only the Yes handler sets DialogResult to true. Any other way of closing gives false
            // or null, and null is mapped to false.
            return cfb.ShowDialog() ?? false;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        void SoundsEffect(string name)
        {
            if (this._soundPlayer == null)
                this._soundPlayer = new MediaPlayer();

            _soundPlayer.Open(new System.Uri("Sounds/" + name + ".mp3", UriKind.Relative));
            _soundPlayer.Position = TimeSpan.Zero;
            _soundPlayer.Play();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
