/*
 * Attached WPF behavior that turns a plain string into TextBlock content with clickable web links.
 * Setting the Text attached property rebuilds the block's Inlines. URLs found by a regular
 * expression become Hyperlinks painted with the HyperlinkColor brush, and the text between them
 * becomes plain Runs. Clicking a link passes its address to Process.Start.
 */
using System;   
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SmartConnection
{
    public class TextblockBehaviors
    {
        /// <summary>
        /// Matches http, ftp or https URLs whose host has at least one dot; the optional path
        /// cannot end in '.', ',' or ':', so trailing punctuation stays outside the link.
        /// </summary>
        private static readonly Regex RE_URL = new Regex(@"(http|ftp|https)://([\w_-]+(?:(?:\.[\w_-]+)+))([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?");

        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextblockBehaviors), new PropertyMetadata(null, OnTextPropertyChanged));
        /// <summary>
        /// There is no change callback: the brush is read only while links are built, so changing
        /// it later does not recolor existing links.
        /// </summary>
        public static readonly DependencyProperty HyperlinkColorProperty = DependencyProperty.RegisterAttached("HyperlinkColor", typeof(SolidColorBrush), typeof(TextblockBehaviors), new PropertyMetadata(Brushes.Black));
        public static string GetText(DependencyObject d)
        {
            return (string)d.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject d, string value)
        {
            d.SetValue(TextProperty, value);
        }
        public static void SetColor(DependencyObject d, SolidColorBrush value)
        {
            d.SetValue(HyperlinkColorProperty, value);
        }
        public static SolidColorBrush GetColor(DependencyObject element)
        {
            return (SolidColorBrush)element.GetValue(HyperlinkColorProperty);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock Block = d as TextBlock;
            if (Block == null)
            {
                return;
            }
            // Old inlines are cleared first, so null or empty text leaves the block empty.
            Block.Inlines.Clear();

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                return;
            }

            int index = 0;
            foreach (Match match in RE_URL.Matches(newValue))
            {
                if (match.Index != index)
                {
                    string t = newValue.Substring(index, match.Index - index);

                    Block.Inlines.Add(new Run(t));
                }

                var link = new Hyperlink(new Run(match.Value)) { NavigateUri = new Uri(match.Value) };
                link.Foreground = GetColor(d);
                link.Click += HyperlinkOnClick;
                Block.Inlines.Add(link);

                index = match.Index + match.Length;
            }

            if (index < newValue.Length)
            {
                Block.Inlines.Add(new Run(newValue.Substring(index)));
            }
        }

        private static void HyperlinkOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Hyperlink h = sender as Hyperlink;
            Process.Start(h.NavigateUri.ToString());
        }
    }
}
