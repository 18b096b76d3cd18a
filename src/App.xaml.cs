/*
 * Drives the WPF application's startup and shutdown around a native MusicStudio interop layer. The
 * BeforeStartup handler returns false for an uninstall request or a native pre-startup error.
 * Otherwise it sets the log folder, registers language files, picks the current language and
 * initializes the native GUI. OnStartup then attaches the global log manager to the native side
 * and initializes app info, codecs and custom properties, and OnExit tears these down.
 */
using System;
using System.Linq;
using System.Windows;
using Common;

namespace AudioRecorderFree {
    public partial class App : Common.AshApplication {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set in the constructor; initLangs reads LanguagePath through it.
        /// </summary>
        public static App Instance;

        public bool DoUnInstall { get; set; }


        public App()
            : base(AshApplication.Features.Registry | AshApplication.Features.LogfileManagners) {

            BeforeStartup += new AshStartupEventHandler(App_BeforeStartup);

            DoUnInstall = false;
            Instance = this;
        }

        private bool App_BeforeStartup(object sender, StartupEventArgs e) {

            // Only the first argument is checked, and ToLower makes "-U" match too.
            if (e.Args.Count() > 0 && e.Args[0].ToLower().Equals("-u")) {
                this.DoUnInstall = true;
            }

                

            if (this.DoUnInstall) {
                System.Environment.ExitCode = 0;
                return false;
            }

            // A non-zero code is logged and stops the handler before any language setup.
            int ret = MusicStudio.Interop.MusicStudio.OnBeforeStartup();
            if (ret != 0) {
                log.Warning("BeforeStartup error: " + ret);
                return false;
            }
            App.Instance.LogFolderOverridePath = Ash_Inet.AshInetManager.GetLogPath();
             
            // Language domains must be registered before setCurrentLanguage, and Init_GUI reads
            // the CurrentLanguage it sets.
            initLangs();
            setCurrentLanguage();
           
            MusicStudio.Interop.MusicStudio.Init_GUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, false, Codeman.WindowsRegistryKey, Ash_Lang2.AshLangManager.CurrentLanguage.FullID.ToString());

     
            return true;
        }


        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            MusicStudio.Interop.MusicStudio.AddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());

            initDllMainApp();

            AppInfo.Init();
            AudioRecorderFree.Classes.CodecFactory.Init();
            AppInfo.PropertiesInfo.LoadCustomProperties();

            Ash_Lang2.AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;

        }
        protected override void OnExit(ExitEventArgs e) {
            AppInfo.ShutDown();

            // Detached before the log manager is disposed on the next line, and before DeInitAll.
            MusicStudio.Interop.MusicStudio.RemoveProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());

            Peru.LogManager.Instance.Dispose();

            MusicStudio.Interop.MusicStudio.DeInitAll();
            base.OnExit(e);
        }
        void AshLangManager_LanguageChanged(object sender, EventArgs e) {
            MusicStudio.Interop.MusicStudio.SetLanguageID(Ash_Lang2.AshLangManager.CurrentLanguage);
        }

        private void initDllMainApp() {
            App.log.Info("InitStartup");
            if (MusicStudio.Interop.MusicStudio.InitStartup() != 0) {
                // Any non-zero native result aborts OnStartup before AppInfo and codecs are
                // initialized.
                throw new System.Exception("error during InitStarttup");
            }
        }

        private void initLangs() {
            App.log.Info("initializing languages");

            // All four domains load from the same language folder.
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(Instance.LanguagePath).ToString(), "peru");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(Instance.LanguagePath).ToString(), "portal");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(Instance.LanguagePath).ToString(), "CommonCS");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(Instance.LanguagePath).ToString(), "AudioRecorderCS");
        }

        private void setCurrentLanguage() {
            // With no stored value the system language is used, and a stored empty string falls
            // back to "en-us".
            string strLangId = AppInfo.ValueStore.LoadString(Constants.Registry_LanguageId, LangID2.Interop.LanguageID.SystemLanguageID.FullID.ToString());
            if (strLangId.Length == 0) {
                strLangId = "en-us";
            }

            App.log.Info("setting the current language to " + strLangId);

            Ash_Lang2.AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(strLangId);
            // Pushed directly because the LanguageChanged handler is subscribed only later, in
            // OnStartup.
            MusicStudio.Interop.MusicStudio.SetLanguageID(Ash_Lang2.AshLangManager.CurrentLanguage);
        }
    }
}
