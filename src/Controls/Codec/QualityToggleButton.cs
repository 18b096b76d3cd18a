using AudioRecorderFree.Interfaces;
using AudioRecorderFree.Types;
using System.ComponentModel;
using System.Windows;

namespace AudioRecorderFree.Controls.Codec
{
    /// <summary>
    /// A toggle button used for checking/selecting audio quality.
    /// </summary>
    public class QualityToggleButton : LockedToggleButton
    {
        /// <summary>
        /// Quality starts as CUSTOM and binds two-way by default. Every change runs
        /// OnQualityChanged, which sets the button's label.
        /// </summary>
        public static readonly DependencyProperty QualityProperty = DependencyProperty.Register(nameof(Quality),
            typeof(Quality), typeof(QualityToggleButton), new FrameworkPropertyMetadata(Quality.CUSTOM, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnQualityChanged));
        /// <summary>
        /// SampleRate defaults to -1, so a button whose SampleRate is never set matches no codec
        /// that has a real sample rate.
        /// </summary>
        public static readonly DependencyProperty SampleRateProperty = DependencyProperty.Register(nameof(SampleRate),
            typeof(int), typeof(QualityToggleButton), new PropertyMetadata(-1));
        public static readonly DependencyProperty KBitRateNominalProperty = DependencyProperty.Register(nameof(KBitRateNominal),
            typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register(nameof(Channels),
            typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty BytesPerSampleProperty = DependencyProperty.Register(nameof(BytesPerSample),
            typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty AudioQualityProperty = DependencyProperty.Register(nameof(AudioQuality),
            typeof(double), typeof(QualityToggleButton), new PropertyMetadata((double)0));

        /// <summary>
        /// Checks whether the passed codec settings correspond to the quality values on this toggle item.
        /// </summary>
        /// <param name="codec">The codec to compare.</param>
        /// <returns></returns>
        public bool IsQuality(ICodec codec)
        {
            // A null codec never matches a preset.
            if (codec == null)
                return false;
            // All five values must match exactly. A single difference means the codec is not at
            // this preset.
            if (codec.SampleRate != this.SampleRate)
                return false;
            if (codec.KBitRateNominal != this.KBitRateNominal)
                return false;
            if (codec.Channels != this.Channels)
                return false;
            if (codec.BytesPerSample != this.BytesPerSample)
                return false;
            // This is an exact double comparison, so a preset's AudioQuality must equal the
            // codec's value bit for bit. Codecs whose getter always returns 0 match only a preset
            // of 0.
            if (codec.AudioQuality != this.AudioQuality)
                return false;
            return true;
        }

        /// <summary>
        /// This is a callback that is invoked when the value of the <code>Quality</code> property is changed.
        /// <br/>It changes the text of this toggle button based on the new value.
        /// </summary>
        /// <param name="d">The causing dependency object.</param>
        /// <param name="e">The event arguments of the event.</param>
        public static void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QualityToggleButton obj = (QualityToggleButton)d;
            obj.Quality = (Quality)e.NewValue;
            // A Quality value with no case here leaves the previous Content in place.
            switch (obj.Quality)
            {
                case Quality.MEDIUM:
                    // Each label is looked up by its translation key, and the English text is
                    // passed alongside it.
                    obj.Content = Ash_Lang2.Interop.Lang._("AudioRecorder.controls.codec.qualitycontrol.values.MediumQuality", "Medium");
                    break;
                case Quality.GOOD:
                    obj.Content = Ash_Lang2.Interop.Lang._("AudioRecorder.controls.codec.qualitycontrol.values.good", "Good");
                    break;
                case Quality.CD:
                    obj.Content = Ash_Lang2.Interop.Lang._("AudioRecorder.controls.codec.qualitycontrol.values.cd", "CD");
                    break;
                case Quality.HQ:
                    obj.Content = Ash_Lang2.Interop.Lang._("AudioRecorder.controls.codec.qualitycontrol.values.HighQuality", "High Quality");
                    break;
                case Quality.CUSTOM:
                    obj.Content = Ash_Lang2.Interop.Lang._("AudioRecorder.controls.codec.qualitycontrol.values.custom", "Custom");
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the quality (and title text) of the control.
        /// </summary>
        [Category("Appearance"), Description("Gets or sets the quality (and title text) of the control.")]
        public Quality Quality
        {
            get { return (Quality)GetValue(QualityProperty); }
            set { SetValue(QualityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fixed sample rate of the codec that corresponds to this level.
        /// </summary>
        public int SampleRate
        {
            get { return (int)GetValue(SampleRateProperty); }
            set { SetValue(SampleRateProperty, value); }
        }

        public int Channels
        {
            get { return (int)GetValue(ChannelsProperty); }
            set { SetValue(ChannelsProperty, value); }
        }

        public int BytesPerSample
        {
            get { return (int)GetValue(BytesPerSampleProperty); }
            set { SetValue(BytesPerSampleProperty, value); }
        }

        /// <summary>
        /// Defaults to 0, which matches codecs whose AudioQuality always reads 0.
        /// </summary>
        public double AudioQuality
        {
            get { return (double)GetValue(AudioQualityProperty); }
            set { SetValue(AudioQualityProperty, value); }
        }


        public int KBitRateNominal
        {
            get { return (int)GetValue(KBitRateNominalProperty); }
            set { SetValue(KBitRateNominalProperty, value); }
        }

    }
}
