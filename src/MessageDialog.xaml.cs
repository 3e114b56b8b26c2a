/*
 * A modal message window built in code. The constructor sets the title and header, then callers
 * add text paragraphs and buttons in order. Any button closes the dialog, setting DialogResult to
 * true for ModalResult.OK and to false for every other result.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartConnection
{
    public partial class MessageDialog : Window
    {
        public MessageDialog(string title, string header, bool flag1, bool flag2)
        {
            InitializeComponent();
            Title = title;
            txtHeader.Text = header;
        }

        /// <summary>Adds a button that closes the dialog with result.</summary>
        public void AddButton(string text, App.ModalResult result)
        {
            // The left margin spaces each added button 8 units from the one before.
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            // WPF closes a window shown with ShowDialog once DialogResult is set; on a window
            // opened with Show, this assignment throws.
            button.Click += (s, e) => DialogResult = result == App.ModalResult.OK;
            panelButtons.Children.Add(button);
        }

        /// <summary>Adds a paragraph of text whose links can be clicked.</summary>
        public void AddTextBlock(string text, FlowDirection flowDirection)
        {
            var block = new TextBlock { FlowDirection = flowDirection, TextWrapping = TextWrapping.Wrap };
            TextblockBehaviors.SetText(block, text);
            panelText.Children.Add(block);
        }
    }
}
