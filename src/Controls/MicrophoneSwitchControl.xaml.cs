/*
 * Lets the user pick between a microphone and a loopback recording source using two icon toggles
 * and a switch. Every click path goes through UpdateDevice, which syncs all three toggles, raises
 * DeviceSwitchChanged outside construction, and refreshes the shown device name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ash_Lang2.Interop;

namespace AudioRecorderFree.Controls
{
	/// <summary>
	/// Interaction logic for MicrophoneSwitchControl.xaml
	/// </summary>
	public partial class MicrophoneSwitchControl : UserControl
	{
	#region Fields

		/// <summary>
		/// Evaluated once; in the designer the constructor skips reading stored settings.
		/// </summary>
		public static readonly bool IsDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
		private bool m_bIsLoopBack;
		private bool m_bIsLoad;

	#endregion Fields

	#region Events

		public delegate void DeviceSwitchChangedHandler(bool isLoopBack);

		public event DeviceSwitchChangedHandler DeviceSwitchChanged;

	#endregion Events

	#region Constructors

		public MicrophoneSwitchControl()
		{
			this.InitializeComponent();

			if (!IsDesignMode)
			{
				// Set around the initial update so that restoring the stored setting does not
				// raise DeviceSwitchChanged.
				m_bIsLoad = true;
				bool isLoopBack = AppInfo.PropertiesInfo.IsLoopBack;

				UpdateDevice(isLoopBack);

				m_bIsLoad = false;
			}
		}

	#endregion Constructors

	#region Methods

		public void UpdateDevice(bool isLoopBack)
		{
			m_bIsLoopBack = isLoopBack;
			// The microphone icon is the inverse of the other two toggles, so after each update
			// exactly one icon is checked.
			IconMirco.IsChecked = !isLoopBack;
			DeviceSwitch.IsChecked = isLoopBack;
			IconStereomix.IsChecked = isLoopBack;


			if (!m_bIsLoad)
			{
				if (DeviceSwitchChanged != null)
				{
					DeviceSwitchChanged(m_bIsLoopBack);
				}
			}

			// Falls back to the no-devices text when no input device is set or its name is empty.
			if (AppInfo.PropertiesInfo.AudioInDevice != null && AppInfo.PropertiesInfo.AudioInDevice.Name.Length > 0)
			{
				this.RecordDeviceName.Text = AppInfo.PropertiesInfo.AudioInDevice.Name;
			}
			else
			{
				this.RecordDeviceName.Text = Lang._("AudioRecorder.MainWindow.Message.NoDevicesFound", "No recording devices found.");
			}
		}

		private void IconMirco_Click(object sender, RoutedEventArgs e)
		{
			UpdateDevice(false);
		}

		private void IconStereomix_Click(object sender, RoutedEventArgs e)
		{
			UpdateDevice(true);
		}

		private void DeviceSwitch_Click(object sender, RoutedEventArgs e)
		{
			if (DeviceSwitch.IsChecked.Value)
			{
				UpdateDevice(true);
			}
			else
			{
				UpdateDevice(false);
			}
		}
	#endregion Methods

		private void IconMirco_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the press handled on an already checked icon keeps a click from unchecking
			// it.
			if (this.IconMirco.IsChecked == true)
			{
				e.Handled = true;
			}
		}
		private void IconStereomix_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.IconStereomix.IsChecked == true)
			{
				e.Handled = true;
			}
		}


	}//..Class
}
