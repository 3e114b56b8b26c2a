using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
    public partial class ConnectedPage : UserControl
    {
        public ConnectedPage()
        {
            InitializeComponent();
            txtServer.Text = App.ConnectServer.ToString();
            txtIpAddress.Text = App.ConnectServer.IpAddress;
        }

        /// <summary>The service's OnDisconnected takes the user home once the line is down.</summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            btnDisconnect.IsEnabled = false;
            App.ConnectService.Disconnect();
        }
    }
}
