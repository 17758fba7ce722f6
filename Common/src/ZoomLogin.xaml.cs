using System.Windows;

namespace Common
{
    /// <summary>
    /// Asks for the Zoom sign-in e-mail and password; OK gives DialogResult true, Cancel false.
    /// </summary>
    public partial class ZoomLogin : Window
    {
        public ZoomLogin()
        {
            InitializeComponent();
        }

        public string Email
        {
            get { return emailBox.Text; }
            set { emailBox.Text = value; }
        }

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
