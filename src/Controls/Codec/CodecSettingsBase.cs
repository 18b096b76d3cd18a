/*
 * Keeps a group of quality toggle buttons and a codec's audio settings in step, both ways. Setting
 * Codec makes it the DataContext and, while the control is visible, subscribes to the codec's
 * change notifications; hiding unsubscribes, and showing resubscribes and resyncs. A codec change
 * asks the subclass override DoUpdateQualityCheckedStates which button matches, then unchecks the
 * previous one. A button click copies that button's five settings into the codec. While either
 * direction runs, m_bDoUpdateQualityButtons is false, so the other direction does not react to it.
 */
using AudioRecorderFree.Interfaces;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace AudioRecorderFree.Controls.Codec
{
    public class CodecSettingsBase : UserControl
    {
        private Interfaces.ICodec m_codec;
        protected QualityToggleButton m_checkedButton;
        /// <summary>
        /// Cleared while a sync is in progress; a click seen then is only recorded, and a codec
        /// notification seen then is ignored.
        /// </summary>
        protected bool m_bDoUpdateQualityButtons = true;
        #region LIFE CYCLE
        public CodecSettingsBase()
        {
        }
        #endregion
        #region OVERRIDES
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            string sName = e.Property.Name;
            if (sName == "IsVisible")
            {
                if ((bool)e.NewValue)
                {
                    if(m_codec != null && (m_codec is INotifyPropertyChanged))
                    {
                        // Subscribing only while visible means a hidden control keeps no handler
                        // on the codec.
                        m_codecChangedHandler = new PropertyChangedEventHandler(CodecSettings_PropertyChanged);
                        (m_codec as INotifyPropertyChanged).PropertyChanged += m_codecChangedHandler;
                    }
                    // Changes made while hidden were not seen, so the buttons follow the codec now.
                    UpdateQualityCheckedStates();
                }
                else if (m_codec != null && (m_codec is INotifyPropertyChanged) && m_codecChangedHandler != null)
                {
                    (m_codec as INotifyPropertyChanged).PropertyChanged -= m_codecChangedHandler;
                    m_codecChangedHandler = null;
                }
            }
        }
        #endregion
        #region PUBLIC INTERFACE

        public Interfaces.ICodec Codec
        {
            get { return m_codec; }
            set 
            {
                if (m_codec == value)
                    return;
                #region unsubscribe
                // The old codec is unsubscribed only if a handler was attached; the field is reset
                // either way.
                if (m_codec != null && (m_codec is INotifyPropertyChanged) && m_codecChangedHandler != null)
                {
                    (m_codec as INotifyPropertyChanged).PropertyChanged -= m_codecChangedHandler;
                }
                m_codecChangedHandler = null;
                #endregion
                m_codec = value;
                this.DataContext = m_codec;
                #region (re-) subscribe
                // When hidden, subscription waits until the control is shown again.
                if (this.IsVisible && (m_codec != null) && (m_codec is INotifyPropertyChanged))
                {
                    m_codecChangedHandler = new PropertyChangedEventHandler(CodecSettings_PropertyChanged);
                    (m_codec as INotifyPropertyChanged).PropertyChanged += m_codecChangedHandler;
                }
                #endregion
                UpdateQualityCheckedStates();
            }
        }
        #endregion

        private void CodecSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_bDoUpdateQualityButtons)
                UpdateQualityCheckedStates();
        }
        /// <summary>
        /// Non-null exactly while this control is subscribed to m_codec, so the visibility and
        /// Codec paths never detach twice.
        /// </summary>
        PropertyChangedEventHandler m_codecChangedHandler; 

        /// <summary>
        /// update quality settings button accordingly
        /// </summary>
        private void UpdateQualityCheckedStates()
        {
            if (m_codec == null)
                return;
            // The flag is cleared so that clicks raised while the override runs only record the
            // button and do not write back to the codec.
            m_bDoUpdateQualityButtons = false;
            QualityToggleButton newChecked = DoUpdateQualityCheckedStates();
            // Example: if A was checked and the override returns B, A is unchecked and B recorded;
            // if it returns null, A is unchecked and nothing is recorded.
            if (m_checkedButton != newChecked)
            {
                if (m_checkedButton != null)
                    m_checkedButton.IsChecked = false;
                m_checkedButton = newChecked;
            }
            m_bDoUpdateQualityButtons = true;
        }

        /// <summary>
        /// Subclasses return the button whose settings match the codec, or null; the base returns
        /// null, so any checked button is cleared.
        /// </summary>
        protected virtual QualityToggleButton DoUpdateQualityCheckedStates()
        {
            return null;
        }

        protected void QualityButton_Clicked(object sender, RoutedEventArgs e)
        {
            QualityToggleButton button = sender as QualityToggleButton;
            if (button == null)
                return;
            // Keeps at most one button checked, like a radio group.
            if (m_checkedButton != null && (m_checkedButton != button))
                m_checkedButton.IsChecked = false;
            m_checkedButton = button;

            // During a resync the click only tracks the selection.
            if (!m_bDoUpdateQualityButtons)
                return;
            // update Codecs settings to reflect new quality change
            m_bDoUpdateQualityButtons = false;
            m_codec.SampleRate = button.SampleRate;
            m_codec.KBitRateNominal = button.KBitRateNominal;
            m_codec.Channels = button.Channels;
            m_codec.BytesPerSample = button.BytesPerSample;
            m_codec.AudioQuality = button.AudioQuality;
            m_bDoUpdateQualityButtons = true;
        }
    }
}
