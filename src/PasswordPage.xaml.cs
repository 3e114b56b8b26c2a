/*
 * Lets the user change their password. Each of the two password boxes shows its required marker
 * while it is empty. The change button validates the new password locally, then sends the
 * username, current and new passwords to the server. While the request runs, the button is
 * collapsed and a loader shown. The callback restores both, then either reports an error or stores
 * the new password and returns home.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
	public partial class PasswordPage : UserControl
	{
		/// <summary>The Status of a change-password reply that reports success.</summary>
		public const string result_success = "success";

		public PasswordPage()
		{
			InitializeComponent();
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			App.Navigate(App.HomePage, true);
		}

		private void txtPassword_Changed(object sender, RoutedEventArgs e)
		{
			var pbSender = (PasswordBox)sender;
			// passwordBox1 pairs with tbRequired, and any other sender, the repeat box, toggles
			// tbRequired2.
			var tbCheckRequired = pbSender == passwordBox1 ? tbRequired : tbRequired2;
			if (pbSender.Password == string.Empty)
				tbCheckRequired.Visible();
			else
				tbCheckRequired.Hidden();
		}

		private void btnChange_Click(object sender, RoutedEventArgs e)
		{
			var newPassword = passwordBox1.Password;
			var warningText = Globals.NullString;
			// Only the first failing check sets the warning; for example "ab" typed twice passes
			// the match check but fails the length rule.
			if (newPassword == "")
				warningText = "New password cannot be blank";
			else if (passwordBox2.Password == "")
				warningText = "Repeat the same new password";
			else if (passwordBox2.Password != newPassword)
				warningText = "Both new passwords do not match";
			else if (newPassword.HasSpecialChars() || newPassword.Length < 4 || newPassword.Contains(" "))
				warningText = "New password cannot contain any special characters or spaces and must be at least 4 characters.";
			else if (newPassword == App.LocalProfile.Password)
				warningText = "Your old password is the same as the new password. Please use a different password";

			// Any warning stops here, before the button or loader change.
			if (warningText != null)
			{
				App.ShowWarningDialog(warningText);
				return;
			}

			btnChange.Collapse();
			loader.Visible();
			Ajax.ChangePassword(App.LocalProfile.Username, App.LocalProfile.Password, passwordBox1.Password, x =>
			{
				btnChange.Visible();
				loader.Collapse();

				if (x.Error != null)
				{
					var dialog = new MessageDialog("Error", "Sorry!", false, false);
					dialog.AddButton("Dismiss", App.ModalResult.Cancel);
					dialog.AddTextBlock(x.Error.Message, System.Windows.FlowDirection.LeftToRight);
					dialog.ShowDialog();
					return;
				}

				if (x.Result.Status == result_success)
				{
					// Both the in-memory profile and its storage get the new password, so a later
					// change request sends it as the current one.
					App.LocalProfile.Password = App.LocalProfile.Storage.Password = newPassword;
					App.ShowSuccessDialog("Your password has been successfully changed. You will now be taken to the Home page.");
					App.Navigate(App.HomePage, true);
					return;
				}

				// Reached when there is no error but Status is anything other than result_success.
				App.ShowErrorDialog("Unable to change your password. Please retry again.");
			});
		}
	}
}
