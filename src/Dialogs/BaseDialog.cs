/*
 * Serves as a base for modal, chromeless dialogs. After the template is applied, it looks up the
 * OK, Cancel and help buttons and the two panels, wires their clicks, and binds the buttons'
 * visibility and enabled state to ShowOkButton and ShowAbortButton. OK and Cancel first ask the
 * CanClose event, then set Result and close the window, so HandleShowModal returns Result once
 * ShowDialog ends. Help comes from the help button or F1 and raises onHelpClick with the topic. F1
 * is registered only after rendering, so OnApplyTemplate must already have made the help button
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace AudioRecorderFree.Dialogs
{
	[TemplatePart(Name = "PART_OKButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_ButtonPanel", Type = typeof(StackPanel))]
	public class BaseDialog:Common.ChromelessShortCutWindow
	{
		#region static		
		/// <summary>
		/// One static logger is shared by every dialog instance and records each dialog's creation
		/// and closing.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        #region Dependency Properties
        /// <summary>
        /// Defaults to true. OnApplyTemplate binds it to both Visibility and IsEnabled of the OK
        /// button.
        /// </summary>
        public static readonly DependencyProperty ShowOkButtonProperty =
            DependencyProperty.Register("ShowOkButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ShowAbortButtonProperty =
            DependencyProperty.Register("ShowAbortButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));
        #endregion        
        #endregion
		
		#region members
		/// <summary>
		/// These are filled from the template in OnApplyTemplate. They stay null until then, or
		/// when the template lacks the part, so every use checks for null.
		/// </summary>
		protected Button m_helpButton;		
        protected Button m_okButton;
		protected Button m_cancelButton;
        protected StackPanel m_BottomPanel;
		protected StackPanel m_buttonPanel;
		#endregion

		#region constructors
		static BaseDialog()
		{
            // Makes WPF use the default style keyed by the BaseDialog type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog),
                new FrameworkPropertyMetadata(typeof(BaseDialog)));            
        }

		/// <summary>
		/// An empty topic means no help: the help button stays hidden and F1 is not handled.
		/// </summary>
		private string m_Helptopic = "";
        public BaseDialog()
		{            
            doInitBaseDialog("");
        }

		public BaseDialog(string helpTopic="")
		{
            doInitBaseDialog(helpTopic);
		}
		~BaseDialog()
		{
			// Detaches each click handler that was attached and drops the template part
			// references.
			if(m_okButton !=null)
			{
				m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
			}
			m_okButton = null;			
				
			if(m_cancelButton !=null)
			{
				m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
			}
			m_cancelButton = null;			

            if (m_helpButton != null) m_helpButton.Click -= new RoutedEventHandler(HelpButton_Click);
            m_helpButton = null;

			m_BottomPanel = null;
			m_buttonPanel = null;
		}

		private void doInitBaseDialog(string helpTopic)
		{
			// Starting from null lets the unsubscribe checks in OnApplyTemplate skip the first
			// pass.
			m_okButton = null;			
			m_cancelButton = null;			
			m_helpButton = null;
			m_Helptopic = helpTopic;
			
			Init();

            this.Loaded += new RoutedEventHandler(BaseDialog_Loaded);
			this.Resizable = false;
			this.Moveable = true;
            // An explicitly set Style wins. Only when none is set is the application resource
            // used, and the as-cast leaves null if that key holds no Style.
            if (this.Style == null)
            {
                this.Style = Application.Current.Resources["AudioRecorder.Style.ModalPopupDialog"] as Style;
            }

			log.Info("Created Dialog: " +GetType());
		}

		#endregion
		
		#region functions
				

		/// <summary>
		/// Blocks until the window closes. Result starts false, so closing by any route other than
		/// the OK handler returns false unless a subclass sets it.
		/// </summary>
		public bool HandleShowModal()
		{
			ShowDialog();
			
			return Result;
		}

		void BaseDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// NaN width or height means the size is automatic, and in that case the dialog is not
			// centred on its owner.
			if (this.Owner != null && !double.IsNaN(this.Width) && !double.IsNaN(this.Height))
				this.CenterOnParent(this.Owner);
		}
				
		protected override void OnContentRendered(EventArgs e)
		{
			// The help button is visible only when OnApplyTemplate found it and the topic was
			// non-empty.
			if (m_helpButton != null && m_helpButton.Visibility == System.Windows.Visibility.Visible)
				AddShortCut(new KeyGesture( Key.F1), "Help");
			
			base.OnContentRendered(e);
		}

		protected override bool doExecuteShortCut(string sCommand)
		{
			// Returns true only for "Help" with a non-empty topic, and false for every other case.
			if (sCommand == "Help")
			{
				if (!string.IsNullOrEmpty(m_Helptopic))
				{
                    onHelpClick(m_Helptopic);
					return true;
				}
			}
			return false;
		}

		#endregion
		
		#region overidden functions
		protected override void OnClosing(CancelEventArgs e)
		{			
			// AddShortCut registers with this dialog as the owner, so this removes every shortcut
			// the dialog added.
			RemoveShortCutsOfObject(this);
			
			log.Info("Closing Dialog");

			base.OnClosing(e);
		}
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (this.Template == null)
				return;
			
			// Unsubscribing before re-finding the part keeps a reapplied template from attaching
			// the handler twice to the same button.
			if(m_okButton !=null)
			{
				m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
			}				
			m_okButton = this.Template.FindName("PART_OKButton", this) as Button;
			if (m_okButton != null)
			{
				m_okButton.Click += new RoutedEventHandler(m_okButton_Click);
				// Example: with ShowOkButton set to false, the converter yields Collapsed and
				// IsEnabled becomes false, so the button is both hidden and disabled.
				var binding = new Binding("ShowOkButton");
				binding.Source = this;
				binding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_okButton.SetBinding(Button.VisibilityProperty, binding);
				
				var binding2 = new Binding("ShowOkButton");
				binding2.Source = this;
				m_okButton.SetBinding(Button.IsEnabledProperty, binding2);
				
			}
				
			if(m_cancelButton !=null)
			{
				m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
			}
			m_cancelButton = this.Template.FindName("PART_CancelButton", this) as Button;
				
			if (m_cancelButton != null)
			{
				m_cancelButton.Click += new RoutedEventHandler(m_cancelButton_Click);
				var binding = new Binding("ShowAbortButton");
				binding.Source = this;
				binding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_cancelButton.SetBinding(Button.VisibilityProperty, binding);
                var binding2 = new Binding("ShowAbortButton");
                binding2.Source = this;
                m_cancelButton.SetBinding(Button.IsEnabledProperty, binding2);
			}

            // The panels are only stored here, for derived dialogs to use.
            m_BottomPanel = this.Template.FindName("PART_BottomPanel", this) as StackPanel;
			m_buttonPanel = this.Template.FindName("PART_ButtonPanel", this) as StackPanel;

			if(m_helpButton != null)
			{
				m_helpButton.Click -= new RoutedEventHandler(HelpButton_Click);
			}
			// The help button is found by the name "HelpButton", not by a PART_ name.
			m_helpButton = this.Template.FindName("HelpButton", this) as Button;
			if (m_helpButton != null && m_Helptopic.Length > 0)
			{
				m_helpButton.Visibility = Visibility.Visible;
				m_helpButton.Click += new RoutedEventHandler(HelpButton_Click);

			}
			
		}
		#endregion
		
		#region properties
		public bool Result { get; protected set; }
		#endregion
		
		#region public functions
		/// <summary>
		/// Does nothing if the template is not yet applied or has no OK button.
		/// </summary>
		protected void setOkButtonAsDefault(bool bIsDefault)
		{
			if (m_okButton == null)
				return;
			m_okButton.IsDefault = bIsDefault;
		}		
		#endregion
		
		#region callback functions		
		/// <summary>
		/// CanClose(false) marks the OK path. With several subscribers, only the last one's return
		/// value decides whether the dialog closes.
		/// </summary>
		protected virtual void m_okButton_Click(object sender, RoutedEventArgs e)
		{
            if (CanClose != null && !CanClose(false))
                return;
			Result = true;
			this.Close();
		}

        protected virtual void m_cancelButton_Click(object sender, RoutedEventArgs e)
		{
            // Passes true to mark an abort, and a false answer keeps the dialog open.
            if (CanClose != null && !CanClose(true))
                return;
			Result = false;
			this.Close();			
		}
		
		
		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
            onHelpClick(m_Helptopic);
		}
		#endregion


        public bool ShowOkButton
        {
            get { return (bool)GetValue(ShowOkButtonProperty); }
            set { SetValue(ShowOkButtonProperty, value); }
        }

        public bool ShowAbortButton
        {
            get { return (bool)GetValue(ShowAbortButtonProperty); }
            set { SetValue(ShowAbortButtonProperty, value); }
        }

		protected override bool AddShortCut(KeyGesture gesture, string sCommand)
		{
			// Passes this dialog as the owner, which pairs with RemoveShortCutsOfObject(this) in
			// OnClosing.
			return base.AddShortCut(this, gesture, sCommand, null);
		}

        public delegate bool BaseDialogCanCloseHandler(bool bIsAborted);
        public event BaseDialogCanCloseHandler CanClose;

        public delegate void HelpClickHandler(string helpTopic);
        /// <summary>
        /// Raised with the stored topic by both the help button and the F1 shortcut.
        /// </summary>
        public event HelpClickHandler onHelpClick;


		#region Dependency Properties

        /// <summary>
        /// Defaults to null.
        /// </summary>
        public static readonly DependencyProperty BottomContentProperty =
            DependencyProperty.Register("BottomContent", typeof(object), typeof(BaseDialog),
            new PropertyMetadata(null));
        
        [Description("Gets or sets the content to be displayed at the bottom left of the dialog.")]
        [Category("Layout")]
        public object BottomContent
        {
            get { return GetValue(BaseDialog.BottomContentProperty); }
            set { SetValue(BaseDialog.BottomContentProperty, value); }
        }

        #endregion
	}
}
