/*
 * A toggle button whose template icon and border are restyled from two flags, hover and checked.
 * Mouse enter and leave, check, uncheck and toggle each update one flag and then call
 * UpdateControl. UpdateControl does nothing until OnApplyTemplate has found the template parts, so
 * any state gathered earlier is applied as soon as the template is in place.
 */
namespace AudioRecorderFree.Controls
{
    public class LockedToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        System.Windows.Controls.Border   m_pBorder = null;
        System.Windows.Controls.Image    m_pIcon   = null;

        /// <summary>
        /// Hover and checked state are kept apart from the visuals, so UpdateControl can derive the
        /// look from both flags together.
        /// </summary>
        private bool m_bHover  = false;
        private bool m_bSelect = false;

        public LockedToggleButton()
        {
            m_bHover = false;
            // IsChecked is a nullable bool that starts as false on a new toggle button, so this
            // cast reads the initial checked state.
            m_bSelect = (bool)this.IsChecked;

            this.MouseEnter += new System.Windows.Input.MouseEventHandler(LockedToggleButton_MouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(LockedToggleButton_MouseLeave);

            this.Checked   += new System.Windows.RoutedEventHandler(LockedToggleButton_Checked);
            this.Unchecked += new System.Windows.RoutedEventHandler(LockedToggleButton_Unchecked);
        }

        /// <summary>
        /// The finalizer detaches the four handlers that the constructor attached.
        /// </summary>
        ~LockedToggleButton()
        {
            this.MouseEnter -= new System.Windows.Input.MouseEventHandler(LockedToggleButton_MouseEnter);
            this.MouseLeave -= new System.Windows.Input.MouseEventHandler(LockedToggleButton_MouseLeave);

            this.Checked   -= new System.Windows.RoutedEventHandler(LockedToggleButton_Checked);
            this.Unchecked -= new System.Windows.RoutedEventHandler(LockedToggleButton_Unchecked);
        }


        private void LockedToggleButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            m_bSelect = (bool)this.IsChecked;
            UpdateControl();
        }

        private void LockedToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            m_bSelect = (bool)this.IsChecked;
            UpdateControl();
        }


        private void LockedToggleButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bHover = false;
            UpdateControl();
        }

        private void LockedToggleButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bHover = true;
            UpdateControl();
        }


        /// <summary>
        /// Hover lights the icon fully and uses the hover-active border only when the button is
        /// also checked. Checked without hover uses the active border. Neither dims the icon to 0.2
        /// with the normal border. For example, hover true and checked false sets the icon to 1.0
        /// and leaves the border brush as it was.
        /// </summary>
        private void UpdateControl()
        {
            // The template parts stay null until OnApplyTemplate runs, or if the template lacks
            // them, so the method returns early instead of dereferencing null.
            if (m_pIcon == null || m_pBorder == null)
            {
                return;
            }

            bool onClear = true;
            if (m_bHover == true)
            {
                onClear = false;
                m_pIcon.Opacity = 1.0;

                if (m_bSelect == true)
                {
                    // Because of the as cast, the brush becomes null if the resource key is
                    // missing or is not a SolidColorBrush.
                    m_pBorder.BorderBrush = System.Windows.Application.Current.Resources["OutputBorderHoverActiv"] as System.Windows.Media.SolidColorBrush;
                }
            }

            else if (m_bSelect == true)
            {
                onClear = false;
                m_pIcon.Opacity = 1.0;

                m_pBorder.BorderBrush = System.Windows.Application.Current.Resources["OutputBorderActiv"] as System.Windows.Media.SolidColorBrush;
            }

            if (onClear == true)
            {
                m_pIcon.Opacity = 0.2;

                m_pBorder.BorderBrush = System.Windows.Application.Current.Resources["OutputBorderNormal"] as System.Windows.Media.SolidColorBrush;
            }
        }


        public override void OnApplyTemplate()
        {
		    base.OnApplyTemplate();
            // Looks up the parts named icon and border in the applied template, then applies the
            // current flags to them.
            m_pIcon = this.Template.FindName("icon", this) as System.Windows.Controls.Image;
            m_pBorder = this.Template.FindName("border", this) as System.Windows.Controls.Border;
            UpdateControl();
	    }

        protected override void OnToggle()
        {
            base.OnToggle();
            // Re-reads IsChecked after the base toggle has changed it, so the checked flag matches
            // the new state.
            m_bSelect = (bool)this.IsChecked;
            UpdateControl();
        }
    }
}
