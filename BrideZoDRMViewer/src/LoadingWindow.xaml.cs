/*
 * Small progress window. SetProgress updates the bar and the label, then pumps pending messages so
 * the change is drawn while the caller keeps the UI thread busy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrideZo_DRM_Viewer
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        
        public LoadingWindow()
        {
            InitializeComponent();
        }
        public void SetProgress(int value, string message="Loading please wait...")
        {
            pgb.Value = value;
            lblProgress.Content = message;
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
