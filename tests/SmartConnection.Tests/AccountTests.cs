/*
 * Runs Ajax's login and password-change calls against a local Python account server. xUnit builds
 * a new instance for each test, so each test gets a server of its own, which is killed afterwards.
 * The constructor starts account_server.py from the test output folder on the port of the ApiUrl
 * setting. Two helpers turn Ajax's callbacks into awaitable tasks. The single test checks a good
 * and a bad login, then changes the password and checks that only the new one works.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SmartConnection.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class AccountTests : IDisposable
    {
        private readonly Process server;

        public AccountTests()
        {
            // The stand-in listens where the program's ApiUrl setting points.
            int port = new Uri(ConfigurationManager.AppSettings["ApiUrl"]).Port;
            server = Process.Start(new ProcessStartInfo("python3", $"account_server.py {port}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the server writes its first line or its output closes, so no request
            // goes out before that point.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }

        private static Task<AjaxResult<RootObject>> Login(string username, string password)
        {
            var done = new TaskCompletionSource<AjaxResult<RootObject>>();
            // SetResult serves as the callback, so the task completes with whatever AjaxResult
            // arrives, error included; failures show up as a non-null Error, not as an exception
            // in the test.
            Ajax.Login(username, password, done.SetResult);
            return done.Task;
        }

        private static Task<AjaxResult<JPasswordResult>> ChangePassword(string username, string password, string newPassword)
        {
            var done = new TaskCompletionSource<AjaxResult<JPasswordResult>>();
            Ajax.ChangePassword(username, password, newPassword, done.SetResult);
            return done.Task;
        }

        [Fact]
        public async Task LoginAndChangePasswordFollowTheAccount()
        {
            AjaxResult<RootObject> login = await Login("demo", "demo1234");
            Assert.Null(login.Error);
            Assert.Equal(AuthStatus.OK, login.Result.UserAccount.Status);
            Assert.Contains(login.Result.Servers, s => s.Service == Services.VPN && s.Protocol.Contains("L2TP"));
            Assert.Contains(login.Result.Services, s => s.Name == Services.VPN);

            Assert.Equal(AuthStatus.Wrong, (await Login("demo", "nope")).Result.UserAccount.Status);

            // The change with the wrong current password is tried first, so the later change is
            // the only one that succeeds. After it, the old password gives Wrong and the new one
            // OK.
            Assert.NotEqual(PasswordPage.result_success, (await ChangePassword("demo", "nope", "newpass1")).Result.Status);
            Assert.Equal(PasswordPage.result_success, (await ChangePassword("demo", "demo1234", "newpass1")).Result.Status);
            Assert.Equal(AuthStatus.Wrong, (await Login("demo", "demo1234")).Result.UserAccount.Status);
            Assert.Equal(AuthStatus.OK, (await Login("demo", "newpass1")).Result.UserAccount.Status);
        }
    }
}
