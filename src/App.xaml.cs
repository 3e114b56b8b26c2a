/*
 * Starts the WPF application and holds, in static properties, the state its pages share. Startup
 * creates the Storage and shows the main window, then shows the login page or builds a Profile
 * from the saved credentials and shows the home page. Pages are swapped by replacing the window's
 * transition content, and the three dialog helpers all go through one modal builder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using A;

namespace SmartConnection
{
    public partial class App : Application
    {
        public const string Name = "SmartConnection";
        /// <summary>The per-user AppData folder that Storage keeps its database in.</summary>
        public static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Name);
        /// <summary>
        /// Created before the window because startup reads the saved username from it.
        /// </summary>
        public static Storage Storage { get; private set; }
        public static Profile LocalProfile { get; set; }
        public static MainWindow Window { get; private set; }
        /// <summary>
        /// Each read builds a new HomePage, so a previously shown page is never reused.
        /// </summary>
        public static HomePage HomePage => new HomePage();
        public static ServiceInfo SelectedService { get; set; }
        internal static ConnectService ConnectService { get; set; }
        public static string ConnectCountry { get; set; }
        public static Server ConnectServer { get; set; }
        public static Protocols ConnectProtocol { get; set; }

        public enum ModalResult { OK, Cancel }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Storage = new Storage();
            Window = new MainWindow();
            Window.Show();
            // An empty or missing saved username means nobody is signed in, so the login page is
            // shown and LocalProfile is left unset.
            if (string.IsNullOrEmpty(Storage.Username))
            {
                Navigate(new LoginPage(), false);
                return;
            }
            LocalProfile = new Profile(Storage.Username, Storage.Password, Storage);
            Navigate(HomePage, false);
        }

        /// <summary>
        /// The backward flag does not change the result; the page always just replaces the
        /// transition content.
        /// </summary>
        public static void Navigate(UserControl page, bool backward)
        {
            Window.transition.Content = page;
        }

        public static void ShowErrorDialog(string message) => ShowDialog("Error", "Sorry!", message, "Dismiss", ModalResult.Cancel);

        public static void ShowWarningDialog(string message) => ShowDialog("Warning", "Attention", message, "OK", ModalResult.OK);

        public static void ShowSuccessDialog(string message) => ShowDialog("Success", "Done", message, "OK", ModalResult.OK);

        /// <summary>
        /// The dialog has one button, which returns the given ModalResult, and ShowDialog blocks
        /// until it is closed.
        /// </summary>
        private static void ShowDialog(string title, string header, string message, string button, ModalResult result)
        {
            var dialog = new MessageDialog(title, header, false, false);
            dialog.AddButton(button, result);
            dialog.AddTextBlock(message, FlowDirection.LeftToRight);
            dialog.ShowDialog();
        }

        /// <summary>Starts the program again and ends this process.</summary>
        public static void Restart()
        {
            // The new process is launched before this one exits with code 0.
            Process.Start(ResourceAssembly.Location);
            Environment.Exit(0);
        }
    }
}
