/*
 * Defines a WPF button for a service menu, built in one of two modes: in-app message or ainet
 * menu. Each mode applies its own style resource. Both constructors store the caller's click
 * handler and attach it, so Clear can later detach that same handler. The menu text becomes
 * Content, the subtext is kept in ToolTip, and the subtext area collapses when the subtext is
 * empty. Icon and the two visibility values are dependency properties, so they can take part in
 * WPF binding and styling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

using AudioRecorderFree.Interfaces;
using AudioRecorderFree.Classes;

namespace AudioRecorderFree.Controls
{
    public class ServiceMenuButton : Button, IServiceMenuButton
    {
        /// <summary>
        /// Icon defaults to null. Both visibility properties default to Visible, so the news count
        /// and subtext show unless a caller collapses them.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ServiceMenuButton), new PropertyMetadata(null));
        public static readonly DependencyProperty NewsCountVisibilityProperty = DependencyProperty.Register("NewsCountVisibility", typeof(Visibility), typeof(ServiceMenuButton), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty SubTextVisibilityProperty = DependencyProperty.Register("SubTextVisibility", typeof(Visibility), typeof(ServiceMenuButton), new PropertyMetadata(Visibility.Visible));

        #region IServiceMenuButton Members

        [Description("Gets or sets the type enum of the button."),
        Category("Layout")]
        public ServiceMenuButtonTypeEnum ButtonType { get; set; }

        [Description("Gets or sets the icon of the button."),
        Category("Appearance")]
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }
        [Description("Gets or sets the visibility of newsCount."),
        Category("Appearance")]
        public Visibility NewsCountVisibility
        {
            get { return (Visibility)GetValue(NewsCountVisibilityProperty); }
            set { this.SetValue(NewsCountVisibilityProperty, value); }
        }
        [Description("Gets or sets the visibility of subtext."),
        Category("Appearance")]
        public Visibility SubTextVisibility
        {
            get { return (Visibility)GetValue(SubTextVisibilityProperty); }
            set { this.SetValue(SubTextVisibilityProperty, value); }
        }

        /// <summary>
        /// Explicit interface member that maps the interface's ToolTip onto the inherited
        /// FrameworkElement.ToolTip, which here carries the subtext.
        /// </summary>
        object IServiceMenuButton.ToolTip
        {
            get { return this.ToolTip; }
            set { this.ToolTip = value; }
        }

        #endregion
        
        /// <summary>
        /// Each ID stays -1 unless the matching constructor sets it: the message constructor fills
        /// the type and index, and the ainet constructor fills only the menu ID.
        /// </summary>
        private int m_ainetMenuID = -1;
        private int m_inAppMessageType = -1;
        private int m_indexOfMessage = -1;
        /// <summary>
        /// Keeps the handler attached in the constructor so Clear can remove exactly that delegate.
        /// </summary>
        private RoutedEventHandler m_pRoutedEventHandler;

        public ServiceMenuButton(int inAppMessageType, int indexOfMessage, string menuText, string subText, ImageSource image, RoutedEventHandler ServiceEvent)
        {
            Style = (Style)(Application.Current.Resources["AudioRecorder.Style.ServiceMenuButton.Base"]);
            // The tooltip popup is turned off, so the subtext assigned to ToolTip below does not
            // appear as a hover tooltip.
            ToolTipService.SetIsEnabled(this, false);
            this.ButtonType = ServiceMenuButtonTypeEnum.InAppMessage;
            m_inAppMessageType = inAppMessageType;
            m_indexOfMessage = indexOfMessage;
            m_pRoutedEventHandler = ServiceEvent;
            this.Content = menuText;
            this.ToolTip = subText;
            this.Icon = image;
            this.Click += ServiceEvent;
            // subText must not be null, or Length throws; an empty subtext collapses the subtext
            // area.
            if (subText.Length <= 0)
            {
                this.SubTextVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the ainet menu variant; InAppMessageType and IndexOfMessage stay -1.
        /// </summary>
        public ServiceMenuButton(int ainetID, string menuText, string subText, ImageSource image, RoutedEventHandler ServiceEvent)
        {
            Style = (Style)(Application.Current.Resources["AudioRecorder.Style.ServiceMenuButton.AinetMenu"]);
            ToolTipService.SetIsEnabled(this, false);
            this.ButtonType = ServiceMenuButtonTypeEnum.AinetMenu;
            m_pRoutedEventHandler = ServiceEvent;
            m_ainetMenuID = ainetID;
            this.Content = menuText;
            this.ToolTip = subText;
            this.Icon = image;
            this.Click += ServiceEvent;
            if (subText.Length <= 0)
            {
                this.SubTextVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Detaches the handler passed to the constructor. Calling this again has no effect, since
        /// removing a delegate that is not subscribed does nothing.
        /// </summary>
        public void Clear()
        {
            this.Click -= m_pRoutedEventHandler;
        }

        public int AinetMenuID
        {
            get { return this.m_ainetMenuID; }
        }

        public int InAppMessageType
        {
            get { return m_inAppMessageType; }
        }
        public int IndexOfMessage
        {
            get { return m_indexOfMessage; }
        }
        public void SetNewsCountCollapsed()
        {
            this.NewsCountVisibility = Visibility.Collapsed;
        }

        #region Event Handling

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        #endregion
    }
}
