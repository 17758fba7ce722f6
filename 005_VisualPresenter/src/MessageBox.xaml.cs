/*
 * Shows a modal notice window over the application's main window, with a beep on opening. The
 * static Show fills in the message, starts the sound and blocks until the user closes the window,
 * returning nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : Window
    {
        MediaPlayer _soundPlayer;

        public MessageBox()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Owner = Application.Current.MainWindow;                
            }
        }

        public static void Show(string message)
        {
            var mb = new MessageBox() {Owner = Application.Current.MainWindow, textBox = { Text = message } };
            mb.SoundsEffect("ButtonBeep");
            mb.ShowDialog();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so the other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        void SoundsEffect(string name)
        {
            if (this._soundPlayer == null)
                this._soundPlayer = new MediaPlayer();

            _soundPlayer.Open(new System.Uri("Sounds/" + name + ".mp3", UriKind.Relative));
            // Rewinding to zero makes the reused player start the clip from the beginning each
            // time.
            _soundPlayer.Position = TimeSpan.Zero;
            _soundPlayer.Play();
        }
    }
}
