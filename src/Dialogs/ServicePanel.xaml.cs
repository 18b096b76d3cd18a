/*
 * Fills the service menu panel with buttons built from the Ash_Inet library and sends their clicks
 * back into it. Outside the designer, the constructor calls OnInitServiceMenu. That method adds
 * two fixed menu entries. If any of three channels is enabled, it then adds one button for each
 * update, upgrade or cross-offer message that has both text and a name. A manual update-check
 * entry is added last, and only when no update message exists. Icons come from application
 * resources, keyed by menu ID or message type. A click opens a web target or runs the menu ID or
 * message index, and shuts the app down when the result calls for it. A message click also marks
 * the message read in the shared AppInfo state.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;

using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Inet;
using AudioRecorderFree.Controls;
using AudioRecorderFree.Dialogs;
using AudioRecorderFree.Classes;

namespace AudioRecorderFree.Dialogs
{
  /// <summary>
  /// Interaction logic for ServicePanel.xaml
  /// </summary>
  public partial class ServicePanel : BaseSettingsPanel
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    /// <summary>
    /// This is computed once from a fresh DependencyObject, so the designer never reaches the
    /// native menu calls.
    /// </summary>
    public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    #region Init / Exit

    public ServicePanel()
    {
      this.InitializeComponent();
      if (!IsInDesignMode)
      {
        this.OnInitServiceMenu();
      }
    }

    #endregion

    public void OnInitServiceMenu()
    {
      int menuID = -1;
      IntPtr stringPtr = IntPtr.Zero;
      string menuText = string.Empty;
      ServiceMenuButton btn = null;
      menuID = (int)Ash_Inet2.AinetMenuID.MARKETPLACE;
      // The library returns a pointer to a wide string, which is copied into a managed string
      // before it is freed. The pointer must not be used after the free call.
      stringPtr = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsTextByMenuID(menuID);
      menuText = Marshal.PtrToStringUni(stringPtr);
      Ash_Inet2.ainet_FreeWideString(stringPtr);
      btn = new ServiceMenuButton(menuID, menuText, "", GetIconForMenuID(menuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(btn);
      // Fixed menu entries never show the news badge.
      btn.SetNewsCountCollapsed();
      menuID = (int)Ash_Inet2.AinetMenuID.MOREDOWNLOADS;
      stringPtr = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsTextByMenuID(menuID);
      menuText = Marshal.PtrToStringUni(stringPtr);
      Ash_Inet2.ainet_FreeWideString(stringPtr);
      btn = new ServiceMenuButton(menuID, menuText, "", GetIconForMenuID(menuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(btn);
      btn.SetNewsCountCollapsed();
      // Only the channel and message part is guarded here, so a failure while building the two
      // fixed entries reaches the constructor.
      try
      {
        if((AshInetManager.ChannelsGetEnabled("-updates-"))
          || (AshInetManager.ChannelsGetEnabled("-upgrades-"))
          || (AshInetManager.ChannelsGetEnabled("-cross-"))
          )
        {
          int nCount = AshInetManager.GetInAppMessageCount();
          var updateAvailable = false;
          // The loop index is stored in each message button, and a click later runs the message at
          // that same index.
          for (int i = 0; i < nCount; i++)
          {
            Ash_Inet2.InAppMessageType imType = AshInetManager.GetInAppMessageType(i);
            if (imType == Ash_Inet2.InAppMessageType.UPDATE)
            {
              // This flag is set before the text check, so an update message with empty text or
              // name adds no button but still suppresses the manual update-check entry.
              updateAvailable = true;
              var msgText = AshInetManager.GetInAppMessageText(i);
              var msgName = AshInetManager.GetInAppMessageName(i);
              if (msgText.Length > 0 && msgName.Length > 0)
              {
                btn = new ServiceMenuButton((int)imType, i, msgText, msgName, GetIconForInAppMessage(imType), ServiceInAppMessageButton_OnClick);
                this.ServiceMenuPanel.Children.Add(btn);
                // The badge stays visible only when the type is still listed in
                // AppInfo.InAppMessages, or when that list is null.
                if (AppInfo.InAppMessages != null && !AppInfo.InAppMessages.Contains(imType))
                {
                  btn.SetNewsCountCollapsed();
                }
              }
            }
            else if (imType == Ash_Inet2.InAppMessageType.UPGRADE)
            {
              var msgText = AshInetManager.GetInAppMessageText(i);
              var msgName = AshInetManager.GetInAppMessageName(i);
              if (msgText.Length > 0 && msgName.Length > 0)
              {
                btn = new ServiceMenuButton((int)imType, i, msgText, msgName, GetIconForInAppMessage(imType), ServiceInAppMessageButton_OnClick);
                this.ServiceMenuPanel.Children.Add(btn);
                if (AppInfo.InAppMessages != null && !AppInfo.InAppMessages.Contains(imType))
                {
                  btn.SetNewsCountCollapsed();
                }
              }
            }
            else if (imType == Ash_Inet2.InAppMessageType.CROSSOFFER)
            {
              var msgText = AshInetManager.GetInAppMessageText(i);
              var msgName = AshInetManager.GetInAppMessageName(i);
              if (msgText.Length > 0 && msgName.Length > 0)
              {
                btn = new ServiceMenuButton((int)imType, i, msgText, msgName, GetIconForInAppMessage(imType), ServiceInAppMessageButton_OnClick);
                this.ServiceMenuPanel.Children.Add(btn);
                if (AppInfo.InAppMessages != null && !AppInfo.InAppMessages.Contains(imType))
                {
                  btn.SetNewsCountCollapsed();
                }
              }
            }
          }
          if (!updateAvailable) // add manual update check button only when no update message is available!
          {
            menuID = (int)Ash_Inet2.AinetMenuID.UPDATE_MODULE;
            stringPtr = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsTextByMenuID(menuID);
            menuText = Marshal.PtrToStringUni(stringPtr);
            Ash_Inet2.ainet_FreeWideString(stringPtr);
            btn = new ServiceMenuButton(menuID, menuText, "", GetIconForMenuID(menuID), ServiceMenuButton_OnClick);
            this.ServiceMenuPanel.Children.Add(btn);
            btn.SetNewsCountCollapsed();
          }
        }
      }
      catch (Exception ex)
      {
        // Buttons added before the failure stay in the panel.
        log.Exception(ex);
      }
    }

    private ImageSource GetIconForMenuID(int id)
    {
      string iconRes = null;
      if (id == (int)Ash_Inet2.AinetMenuID.MARKETPLACE)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.Marketplace";
      }
      if (id == (int)Ash_Inet2.AinetMenuID.MOREDOWNLOADS)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.MoreDownloads";
      }
      if (id == (int)Ash_Inet2.AinetMenuID.UPDATE_MODULE)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.CheckUpdate";
      }
      // Any other menu ID leaves iconRes null, and the button gets no icon.
      if (iconRes != null && iconRes.Length > 0)
      {
        return (ImageSource)Application.Current.Resources[iconRes];
      }
      return null;
    }

    private ImageSource GetIconForInAppMessage(Ash_Inet2.InAppMessageType type)
    {
      string iconRes = null;
      if (type == Ash_Inet2.InAppMessageType.UPDATE)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.Update";
      }
      if (type == Ash_Inet2.InAppMessageType.UPGRADE)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.Upgrade";
      }
      if (type == Ash_Inet2.InAppMessageType.CROSSOFFER)
      {
        iconRes = "AudioRecorder.ServiceMenu.Icon.Crossoffer";
      }
      // Unknown message types get no icon.
      if (iconRes != null && iconRes.Length > 0)
      {
        return (ImageSource)Application.Current.Resources[iconRes];
      }
      return null;
    }

    // event handler for service menu buttons
    private void ServiceMenuButton_OnClick(object sender, RoutedEventArgs e)
    {
      var id = ((ServiceMenuButton)sender).AinetMenuID;
      // Every other menu ID, including marketplace and update check, is run through the helper.
      if (id == (int)Ash_Inet2.AinetMenuID.MOREDOWNLOADS)
      {
        AshInetManager.OpenWebTargetInBrowser2("moredownloads", "x-pos=service_menu");
      }
      else
      {
        Ash_Inet2.AinetResult result = AshInetHelper.ExecuteAshInetMenuID((Ash_Inet2.AinetMenuID)id);
        // Menu buttons shut down only on this result, whereas message buttons also shut down on a
        // silent-error restart.
        if (result == Ash_Inet2.AinetResult.RESULT_OK_SHUTDOWN_REQUIRED)
        {
          System.Windows.Application.Current.Shutdown();
        }
      }
    }

    // event handler for in-app message buttons
    private void ServiceInAppMessageButton_OnClick(object sender, RoutedEventArgs e)
    {
      var button = (ServiceMenuButton)sender;
      // The badge and the global counters are updated before the message is executed, so the
      // update happens even when the result closes the app. A message whose badge is already
      // collapsed was read before and counts down no further.
      bool bUnread = button.NewsCountVisibility == Visibility.Visible;
      button.SetNewsCountCollapsed();
      if (bUnread)
      {
        AppInfo.InAppMessageCount--;
        AppInfo.MainWindow.SetInAppMessageCount(AppInfo.InAppMessageCount);
      }
      if (AppInfo.InAppMessages != null)
      {
        // This removes the whole type, so when the panel is built again every message of this type
        // starts with its badge collapsed. Other buttons of the same type in the current panel
        // keep their badges.
        AppInfo.InAppMessages.Remove((Ash_Inet2.InAppMessageType)button.InAppMessageType);
      }

      // This runs the index captured when the panel was built, not a fresh lookup.
      Ash_Inet2.AinetResult result = AshInetHelper.ExecuteAshInetInAppMessageIndex(button.IndexOfMessage);
      if (result == Ash_Inet2.AinetResult.RESULT_OK_SHUTDOWN_REQUIRED || result == Ash_Inet2.AinetResult.RESULT_SILENT_ERROR_RESTART)
      {
        System.Windows.Application.Current.Shutdown();
      }
    }
  }
}
