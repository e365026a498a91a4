/*
 * Modal prompt with two modes. GetPassword shows only the password box and returns its
 * SecureString. GetUserInput shows only the text box, prefilled from KeyValueSaver under the
 * window title, and returns its text. Cancel starts true and only the OK handler clears it, so any
 * other close returns null or "".
 */
using System.Windows;

using System.Security;

namespace BrideZo_DRM_Viewer
{
    /// <summary>
    /// Interaction logic for PasswordView.xaml
    /// </summary>
    public partial class PasswordView : Window
    {
        bool Cancel = true;
        public PasswordView()
        {
            InitializeComponent();
        }

        public SecureString GetPassword()
        {
            txtInput.Visibility = Visibility.Collapsed;
            chkRememberSetting.Visibility = Visibility.Collapsed;
            ShowDialog();
            if (Cancel)
            {
                return null;
            }
            else
            {
                return txtPassword.SecurePassword;
            }
        }
        /// <summary>
        /// The window title is the settings key both here and when Button_Click saves.
        /// </summary>
        public string GetUserInput(string WindowTitle)
        {
            lblCaption.Content = "Enter your email to access the document";
            this.Title = WindowTitle;
            txtPassword.Visibility = Visibility.Collapsed;
            KeyValueSaver settings = new KeyValueSaver();
            txtInput.Text = settings.ReadSetting(WindowTitle, "");
            ShowDialog();
            if (Cancel)
            {
                return "";
            }
            else
            {
                return txtInput.Text;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Cancel = false;

            // Stores the text-box value under the current title when the checkbox is ticked; in
            // password mode the checkbox is hidden.
            if(chkRememberSetting.IsChecked.GetValueOrDefault())
            {
                KeyValueSaver kvc = new KeyValueSaver();
                kvc.SaveSetting(Title, txtInput.Text);
            }
           
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
