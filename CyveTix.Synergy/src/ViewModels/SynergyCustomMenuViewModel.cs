/*
 * Builds the editable menu list for the settings screen from the application menu, the per-item
 * choices stored in settings, and a template menu. Two flags control it. LockMenu together with
 * ForceMenu makes the menu read-only and discards stored choices, while ForceMenu leaves out items
 * the template does not list in most branches. CheckMessage derives editability and the notice
 * text from these flags. LoadMenu and HandleResetCommand both set Order and Selected on the shared
 * EditableMenu entries, sort them, and fill FilterList with cells wired to Cell_UpdateMenuFilter.
 * Reset ignores the stored choices.
 */
namespace CyveTix.Synergy.ViewModels
{
    using CyveTix.App.ViewModels.UserSettings;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.Synergy.Interfaces;
    using System.Collections.Generic;
    using CyveTix.App.Models;
    using CyveTix.App.Helpers;
    using CyveTix.App.Controls.CellModels;
    using System.Linq;
    using DryIoc;
    using CyveTix.App.Interfaces;
    using CyveTix.Synergy.Models;
    using CyveTix.Synergy.Helpers;
    using CyveTix.Models;
    using CyveTix.App;

    public class SynergyCustomMenuViewModel : MenuEditorViewModel
    {
        IApplicationInfo _appinfo;

        public SynergyCustomMenuViewModel(INavigationService navigationService,
                            IApplicationInfo applicationInfo,
                            ICoreSettings coreSetting)
            : base(navigationService, applicationInfo, coreSetting)
        {
            _appinfo = applicationInfo;
        }

        protected override void CheckMessage()
        {
            // Editing is off only when LockMenu and ForceMenu are both set; either flag alone
            // still lets the user change selection and order.
            IsEditable = !_appinfo.LockMenu || !_appinfo.ForceMenu;
            AllowOrdering = IsEditable;
            // The notice is shown only when a template menu with at least one item exists,
            // whatever the flags say.
            ShowMessage = _appinfo.TemplateMenu != null && _appinfo.TemplateMenu.Count > 0;
            string message = Translator.Translate("43884", defaultValue: "Your administrator has prepared this menu for you.");
            // LockMenu without ForceMenu falls through to the last branch and gets the customize
            // text.
            if (_appinfo.LockMenu && _appinfo.ForceMenu)
            {
                Message = message + " " + Translator.Translate("43887", defaultValue: "You can not modify the menu.");
            }
            else if (_appinfo.ForceMenu)
            {
                Message = message + " " + Translator.Translate("43886", defaultValue: "You can hide menu items you do not want to use.");
            }
            else
            {
                Message = message + " " + Translator.Translate("43885", defaultValue: "You can customize the menu to your liking.");
            }
        }

