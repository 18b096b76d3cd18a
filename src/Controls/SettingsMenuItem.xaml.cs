/*
 * A settings menu entry that paints itself from application brush resources according to two
 * flags, selected and hovered. Mouse enter and leave toggle the hover flag, and a mouse press
 * selects the entry and then raises ItemClicked. Select and Deselect let outside code change the
 * selection, and every path ends in UpdateControls. The control is its own DataContext, so its
 * XAML binds to MenuLabel, MenuType and InAppMessageCount, and the message count grid shows only
 * for a positive count.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;


using Common;

namespace AudioRecorderFree.Controls
{
    public partial class SettingsMenuItem : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a mouse press has already marked the item selected and repainted it.
        /// </summary>
        public delegate void ItemClickedHandler();
        public event ItemClickedHandler ItemClicked;

        public static readonly DependencyProperty MenuLabelProperty = DependencyProperty.Register("MenuLabel", typeof(string), typeof(SettingsMenuItem), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MenuTypeProperty = DependencyProperty.Register("MenuType", typeof(int), typeof(SettingsMenuItem), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty InAppMessageCountProperty = DependencyProperty.Register("InAppMessageCount", typeof(int), typeof(SettingsMenuItem), new FrameworkPropertyMetadata(null));
        private bool m_bIsHover;

        public SettingsMenuItem()
        {
            this.InitializeComponent();
            // Binding paths in the XAML resolve against this control's own properties.
            this.DataContext = this;
            IsSelected = false;
            m_bIsHover = false;
            // Runs after InitializeComponent because the setter touches InAppMessageCountGrid; a
            // count of 0 hides that grid.
            InAppMessageCount = 0;
            UpdateControls(); // Init controls!
        }

        private void MenuLabel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bIsHover = true;
            UpdateControls();
        }

        private void MenuLabel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bIsHover = false;
            UpdateControls();
        }

        private void MenuLabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.IsSelected = true;
            UpdateControls();
            // A press only sets IsSelected; nothing here deselects other items.
            if (this.ItemClicked != null) { this.ItemClicked(); }
        }

        #region Methods (3) 


        /// <summary>
        /// Selection decides the background, the icon visibility and the base label brush. Hover is
        /// applied last and overrides only the label brush. For example, an item that is both
        /// selected and hovered gets the hover label color, the selected background and a visible
        /// icon.
        /// </summary>
        private void UpdateControls()
        {
            if (this.IsSelected == true)
            {
                
                Label.Foreground = (Application.Current.Resources["SettingsLabelActive"] as SolidColorBrush);
                this.ActiveIcon.Visibility = System.Windows.Visibility.Visible;
                this.Background = (Application.Current.Resources["SettingsItemBackground"] as SolidColorBrush);
            }
            else
            {
                Label.Foreground = (Application.Current.Resources["SettingsLabelNormal"] as SolidColorBrush);
                this.ActiveIcon.Visibility = System.Windows.Visibility.Hidden;
                this.Background = Brushes.Transparent;
            }

            if (m_bIsHover == true)
            {
                Label.Foreground = (Application.Current.Resources["SettingsLabelHover"] as SolidColorBrush);                
            }
        }


        /// <summary>
        /// Plain auto-property with no change notification. After setting it directly,
        /// UpdateControls must run for the look to follow, which Select and Deselect both do.
        /// </summary>
        public bool IsSelected
        {
            get;
            set;
        }


        public void Deselect()
        {
            this.IsSelected = false;
            UpdateControls();
        }
        

        public void Select()
        {
            this.IsSelected = true;
            UpdateControls();
        }


        #endregion Methods 

        #region Properties (3) 

           public string MenuLabel
        {
            get
            {
                return (string)GetValue(MenuLabelProperty);
            }
            set
            {
                SetValue(MenuLabelProperty, value);
            }
        }
  
        public int MenuType
        {
            get
            {
                return (int)GetValue(MenuTypeProperty);
            }
            set
            {
                SetValue(MenuTypeProperty, value);
            }
        }

        /// <summary>
        /// The grid visibility follows the count only when the value is set through this CLR
        /// setter: 3 shows the grid, while 0 or -1 collapse it. A value set on
        /// InAppMessageCountProperty directly skips this step.
        /// </summary>
        public int InAppMessageCount
        {
            get
            {
                return (int)GetValue(InAppMessageCountProperty);
            }
            set
            {
                if (value > 0)
                {
                    InAppMessageCountGrid.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    InAppMessageCountGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                SetValue(InAppMessageCountProperty, value);
                OnPropertyChanged("InAppMessageCount");
            }
        }

        #endregion Properties 

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reuses one PropertyChangedEventArgs per property name, creating it on first use, and
        /// raises nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                handler(this, _propertyChangedArgsCache[name]);
            }
        }
        private readonly Dictionary<String, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

        #endregion
    }
}
