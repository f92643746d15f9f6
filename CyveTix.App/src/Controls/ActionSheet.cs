/*
 * Collects button definitions and shows them in a drawer through the navigation service that is
 * resolved from the IoC container at construction. Each Show call rebuilds the one
 * ActionSheetViewModel this instance owns from the visible buttons, caption and close flag. Taps
 * raised by that view model come back through OnButtonTapped, which forwards them to ButtonTapped
 * along with the sheet-wide Parameter and the tapped item's own Parameter.
 */
using CyveTix.App.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveTix.App.Models;

namespace CyveTix.App.Controls
{
    public class ActionSheet
    {
        public List<ActionSheetItem> Buttons { get; }
        public object Parameter { get; set; }
        public string Caption { get; set; }
        public bool CloseOnButtonTap { get; set; } = true;

        /// <summary>
        /// Receives the tapped identifier, this sheet's Parameter and the matching item's
        /// Parameter, in that order.
        /// </summary>
        public Action<string, object, object> ButtonTapped;
        private Helpers.INavigationService _nav;
        private ViewModels.ActionSheetViewModel _sheet;

        public ActionSheet()
        {
            Buttons = new List<ActionSheetItem>();
            _nav = DryIoc.Resolver.Resolve<Helpers.INavigationService>(IoC.Container);

            _sheet = new ViewModels.ActionSheetViewModel();
            _sheet.ButtonTapped += OnButtonTapped;
        }

        public void Show()
        {
            // Clearing first stops repeated Show calls from stacking duplicate buttons, so
            // visibility changes made through ShowHideButton take effect on the next Show.
            _sheet.Buttons?.Clear();

            foreach (var btn in Buttons)
            {
                if (btn.IsVisible)
                {
                    _sheet.AddButton(btn);
                }
            }

            _sheet.Caption = Caption;
            _sheet.CloseOnButtonTap = CloseOnButtonTap;
            _nav.ShowDrawer<IActionSheetViewModel>(_sheet, null);
        }

        public void AddButton(string identifier, string caption, Stream icon = null)
        {
            Buttons.Add(new ActionSheetItem(identifier, caption, icon, null));
        }

        /// <summary>
        /// Matches identifiers case-insensitively and changes only the first match; an unknown
        /// identifier is ignored.
        /// </summary>
        public void ShowHideButton(string identifier, bool visible)
        {
            var btn = Buttons.FirstOrDefault(x => x.Identifier.Equals(identifier, StringComparison.OrdinalIgnoreCase));
            if (btn != null)
            {
                btn.IsVisible = visible;
            }
        }

        public void Close()
        {
            _sheet?.Close(true);
        }

        private void OnButtonTapped(string identifier)
        {
            // Uses the same case-insensitive first-match lookup as ShowHideButton, so duplicate
            // identifiers resolve to the earliest item.
            var btn = Buttons.FirstOrDefault(x => x.Identifier.Equals(identifier, StringComparison.OrdinalIgnoreCase));
            ButtonTapped?.Invoke(identifier, Parameter, btn.Parameter);
        }
    }
}