        protected override void LoadMenu()
        {
            List<IMenuItem> items = new List<IMenuItem>();
            // The first load copies Menu into EditableMenu. Every later load and reset works on
            // that same list, so the Order and Selected values written below stay on the
            // application info.
            if (_appinfo.EditableMenu == null)
            {
                {
                    _appinfo.EditableMenu = new List<IMenuItem>();
                    _appinfo.EditableMenu.AddRange(_appinfo.Menu);
                }
            }
            if (_appinfo.EditableMenu != null && _appinfo.EditableMenu.Any())
            {
                foreach (var item in _appinfo.EditableMenu)
                {
                    item.Selected = true;
                    // Any exception while handling one item is swallowed, which leaves just that
                    // item out of the list.
                    try
                    {
                        MenuSetting setting = _settings.GetMenuInfo("menu_" + item?.Identifier);

                        // When the menu is locked and forced, any stored choice is erased and then
                        // ignored, so only the template decides selection and order.
                        if (setting != null && _appinfo.ForceMenu && _appinfo.LockMenu)
                        {
                            _settings.SetMenuInfo("menu_" + item?.Identifier, null);
                            setting = null;
                        }
                        // A stored choice wins over the template. Its selection is used, and its
                        // order only when positive, so 0 keeps the current Order. Under ForceMenu
                        // the item stays only if the template lists it, and a null template drops
                        // it.
                        if (setting != null)
                        {
                            item.Selected = setting.IsSelected;
                            if(setting.Order > 0)
                            {
                                item.Order = setting.Order;
                            }
                            if(!_appinfo.ForceMenu || (_appinfo.TemplateMenu != null && _appinfo.TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier)))
                            {
                                items.Add(item);
                            }
                        }
                        else if (_appinfo.ForceMenu && _appinfo.LockMenu)
                        {
                            // Locked and forced, only template items appear, ordered by their
                            // template position. If TemplateMenu is null, the exception is caught
                            // below and the item is left out.
                            if(_appinfo.TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier))
                            {
                                item.Order = _appinfo.TemplateMenu.IndexOf((MenuItemIdentifier)item.MenuItemIdentifier);
                                items.Add(item);
                            }
                        }
                        else if(_appinfo.TemplateMenu != null && _appinfo.TemplateMenu.Count > 0)
                        {
                            // Template items take their template index as Order; others move
                            // behind them and are unselected. For example, template [A, B, C]
                            // gives A=0, B=1 and C=2, and an unlisted item with Order 2 becomes 2
                            // + 3 + 1 = 6, so it sorts after C. Under ForceMenu that item is
                            // dropped.
                            if(!_appinfo.TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier))
                            {
                                item.Order = item.Order + _appinfo.TemplateMenu.Count + 1;
                                item.Selected = false;
                                if(!_appinfo.ForceMenu)
                                {
                                    items.Add(item);
                                }
                            }
                            else
                            {
                                item.Order = _appinfo.TemplateMenu.IndexOf((MenuItemIdentifier)item.MenuItemIdentifier);
                                item.Selected = true;
                                items.Add(item);
                            }
                        }
                        else
                        {
                            // With no template and no stored choice, the item goes back to its
                            // default position and is selected.
                            item.Order = item.DefaultOrder;
                            item.Selected = true;
                            items.Add(item);
                        }
                    }
                    catch { }
                }
                try
                {
                    // OrderBy is stable, so items with equal Order keep their EditableMenu order.
                    // Cells are editable and enabled only when IsEditable is true.
                    foreach (var item in items.OrderBy(o => o.Order))
                    {
                        var cell = new MenuEditorItemCellModel(item, item.Selected, IsEditable, item?.IconSource);
                        cell.UpdateMenuFilter += Cell_UpdateMenuFilter;
                        cell.IsEnabled = IsEditable;
                        FilterList.Add(cell);
                    }
                }
                catch (System.Exception) { }

            }
        }

        protected override void HandleResetCommand(object obj)
        {
            // The reset is also refused when the menu is locked and forced, in which case IsLoading
            // is cleared again before returning.
            if (IsLoading) { return; }
            _page.SetLoadingText(Translator.Translate("20908", defaultValue: "Reset"));
            IsLoading = true;
            if (_appinfo.LockMenu && _appinfo.ForceMenu)
            {
                IsLoading = false;
                return;
            }

            FilterList.Clear();
            List<IMenuItem> items = new List<IMenuItem>();
            // The cast below needs the application info to be the concrete ApplicationInfo; any
            // other implementation throws an InvalidCastException.
            ICoreSettings settings = IoC.Container.Resolve<ICoreSettings>();

            ((ApplicationInfo)_appinfo).ApplyDefaultMenu(_appinfo.EditableMenu, settings, true);
            // Uses the same template rules as LoadMenu, but without stored choices. Template items
            // get their index and are selected, and the others move behind them unselected and are
            // dropped under ForceMenu.
            foreach (var item in _appinfo.EditableMenu)
            {
                // A missing TemplateMenu is treated like an empty one, as in LoadMenu.
                if (_appinfo.TemplateMenu != null && _appinfo.TemplateMenu.Count > 0)
                {
                    if (!_appinfo.TemplateMenu.Contains((MenuItemIdentifier)item.MenuItemIdentifier))
                    {
                        item.Order = item.Order + _appinfo.TemplateMenu.Count + 1;
                        item.Selected = false;
                        if (!_appinfo.ForceMenu)
                        {
                            items.Add(item);
                        }
                    }
                    else
                    {
                        item.Order = _appinfo.TemplateMenu.IndexOf((MenuItemIdentifier)item.MenuItemIdentifier);
                        item.Selected = true;
                        items.Add(item);
                    }
                }
                else
                {
                    item.Selected = true;
                    item.Order = item.DefaultOrder;
                    items.Add(item);
                }
            }           

            foreach (var item in items.OrderBy(o => o.Order))
            {
                var cell = new MenuEditorItemCellModel(item, item.Selected, IsEditable, item?.IconSource);
                cell.UpdateMenuFilter += Cell_UpdateMenuFilter;
                FilterList.Add(cell);
            }
            // IsLoading is cleared only after all cells have been added, which also reopens the
            // guard at the top.
            IsLoading = false;
        }
    }
}
