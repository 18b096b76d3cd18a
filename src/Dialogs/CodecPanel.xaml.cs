/*
 * Builds the codec picker of a settings dialog: one toggle button per codec from CodecFactory,
 * with the selected codec's settings page shown in the CodecSettings frame. The constructor loads
 * each codec's stored settings, reuses the XAML button named after the codec or creates a styled
 * one, binds the codec as the button's DataContext and checks the button whose codec ID matches
 * the persisted SelectedCodecId. A click makes the clicked codec current, saves its ID and starts
 * a fade-out, after which the frame navigates to that codec's settings page and fades back in.
 * When that navigation completes, the loaded page receives the selected codec.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Controls.Codec;
using AudioRecorderFree.Interfaces;
using AudioRecorderFree.Types;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace AudioRecorderFree.Dialogs
{
    public partial class CodecPanel : BaseSettingsPanel
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Evaluated once per process; when true, the constructor skips all work that needs the
        /// running application, so the designer shows only the XAML.
        /// </summary>
        public static readonly Boolean IsInDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());

        private LoadCompletedEventHandler m_onSettingsPageLoadedCallback = null;
        private ToggleButton selectedButton = null;

        /// <summary>
        /// When true, the constructor keeps a button only for forcedSingleCodec; every other
        /// codec's button is removed and that codec is skipped.
        /// </summary>
        private bool m_bForcedToSingleCodec = false;

        public CodecPanel()
        {
            this.InitializeComponent();

            if (!CodecPanel.IsInDesignMode)
            {
                // Runs before the codec loop, so buttons for disabled formats are already
                // collapsed; the loop still binds them but never changes their visibility.
                checkFeaturesSupported();

                ICodec forcedSingleCodec = null;

                // cache these
                String codecSettingsPath = Constants.Registry_Codec_Settings;
                String selectedCodecId = AppInfo.PropertiesInfo.SelectedCodecId;

                // A forced single codec is only allowed together with device formats; the
                // constructor throws otherwise.
                if ((m_bForcedToSingleCodec == true) && (AppInfo.Features.EnableDeviceFormats == false))
                {
                    throw new ArgumentException("Device formats not allowed, while page is forced to select one!");
                }

                int cnt = CodecFactory.Codecs.Count;
                for (int i = 0; i < cnt; i++)
                {
                    ICodec codec = CodecFactory.Codecs[i];
                    // The template path gets the codec's ID in place of %CODECID%, so each codec
                    // reads its own settings key.
                    codec.Load( codecSettingsPath.Replace("%CODECID%", codec.ID) );
 
                    ToggleButton codecButton = GetAvailableCodecButton(this.CodecStackPanel, codec.Name);
                    // Removing the button from the panel as well as skipping the codec keeps a
                    // XAML-declared button for an excluded codec from showing unbound.
                    if ((m_bForcedToSingleCodec == true) && (forcedSingleCodec != codec))
                    {
                        if (codecButton != null)
                        {
                            this.CodecStackPanel.Children.Remove(codecButton);
                        }

                        continue;
                    }

                    if (codecButton == null)
                    {
                        codecButton = CreateNewCodecButton(codec.Name);
                        this.CodecStackPanel.Children.Add(codecButton);
                    }

                    // set the datacontext property to the button to access the codec and its properties
                    codecButton.DataContext = codec;

                    // check if button has to be checked
                    if (selectedCodecId == codec.ID)
                    {
                        // Only the codec whose ID equals the stored ID is checked; if none
                        // matches, no button is selected and no settings page is loaded at
                        // startup.
                        codecButton.IsChecked = true;
                        this.selectedButton = codecButton;
                    }
                    else
                    {
                        codecButton.IsChecked = false;
                    }
                }

                // register for navigate complete to bind to codesettings usercontrol
                m_onSettingsPageLoadedCallback = new LoadCompletedEventHandler(NavigationService_LoadCompleted);
                // Subscribed before the first navigation below, so the initial settings page also
                // gets its codec when it finishes loading.
                this.CodecSettings.NavigationService.LoadCompleted += m_onSettingsPageLoadedCallback;

                // select codec preview
                if (this.selectedButton != null)
                {
                    ISelectedCodec selCodec = AppInfo.PropertiesInfo;
                    if (selCodec != null)
                    {
                        ICodec codec = this.selectedButton.DataContext as ICodec;
                        // Setting the shared selected codec before navigating means the settings
                        // page can also find it through AppInfo.PropertiesInfo.Codec.
                        selCodec.Codec = codec;

                        // load settings page
                        NavigateToCodecSettingsPage(codec.SettingsPage);
                    }
                }

                this.Unloaded += CodecPanel_Unloaded;
            }
        }

        private void CodecPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // remove event handler from 'navigate complete' to bind to codesettings usercontrol 
            if ((this.m_onSettingsPageLoadedCallback != null) && (this.CodecSettings != null))
            {
                // The panel is unloaded with its window, so no later navigation needs a codec.
                this.CodecSettings.NavigationService.LoadCompleted -= this.m_onSettingsPageLoadedCallback;
            }
            // Clearing the field makes any later run of this handler skip the unsubscription.
            this.m_onSettingsPageLoadedCallback = null;
        }
        private void checkFeaturesSupported()
        {
            if (!AppInfo.Features.EnableMp3Support)
            {
                this.CodecButton_MP3.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableWmaSupport)
            {
                this.CodecButton_WMA.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableOggSupport)
            {
                this.CodecButton_OGG.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableWavSupport)
            {
                this.CodecButton_WAV.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableFlacSupport)
            {
                this.CodecButton_FLAC.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableOpusSupport)
            {
                this.CodecButton_OPUS.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableApeSupport)
            {
                this.CodecButton_APE.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// searches for already existing toggle buttons for this new codec
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="codecName"></param>
        /// <returns></returns>
        private ToggleButton GetAvailableCodecButton(FrameworkElement parentPanel, String codecName)
        {
            // Looks the name up in the panel's XAML name scope, e.g. codec name "MP3" gives
            // "CodecButton_MP3", which is one of the predeclared buttons; a codec without such a
            // name returns null and gets a button created for it.
            ToggleButton button = parentPanel.FindName("CodecButton_" + codecName) as ToggleButton;
            if (button != null)
            {
                return button;
            }

            return null;
        }

        /// <summary>
        /// Creates a new toggle button for new codec.
        /// </summary>
        /// <returns></returns>
        private ToggleButton CreateNewCodecButton(String codecName)
        {
            ToggleButton button = new ToggleButton();

            // set style
            string buttonStyle = String.Format("Audiorecorder.Style.Buttons.{0}", codecName);
            // The key is built from the codec name, e.g. "Audiorecorder.Style.Buttons.MP3"; a key
            // missing from the application resources yields null, which leaves the button with its
            // default style.
            button.Style = System.Windows.Application.Current.Resources[buttonStyle] as Style;

            // remove content initially
            button.Content = null;

            // add global click event
            button.Click += new RoutedEventHandler(button_Click);

            return button;
        }

        /// <summary>
        /// Invokes if one of the toggle buttons was clicking
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The panel stays disabled while the handler runs, so the buttons take no further
            // input until the selection has been applied.
            this.CodecStackPanel.IsEnabled = false;

            ISelectedCodec selCodec = AppInfo.PropertiesInfo;
            if (selCodec != null)
            {
                // click needs at least one button checked. no none choice
                ToggleButton buttonClicked = sender as ToggleButton;
                // A click on an already checked ToggleButton unchecks it; checking it again here
                // keeps exactly one codec selected at all times.
                if ((buttonClicked.IsChecked == null) || (buttonClicked.IsChecked == false))
                {
                    buttonClicked.IsChecked = true;
                }

                // get codec object
                ICodec codec = buttonClicked.DataContext as ICodec;
                // Clicking the button of the codec that is already current changes nothing and
                // starts no navigation.
                if (codec != selCodec.Codec)
                {
                    // set new codec
                    selCodec.Codec = codec;

                    // check/uncheck buttons
                    if ((this.selectedButton != null) && (this.selectedButton != buttonClicked))
                    {
                        // Unchecking the previous button by hand gives radio-button behaviour
                        // across buttons that were either declared in XAML or created at runtime.
                        this.selectedButton.IsChecked = false;
                    }

                    // save selected button
                    this.selectedButton = buttonClicked;

                    // save state
                    AppInfo.PropertiesInfo.SelectedCodecId = codec.ID;

                    // load settings page
                    NavigateToCodecSettingsPage(codec.SettingsPage);
                }
            }
            else
            {
                throw new Exception("ISelectedCodec not found");
            }

            this.CodecStackPanel.IsEnabled = true;
        }

        private void NavigateToCodecSettingsPage(String codecSettingsPage)
        {
            // The shared storyboard is cloned so that each navigation attaches its Completed
            // handler to a fresh copy instead of accumulating handlers on the resource.
            Storyboard fadeOut = ((Storyboard)this.Resources["SettingsFadeOut"]).Clone();

            if ((codecSettingsPage == null) || (codecSettingsPage.Length < 1))
            {
                // With no settings page the frame is cleared and no fade-in is started;
                // LoadCompleted then returns early because the URI is null.
                fadeOut.Completed += (s2, e2) =>
                {
                    this.CodecSettings.Navigate(null);
                };
            }
            else
            {
                fadeOut.Completed += (s2, e2) =>
                {
                    this.CodecSettings.Navigate(new Uri(codecSettingsPage, UriKind.RelativeOrAbsolute));

                    this.BeginStoryboard((Storyboard)this.Resources["SettingsFadeIn"]);
                };
            }
            // Navigation happens only when the fade-out completes, so the old page is hidden
            // before the new one replaces it.
            this.BeginStoryboard(fadeOut);
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Skips navigations that carry no page, such as the clear done with a null target.
            if ((e.Content == null) || (e.Uri == null))
            {
                return;
            }

            ICodec codec = null;
            // The checked button is preferred; the globally selected codec is the fallback when no
            // button has been selected.
            if (this.selectedButton != null)
            {
                codec = this.selectedButton.DataContext as ICodec;
            }
            else
            {
                codec = AppInfo.PropertiesInfo.Codec;
            }

            if (codec == null)
            {
                // Every page loaded into the frame must derive from CodecSettingsBase, otherwise
                // the cast throws, and it receives the codec only after loading has finished.
                throw new Exception("no codec");
            }

            // set selected codec
            ((CodecSettingsBase)e.Content).Codec = codec;
        }
    }
}
