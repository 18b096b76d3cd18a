/*
 * Registers keyboard shortcuts for a user control with the nearest ancestor
 * ChromelessShortCutWindow, and gets them back through doExecuteShortCut. Subclasses add their
 * gestures in doInitShortCuts using AddShortCut. InitShortCuts runs that only once, until
 * RemoveShortCuts clears the registration flag and allows it to run again. While no parent window
 * is known, the ancestor lookup is retried on each call that needs it.
 */
using AudioRecorderFree.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AudioRecorderFree.Classes;
using Common;

namespace AudioRecorderFree.Controls
{
    public class ShortcutUserControl : UserControl
	{
        /// <summary>
        /// True after doInitShortCuts has run, so repeated InitShortCuts calls do not register the
        /// same shortcuts twice.
        /// </summary>
        private bool m_bShortCutsRegistered;

        public ShortcutUserControl()
		{
            ParentWindow = Utils.FindAncestor<ChromelessShortCutWindow>(this, false);
            m_bShortCutsRegistered = false;
        }

		~ShortcutUserControl()
		{
			RemoveShortCuts();
			ParentWindow = null;
            m_bShortCutsRegistered = false;
        }

		#region PUBLIC INTERFACE

        /// <summary>
        /// PQrent chromeless window
        /// </summary>
		public ChromelessShortCutWindow ParentWindow
		{
			get;
			set;
		}

        /// <summary>
        /// Initialize Keyboard shortcuts
        /// </summary>
        public void InitShortCuts()
        {
            // Any ancestor not found at construction is looked up again here.
            if (ParentWindow == null)
                ParentWindow = Utils.FindAncestor<ChromelessShortCutWindow>(this, false);
            if (m_bShortCutsRegistered)
                return;

            // The flag is set even when AddShortCut found no window.
            doInitShortCuts();

            m_bShortCutsRegistered = true;
        }

        protected virtual void doInitShortCuts()
        {
        }

        /// <summary>
        /// REmove keyboard shortcuts
        /// </summary>
        public void RemoveShortCuts()
        {
            // Clears the flag even when there is no window, so a later InitShortCuts registers
            // again.
            ChromelessShortCutWindow window = ParentWindow;
            if (window != null)
                window.RemoveShortCutsOfObject(this);
            m_bShortCutsRegistered = false;
        }
        #endregion

        #region KEYBOARD SHORTCUTS

        /// <summary>
        /// Returns false for a null gesture, an empty command or no window; otherwise it returns
        /// the window's result. The handler is bound to doExecuteShortCut, so a subclass override
        /// receives the command string.
        /// </summary>
        protected bool AddShortCut(KeyGesture Gesture, string sCommand)
        {
            if (Gesture == null || string.IsNullOrEmpty(sCommand))
                return false;
            if (ParentWindow == null)
                ParentWindow = Utils.FindAncestor<ChromelessShortCutWindow>(this, false);
            ChromelessShortCutWindow window = ParentWindow;
            if (window == null)
                return false;
            return window.AddShortCut(this, Gesture, sCommand, new ChromelessShortCutWindow.ShortCutHandler(doExecuteShortCut));
        }

        /// <summary>
        /// Asks the window whether the command is registered; with no window known this is false.
        /// </summary>
        protected bool isRegisteredShortCutCommand(string sCommand)
        {
            ChromelessShortCutWindow window = ParentWindow;
            if (window == null)
                return false;
            return window.IsRegisteredShortCut(sCommand);
        }


        /// <summary>
        /// Execute a key short cut
        /// </summary>
        /// <param name="sCommand">comanmd string as registered by AddShortCut</param>
        protected virtual bool doExecuteShortCut(string sCommand)
        {
			// no base implementation
			return false;
        }
        #endregion
    }
}
