// Stand-in for the proprietary Common framework's AboutDialog: a small window built in code that
// shows the header, the product text and the copyright, and closes with OK.
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class AboutDialog : ChromelessShortCutWindow
    {
        private readonly ContentControl m_header = new ContentControl();
        private readonly TextBlock m_productText = new TextBlock();
        private readonly TextBlock m_copyrightText = new TextBlock();

        /// <summary>
        /// The program passes bChromeless false: the window keeps the system frame.
        /// </summary>
        public AboutDialog(bool bChromeless)
        {
            Resizable = false;
            ShowInTaskbar = false;

            Button okButton = new Button();
            okButton.Content = "OK";
            okButton.MinWidth = 80;
            okButton.Margin = new Thickness(10);
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            okButton.IsDefault = true;
            okButton.IsCancel = true;
            okButton.Click += (sender, e) => Close();

            m_productText.Margin = new Thickness(10);
            m_productText.FontWeight = FontWeights.Bold;
            m_productText.TextWrapping = TextWrapping.Wrap;
            m_copyrightText.Margin = new Thickness(10, 0, 10, 10);
            m_copyrightText.TextWrapping = TextWrapping.Wrap;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_header, Dock.Top);
            DockPanel.SetDock(okButton, Dock.Bottom);
            panel.Children.Add(m_header);
            panel.Children.Add(okButton);
            StackPanel texts = new StackPanel();
            texts.Children.Add(m_productText);
            texts.Children.Add(m_copyrightText);
            panel.Children.Add(texts);
            Content = panel;
        }

        public object Header
        {
            set { m_header.Content = value; }
        }

        public string ProductText
        {
            set { m_productText.Text = value; }
        }

        public string ProductCopyright
        {
            set { m_copyrightText.Text = value; }
        }
    }
}
