/*
 * Runs the app in its shell page and checks two behaviours of the base view models: tips shown in
 * the side menu, and popups that refuse the default close. TipOwnerViewModel exposes the protected
 * tip methods and records which tip was dismissed. GuardedSheetViewModel switches _noDefaultClose
 * through Busy and counts OnBeforeClose calls. The tip test expects showing a tip to open the
 * flyout and fill the menu's tip. It also expects dismissing the tip to call the owner back, and
 * removing all tips to clear the balloon.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

public class TipOwnerViewModel : BaseViewModel
{
    public string Dismissed { get; private set; }
    public void ShowInMenu(string identifier)
    {
        // The margin is expected to come back unchanged as the menu's TipMargin.
        ShowTipInMenu(identifier, "In the menu", LayoutOptions.Center, LayoutOptions.Start, new Thickness(16, 360, 16, 16));
        OpenMenu();
    }
    public void RemoveTips() => RemoveAllTips();
    public override void TipDismissed(string identifier) => Dismissed = identifier;
}

public class GuardedSheetViewModel : BasePopupViewModel, ISheetViewModel
{
    /// <summary>
    /// Write-only: the test turns _noDefaultClose on and off through it.
    /// </summary>
    public bool Busy { set => _noDefaultClose = value; }
    public int BeforeClose { get; private set; }
    protected override void OnBeforeClose() => BeforeClose++;
}

/// <summary>
/// Tips shown on the side menu, and popups whose view model closes them itself.
/// </summary>
[Collection("IoC")]
public class TipAndPopupTests
{
    private static TestApp StartShell()
    {
        Forms.Init(new Android.App.Activity(), null);
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-app-tests-" + Guid.NewGuid());
        var app = new TestApp(new TestSetup());
        // Switches MainPage to ShellView, whose flyout is bound to the MenuViewModel that receives
        // the tips.
        app.Navigation.SetShellPage();
        return app;
    }

    [Fact]
    public void TipInMenu_OpensOnTheMenu_DismissTellsTheOwner_RemoveAllTakesItAway()
    {
        var shell = Assert.IsType<ShellView>(StartShell().MainPage);
        var menu = Assert.IsType<MenuViewModel>(shell.Flyout.BindingContext);
        var owner = new TipOwnerViewModel();

        owner.ShowInMenu("ConflictInMenu");
        Assert.True(shell.IsPresented);
        Assert.True(menu.TipVisible);
        Assert.Equal(new Thickness(16, 360, 16, 16), menu.TipMargin);
        // Dismissing through the balloon's own command should hide the tip and report the
        // identifier to TipDismissed.
        menu.TipBalloon.DismissCommand.Execute(null);
        Assert.False(menu.TipVisible);
        Assert.Equal("ConflictInMenu", owner.Dismissed);

        owner.ShowInMenu("MasterDataFromMenu");
        owner.RemoveTips();
        // RemoveAllTips is expected to clear the balloon entirely, not just hide it.
        Assert.Null(menu.TipBalloon);
    }

    [Fact]
    public async Task NoDefaultClose_KeepsThePopupOpenOnCloseBackgroundAndBack_UntilCleared()
    {
        var app = StartShell();
        var sheet = new GuardedSheetViewModel { Busy = true };
        app.Navigation.ShowPopUp<ISheetViewModel>(sheet);
        var popup = (PopupPage)PopupNavigation.Instance.PopupStack.Last();

        // A background tap, the back button and Close are all tried while busy; none should close
        // the popup.
        popup.SendBackgroundClick();
        app.MainPage.SendBackButtonPressed();
        await sheet.Close(false);
        Assert.Contains(popup, PopupNavigation.Instance.PopupStack);
        // Only one of the three attempts is expected to reach OnBeforeClose.
        Assert.Equal(1, sheet.BeforeClose);

        // Clearing the flag lets the same Close call remove the popup.
        sheet.Busy = false;
        await sheet.Close(false);
        Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
    }
}
