/*
 * Home page whose settings button opens a new SettingsPage each time through App.Navigate, with
 * false as that call's second argument.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            InitializeComponent();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate(new SettingsPage(), false);
        }
    }
}
