/*
 * Keeps an integer channel count in step with mono and stereo radio buttons in both directions: a
 * property change checks a button, and a checked button writes its Tag number back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AudioRecorderFree.Controls.Codec
{
    /// <summary>
    /// Interaction logic for ChannelRadioControl.xaml
    /// </summary>
    public partial class ChannelRadioControl : UserControl
    {

        /// <summary>
        /// Defaults to -1 and binds two-way, so button clicks reach the bound source.
        /// </summary>
        public static readonly DependencyProperty ChannelsProperty =
    DependencyProperty.Register("Channels", typeof(int), typeof(ChannelRadioControl),
        new FrameworkPropertyMetadata(-1,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChannelsChanged));

        public ChannelRadioControl()
        {
            InitializeComponent();
        }

        /// <summary>ChannelsProperty - property changed</summary>
        public static void OnChannelsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var me = (ChannelRadioControl)d;
            // Bindings bypass the CLR setter, so this reroutes through it to update the buttons;
            // setting an unchanged value raises no new change, so it does not loop.
            me.Channels = (int)e.NewValue;
        }

        [Description("Gets or sets the selected number of channels."),
        Category("Appearance")]
        public int Channels
        {
            get
            {
                return (int)GetValue(ChannelsProperty);
            }
            set
            {
                SetValue(ChannelsProperty, value);
                // Only 1 selects mono; any other value, including the default -1, selects stereo.
                if (value == 1)
                    ChannelsMono.IsChecked = true;
                else
                    ChannelsStereo.IsChecked = true;
            }
        }

        private void Channel_Checked(object sender, RoutedEventArgs e)
        {
            int val = int.Parse((sender as RadioButton).Tag.ToString());
            // Skips rewriting a value the setter already set.
            if (Channels != val)
                Channels = val;
        }

    }
}
