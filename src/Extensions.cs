using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace SmartConnection
{
    public static class Extensions
    {
        public static T ToEnum<T>(this string value) where T : struct => (T)Enum.Parse(typeof(T), value);

        /// <summary>The translation of a text; no translations exist, so the text itself.</summary>
        public static string Tr(this string text) => text;

        public static bool HasSpecialChars(this string text) => Regex.IsMatch(text, "[^a-zA-Z0-9]");

        public static void Visible(this UIElement element) => element.Visibility = Visibility.Visible;
        public static void Hidden(this UIElement element) => element.Visibility = Visibility.Hidden;
        public static void Collapse(this UIElement element) => element.Visibility = Visibility.Collapsed;
    }

    public static class Globals
    {
        public const string NullString = null;
    }

    /// <summary>Runs work off the UI thread.</summary>
    public static class Task
    {
        /// <summary>Runs work, then then, on a background thread.</summary>
        public static void Run(Action work, Action then) => System.Threading.Tasks.Task.Run(() => { work(); then(); });

        /// <summary>Runs action on a background thread after ms milliseconds.</summary>
        public static void Delay(int ms, Action action) => System.Threading.Tasks.Task.Delay(ms).ContinueWith(_ => action());
    }

    public static class DispatchHelper
    {
        public static void UiInvoke(Action action) => Application.Current.Dispatcher.Invoke(action);
    }
}
