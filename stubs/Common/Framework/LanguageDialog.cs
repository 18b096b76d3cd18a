// Stand-in for the proprietary Common framework's LanguageDialog: a small window built in code
// that lists the languages the language manager knows for a language group and makes the chosen
// one the current language on OK.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2;
using LangID2.Interop;

namespace Common
{
    public class LanguageDialog : ChromelessShortCutWindow
    {
        private readonly ContentControl m_header = new ContentControl();
        private readonly ListBox m_languages = new ListBox();

        /// <summary>
        /// Lists the languages of langGroup. The program passes sCaption and sText empty.
        /// </summary>
        public LanguageDialog(string langGroup, string sCaption, string sText)
        {
            Width = 360;
            Height = 420;
            Resizable = false;
            ShowInTaskbar = false;

            LanguageID current = AshLangManager.CurrentLanguage;
            foreach (LanguageID language in AshLangManager.GetLanguages(langGroup))
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = displayName(language);
                item.Tag = language;
                m_languages.Items.Add(item);
                if (language.FullID == current.FullID)
                {
                    m_languages.SelectedItem = item;
                }
            }
            m_languages.Margin = new Thickness(10);

            Button okButton = new Button();
            okButton.Content = "OK";
            okButton.IsDefault = true;
            okButton.Click += (sender, e) => okClicked();
            Button cancelButton = new Button();
            cancelButton.Content = "Cancel";
            cancelButton.IsCancel = true;
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            foreach (Button button in new[] { okButton, cancelButton })
            {
                button.MinWidth = 80;
                button.Margin = new Thickness(0, 0, 10, 10);
                buttons.Children.Add(button);
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_header, Dock.Top);
            panel.Children.Add(m_header);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(m_languages);
            Content = panel;
        }

        public object Header
        {
            set { m_header.Content = value; }
        }

        /// <summary>
        /// Shows the dialog; true when it was closed with OK.
        /// </summary>
        public bool HandleShowModal()
        {
            return ShowDialog() == true;
        }

        private void okClicked()
        {
            ListBoxItem item = m_languages.SelectedItem as ListBoxItem;
            if (item != null)
            {
                AshLangManager.CurrentLanguage = (LanguageID)item.Tag;
            }
            DialogResult = true;
        }

        private static string displayName(LanguageID language)
        {
            try
            {
                return CultureInfo.GetCultureInfo(language.FullID).NativeName;
            }
            catch (CultureNotFoundException)
            {
                return language.FullID;
            }
        }
    }
}
