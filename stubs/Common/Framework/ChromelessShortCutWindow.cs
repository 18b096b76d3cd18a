// Stand-in for the proprietary Common framework's ChromelessShortCutWindow: a window without the
// system frame (after Init) that runs a table of keyboard shortcuts from key presses, moves by
// dragging, and keeps itself on the work area.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Common
{
    public class ChromelessShortCutWindow : Window
    {
        public delegate bool ShortCutHandler(string sCommand);

        private class ShortCut
        {
            public object Owner;
            public KeyGesture Gesture;
            public string Command;
            public ShortCutHandler Handler;
        }

        private readonly List<ShortCut> m_shortCuts = new List<ShortCut>();

        public ChromelessShortCutWindow()
        {
            Moveable = true;
        }

        /// <summary>
        /// Takes the system frame away; the window draws its own title buttons.
        /// </summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
        }

        #region window state
        public bool Maximized
        {
            get { return WindowState == WindowState.Maximized; }
            set { WindowState = value ? WindowState.Maximized : WindowState.Normal; }
        }

        public bool Minimized
        {
            set { WindowState = value ? WindowState.Minimized : WindowState.Normal; }
        }

        public bool Resizable
        {
            set { ResizeMode = value ? ResizeMode.CanResize : ResizeMode.NoResize; }
        }

        /// <summary>
        /// When true, pressing the left button on a free part of the window drags it.
        /// </summary>
        public bool Moveable { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Moveable && !e.Handled && e.ButtonState == MouseButtonState.Pressed && WindowState == WindowState.Normal)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The callers set the window's Width and Height first.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = parent.Left + (parent.ActualWidth - Width) / 2;
            Top = parent.Top + (parent.ActualHeight - Height) / 2;
        }

        /// <summary>
        /// Shrinks the rectangle to fit the work area and moves it onto it (the program always
        /// passes bFitSize true).
        /// </summary>
        protected void correctWindowCoordinates(ref int x, ref int y, ref int width, ref int height, bool bFitSize)
        {
            Rect area = SystemParameters.WorkArea;
            width = Math.Min(width, (int)area.Width);
            height = Math.Min(height, (int)area.Height);
            x = (int)Math.Max(area.Left, Math.Min(x, area.Right - width));
            y = (int)Math.Max(area.Top, Math.Min(y, area.Bottom - height));
        }
        #endregion

        #region shortcuts
        /// <summary>
        /// Registers a shortcut of the window itself; it runs doExecuteShortCut.
        /// </summary>
        protected virtual bool AddShortCut(KeyGesture gesture, string sCommand)
        {
            return AddShortCut(this, gesture, sCommand, null);
        }

        /// <summary>
        /// Registers a shortcut for owner; handler runs it, or doExecuteShortCut when handler is
        /// null.
        /// </summary>
        public bool AddShortCut(object owner, KeyGesture gesture, string sCommand, ShortCutHandler handler)
        {
            m_shortCuts.Add(new ShortCut { Owner = owner, Gesture = gesture, Command = sCommand, Handler = handler });
            return true;
        }

        public void RemoveShortCutsOfObject(object owner)
        {
            m_shortCuts.RemoveAll(shortCut => shortCut.Owner == owner);
        }

        public void RemoveAllShortCuts()
        {
            m_shortCuts.Clear();
        }

        public bool IsRegisteredShortCut(string sCommand)
        {
            return m_shortCuts.Exists(shortCut => shortCut.Command == sCommand);
        }

        protected virtual bool doExecuteShortCut(string sCommand)
        {
            return false;
        }

        /// <summary>
        /// Keys that no control took run the matching shortcuts, the latest registered first,
        /// until one reports it handled the key. Keys typed into a text box are left to it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.OriginalSource is TextBoxBase)
                return;
            ShortCut[] shortCuts = m_shortCuts.ToArray();
            for (int i = shortCuts.Length - 1; i >= 0; i--)
            {
                ShortCut shortCut = shortCuts[i];
                if (!shortCut.Gesture.Matches(null, e))
                    continue;
                bool bDone = shortCut.Handler != null ? shortCut.Handler(shortCut.Command) : doExecuteShortCut(shortCut.Command);
                if (bDone)
                {
                    e.Handled = true;
                    return;
                }
            }
        }
        #endregion
    }
}
