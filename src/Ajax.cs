using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SmartConnection
{
    /// <summary>What a call to the account server gives its callback: the error, or the reply.</summary>
    public class AjaxResult<T>
    {
        public Exception Error { get; set; }
        public T Result { get; set; }
    }

    /// <summary>
    /// Calls the account server at App.config's "ApiUrl" with form posts and reads its JSON replies.
    /// The callback runs on the caller's context, as WebClient's async calls do.
    /// </summary>
    public static class Ajax
    {
        public static void Login(string username, string password, Action<AjaxResult<RootObject>> callback)
        {
            Post("login", new NameValueCollection { { "username", username }, { "password", password } }, callback);
        }

        public static void ChangePassword(string username, string password, string newPassword, Action<AjaxResult<JPasswordResult>> callback)
        {
            Post("change-password", new NameValueCollection { { "username", username }, { "password", password }, { "new_password", newPassword } }, callback);
        }

        private static void Post<T>(string path, NameValueCollection form, Action<AjaxResult<T>> callback)
        {
            var client = new WebClient();
            client.UploadValuesCompleted += (s, e) =>
            {
                client.Dispose();
                var result = new AjaxResult<T> { Error = e.Error };
                if (e.Error == null)
                {
                    try { result.Result = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(e.Result)); }
                    catch (Exception ex) { result.Error = ex; }
                }
                callback(result);
            };
            client.UploadValuesAsync(new Uri(new Uri(ConfigurationManager.AppSettings["ApiUrl"]), path), form);
        }
    }
}
