/*
 * Holds the shared application state for the Synergy app: server and user info, startup and chat
 * flags, theme choice and the admin-controlled main menu. Setting ServerInfo also updates
 * ServerVersion. The menu flags and the template are read directly from ServerInfo, so it must be
 * assigned before they are used. Subclasses override virtual hooks such as ApplyDefaultMenu and
 * UseAdminMenuRights. ApplyAdminMenuRights then merges the editable menu with stored per-item
 * settings and the server's template to rebuild Menu.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Themes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.Synergy.Models
{
  public abstract class ApplicationInfo : CoreApplicationInfo, IApplicationInfo
  {

    #region Constructor
    protected ApplicationInfo()
    {

    }
    #endregion

    #region Abstract Properties
    public abstract double MinimumVersion { get; }
    public abstract Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve { get; }

    #endregion
    public SynergySettingsCollection SynergySettings { get; set; }

    public UserInfo UserInfo { get; set; }

    ServerInfo serverInfo;
    public ServerInfo ServerInfo
    {
      get => serverInfo;
      // Keeps ServerVersion in step with the assigned server info; assigning null resets the
      // version to 0.
      set
      {
        serverInfo = value;
        if (value != null)
        {
          ServerVersion = value.ServerVersion;
        }
        else
        {
          ServerVersion = 0;
        }
      }
    }

    public virtual bool FirstStartup
    {
      // Stored in platform preferences under the key FirstStartup, and reads false until it has
      // been set.
      get => Preferences.Get("FirstStartup", false);
      set => Preferences.Set("FirstStartup", value);
    }

    public override bool MenuIconsOriginalColor => true;

    public virtual bool AllowOfflineStartup => false;

    public virtual NetworkCredential DemoCredentials => new NetworkCredential("CRM", "demo");

    public virtual Task<SwitchResult> AllowSwitchEnvironment()
    {
      return Task.FromResult(new SwitchResult { Allow = true, ErrorMessage = string.Empty });
    }

    public virtual bool AllowChat => false;

    public virtual bool UseBadge => false;

    public bool ForceMenu => ServerInfo.ForceMenu;

    public bool LockMenu => ServerInfo.LockMenu;

    public virtual List<MenuItemIdentifier> TemplateMenu => ServerInfo.MobileMenuItems;

    public override bool MakeSafeInsetsVisible => true;

    public virtual async Task EnsureData()
    {

    }

    public override string CustomMenuSubDescription
    {
      // The label applies only under admin menu rights. Forced and locked gives "Force & Locked",
      // forced alone gives "Force", and a non-empty template gives "Template"; otherwise the label
      // is empty.
      get
      {
        if (UseAdminMenuRights)
        {
          if (ForceMenu && LockMenu)
          {
            return Translator.Translate("35763", "Force") + " & " + Translator.Translate("38773", "Locked");
          }
          if (ForceMenu)
          {
            return Translator.Translate("35763", "Force") ?? "";
          }
          if (TemplateMenu != null && TemplateMenu.Count > 0)
          {
            return Translator.Translate("9844", "Template") ?? "";
          }
        }

        return string.Empty;
      }
    }
    public void ApplyAdminMenuRights()
    {
      //should always be used when retrieving menu items to execute functions
      if (!UseAdminMenuRights)
        return;

      Menu.Clear();

      var settings = IoC.Container.Resolve<ICoreSettings>();

      ApplyDefaultMenu(EditableMenu, settings);

      foreach (var item in EditableMenu)
      {
        item.Selected = true;
        item.Order = item.DefaultOrder;

        var menuInfo = settings.GetMenuInfo($"menu_{item?.Identifier}");

        if (menuInfo != null)
        {
          // When the server both forces and locks the menu, the user's stored choice is erased, so
          // the template alone decides.
          if (ForceMenu && LockMenu)
          {
            settings.SetMenuInfo($"menu_{item?.Identifier}", null);
            menuInfo = null;
          }
        }

        // With stored state, the user's selection and any positive order take effect. A forced
        // menu still drops items that are missing from the template, and deselected items are
        // never added.
        if (menuInfo != null)
        {
          item.Selected = menuInfo.IsSelected;
          if (menuInfo.Order > 0)
          {
            item.Order = menuInfo.Order;
          }
          if ((ForceMenu && !TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier)) || !item.Selected)
          {
            continue;
          }
          Menu.Add(item);
        }
        else if (ForceMenu && LockMenu)
        {
          // Forced and locked: only template items appear, ordered by their template position, so
          // the third template entry gets order 2.
          if (TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier))
          {
            item.Order = TemplateMenu.IndexOf((MenuItemIdentifier)item.MenuItemIdentifier);
            Menu.Add(item);
          }
        }
        else if (TemplateMenu != null && TemplateMenu.Count > 0)
        {
          // With a template but no stored state, items outside it are deselected and hidden.
          // Template items are selected, added and ordered by their template index.
          if (!TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier))
          {
            item.Selected = false;
          }
          else
          {
            item.Order = TemplateMenu.IndexOf((MenuItemIdentifier)item.MenuItemIdentifier);
            item.Selected = true;
            Menu.Add(item);
          }
        }
        else
        {
          // With no stored state and no template, every editable item is shown with its default
          // order.
          Menu.Add(item);
        }

      }
    }
    public virtual void ApplyDefaultMenu(List<IMenuItem> originalMenu, ICoreSettings settings, bool fromMenuEditor = false)
    {

    }
    public override ResourceDictionary GetCustomTheme(ThemeHelper.Theme theme)
    {
      // Default is mapped to DefaultTheme first, so a DefaultTheme of System still goes through
      // the dark-mode check below.
      if (theme == ThemeHelper.Theme.Default)
        theme = DefaultTheme;
      if (theme == ThemeHelper.Theme.System)
      {
        // System recurses once with Dark or Light, matching the device setting. Any theme other
        // than Dark ends in the light theme.
        if (ThemeHelper.SystemIsDarkMode())
        {
          return GetCustomTheme(ThemeHelper.Theme.Dark);
        }
        else
        {
          return GetCustomTheme(ThemeHelper.Theme.Light);
        }
      }
      if (theme == ThemeHelper.Theme.Dark)
      {
        return new SynergyDarkTheme();
      }
      return new SynergyLightTheme();
    }

    public virtual Task SynergySettingsRetrieved()
    {
      return Task.CompletedTask;
    }
    public virtual void FirstStartupAction(INavigationService navigationService, IApplicationInfo applicationInfo)
    {
      navigationService.SetShellPage();
    }

    public virtual bool UseAdminMenuRights => false;
  }
}
