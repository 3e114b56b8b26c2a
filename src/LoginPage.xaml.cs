/*
 * Logs a user in against the account server. The button hides and a loader shows until Ajax.Login
 * calls back, which swaps them back. Errors and refused statuses go to an error dialog; an OK or
 * FirstUse login stores the credentials, syncs storage with the reply, builds the local profile
 * and opens the shared home page.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
    public partial class LoginPage : UserControl
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The fields are read before the asynchronous call, so the callback stores what was
            // submitted even if the user edits them meanwhile.
            string username = txtUsername.Text, password = txtPassword.Password;
            btnLogin.Collapse();
            loader.Visible();
            Ajax.Login(username, password, x =>
            {
                btnLogin.Visible();
                loader.Collapse();
                // A network failure or a reply that would not parse both arrive here as Error,
                // with Result left unset.
                if (x.Error != null)
                {
                    App.ShowErrorDialog(x.Error.Message);
                    return;
                }
                AuthStatus status = x.Result.UserAccount.Status;
                // FirstUse is let through like OK. Any other status, including ones the message
                // below does not name, gets the generic retry text.
                if (status != AuthStatus.OK && status != AuthStatus.FirstUse)
                {
                    App.ShowErrorDialog(status == AuthStatus.Wrong ? "Wrong username or password."
                        : status == AuthStatus.Expired ? "Your account has expired."
                        : "The account server could not log you in. Please retry later.");
                    return;
                }
                App.Storage.Username = username;
                App.Storage.Password = password;
                App.Storage.Sync(x.Result);
                App.LocalProfile = new Profile(username, password, App.Storage);
                App.Navigate(App.HomePage, true);
            });
        }
    }
}
