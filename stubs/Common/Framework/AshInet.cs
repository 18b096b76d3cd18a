// Stand-in for the proprietary online services library (Ash_Inet: update checks, in-app messages,
// service menus, problem reports). No network is used: there are no messages, the update channels
// are on, the checks pass, and menu actions, web targets and problem reports are only logged.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Ash_Inet
{
    public class Ash_Inet2
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private static readonly List<string> s_problemReportFiles = new List<string>();

        public enum AinetMenuType { AINET_MENUTYPE_PELMEREL, AINET_MENUTYPE_HELP }

        public enum InAppMessageType { UPDATE, UPGRADE, CROSSOFFER }

        public enum AinetMenuID { MARKETPLACE, MOREDOWNLOADS, UPDATE_MODULE }

        public enum AinetResult { RESULT_OK, RESULT_OK_SHUTDOWN_REQUIRED, RESULT_SILENT_ERROR_RESTART }

        public static void ainet_ProblemReportClearFiles()
        {
            s_problemReportFiles.Clear();
        }

        public static void ainet_ProblemReportAddFile(string path)
        {
            s_problemReportFiles.Add(path);
        }

        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
            log.Info("problem report not sent (no online service); its files: " + string.Join(", ", s_problemReportFiles));
        }

        /// <summary>
        /// The menu's label as a UTF-16 string in unmanaged memory; free it with ainet_FreeWideString.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId)
        {
            return Marshal.StringToHGlobalUni(MenuText((AinetMenuID)menuId));
        }

        public static void ainet_FreeWideString(IntPtr text)
        {
            Marshal.FreeHGlobal(text);
        }

        internal static string MenuText(AinetMenuID menuId)
        {
            switch (menuId)
            {
                case AinetMenuID.MARKETPLACE: return "Marketplace";
                case AinetMenuID.MOREDOWNLOADS: return "More downloads";
                case AinetMenuID.UPDATE_MODULE: return "Check for updates";
                default: return menuId.ToString();
            }
        }
    }

    public static class AshInetManager
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The folder the log files are written to.
        /// </summary>
        public static string GetLogPath()
        {
            return LogfileManager.Instance.LogFolder;
        }

        public static int GetInAppMessageCount()
        {
            return 0;
        }

        public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index)
        {
            throw new ArgumentOutOfRangeException("index", "there are no in-app messages");
        }

        public static string GetInAppMessageText(int index)
        {
            throw new ArgumentOutOfRangeException("index", "there are no in-app messages");
        }

        public static string GetInAppMessageName(int index)
        {
            throw new ArgumentOutOfRangeException("index", "there are no in-app messages");
        }

        /// <summary>
        /// Nothing to check without the online service, so the program may go on.
        /// </summary>
        public static bool StartAllChecks(IntPtr hwnd)
        {
            log.Info("online checks: none to run");
            return true;
        }

        public static void SetProductLang(string fullId)
        {
            log.Info("product language: " + fullId);
        }

        /// <summary>
        /// A fresh installation has its update channels on.
        /// </summary>
        public static bool ChannelsGetEnabled(string channel)
        {
            return true;
        }

        public static void OpenWebTargetInBrowser2(string target, string query)
        {
            log.Info("web target not opened (no online service): " + target + "?" + query);
        }
    }

    public static class AshInetHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Adds the entries of that menu; choosing one runs ExecuteAshInetMenuID.
        /// </summary>
        public static void CreateAshInetMenu(ContextMenu menu, Ash_Inet2.AinetMenuType menuType)
        {
            Ash_Inet2.AinetMenuID[] menuIds = menuType == Ash_Inet2.AinetMenuType.AINET_MENUTYPE_HELP
                ? new[] { Ash_Inet2.AinetMenuID.UPDATE_MODULE }
                : new[] { Ash_Inet2.AinetMenuID.MARKETPLACE, Ash_Inet2.AinetMenuID.MOREDOWNLOADS };
            foreach (Ash_Inet2.AinetMenuID menuId in menuIds)
            {
                MenuItem item = new MenuItem();
                item.Header = Ash_Inet2.MenuText(menuId);
                item.Click += (sender, e) => ExecuteAshInetMenuID(menuId);
                menu.Items.Add(item);
            }
        }

        public static Ash_Inet2.AinetResult ExecuteAshInetMenuID(Ash_Inet2.AinetMenuID menuId)
        {
            log.Info("service menu not run (no online service): " + menuId);
            return Ash_Inet2.AinetResult.RESULT_OK;
        }

        public static Ash_Inet2.AinetResult ExecuteAshInetInAppMessageIndex(int index)
        {
            throw new ArgumentOutOfRangeException("index", "there are no in-app messages");
        }
    }
}
