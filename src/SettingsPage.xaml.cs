/*
 * Settings page: Back returns to the shared App.HomePage with true. The password button builds a
 * new PasswordPage each time and navigates to it with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate(App.HomePage, true);
        }

        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate(new PasswordPage(), false);
        }
    }
}
