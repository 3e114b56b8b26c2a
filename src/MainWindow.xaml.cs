/*
 * Main window with a loading overlay. ShowLoading sets the overlay's text and shows it, and
 * HideLoading collapses both the overlay and its cancel link. That link cancels
 * App.ConnectService's current attempt.
 */
using System.Windows;

namespace SmartConnection
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public string LoadingText
        {
            // Write-only: it changes the text without showing the overlay.
            set { txtLoading.Text = value; }
        }

        public void ShowLoading(string text)
        {
            LoadingText = text;
            loadingOverlay.Visible();
        }

        public void HideLoading()
        {
            loadingOverlay.Collapse();
            OpenLink.Collapse();
        }

        /// <summary>Cancels the connection attempt in progress.</summary>
        private void OpenLink_Click(object sender, RoutedEventArgs e)
        {
            App.ConnectService.Cancel();
        }
    }
}
