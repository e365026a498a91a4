/*
 * Modal dialog that shows an HTML message in a browser control. Clicked links do not navigate
 * inside the control; http, https and mailto links are handed to the system's default handler
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BrideZo_DRM_Viewer
{
    /// <summary>
    /// Interaction logic for RichExpiryMessageView.xaml
    /// </summary>
    public partial class RichExpiryMessageView : Window
    {
        public RichExpiryMessageView()
        {
            InitializeComponent();
        }
        public void ShowHTMLMessage(string html)
        {
            wb.NavigateToString(html);
            wb.Navigating += Wb_Navigating;
            // This blocks until btnOk_Click closes the window.
            this.ShowDialog();
        }

        private void Wb_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                // Every navigation that has a Uri is cancelled, so the control keeps showing the
                // message. Schemes other than http, https and mailto are simply dropped, and
                // errors from Process.Start are swallowed.
                e.Cancel = e.Uri != null;
                if (e.Uri != null && (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto))
                    System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (Exception)
            {

            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
