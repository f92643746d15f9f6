/*
 * Checks navigation that a view model starts while it is still being opened, and a page push made
 * while a popup is open. RedirectViewModel goes back and opens a detail page inside OnInitialized,
 * and PickerHostViewModel opens another popup inside its own OnInitialized. The tests check the
 * page stack and popup stack that result. Start registers these extra screens through the app's
 * Registrator after a normal start with a fresh data folder. Stack lists the binding contexts of
 * the navigation page's stack from bottom to top.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

public interface IRedirectViewModel { }
public interface IPickerViewModel { }
public interface IPickerHostViewModel { }

/// <summary>Goes back and opens another page while it initialises, as a remark editor in New mode does.</summary>
public class RedirectViewModel : BaseViewModel, IRedirectViewModel
{
    private readonly INavigationService _navigationService;
    public RedirectViewModel(INavigationService navigationService) => _navigationService = navigationService;
    protected override void OnInitialized()
    {
        // Neither call is awaited, so both run while this page's own push is still in progress.
        _navigationService.GoBack(false);
        _navigationService.NavigateTo<IDetailViewModel>("full editor");
    }
}

public class PickerViewModel : BasePopupViewModel, IPickerViewModel { }

/// <summary>Opens a picker popup while it initialises, as a new hour line opens its hour types.</summary>
public class PickerHostViewModel : BasePopupViewModel, IPickerHostViewModel
{
    private readonly INavigationService _navigationService;
    public PickerHostViewModel(INavigationService navigationService) => _navigationService = navigationService;
    /// <summary>
    /// Runs during this popup's opening, so the picker is expected to land above the host.
    /// </summary>
    protected override void OnInitialized() => _navigationService.ShowPopUp<IPickerViewModel>();
}

/// <summary>What a view model does with navigation while it is being opened, and a page pushed from a popup.</summary>
[Collection("IoC")]
public class OpeningNavigationTests
{
    private static TestApp Start()
    {
        Forms.Init(new Android.App.Activity(), null);
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-app-tests-" + System.Guid.NewGuid());
        var app = new TestApp(new TestSetup());
        app.Registrator.RegisterViewModel<IRedirectViewModel, RedirectViewModel, TestView>();
        app.Registrator.RegisterPopupViewModel<IPickerViewModel, PickerViewModel, TestView>();
        app.Registrator.RegisterPopupViewModel<IPickerHostViewModel, PickerHostViewModel, TestView>();
        return app;
    }

    private static List<object> Stack(TestApp app) => app.NavigationPage.Navigation.NavigationStack.Select(p => p.BindingContext).ToList();

    [Fact]
    public async Task APageThatGoesBackWhileOpening_LeavesThePageUnderIt()
    {
        var app = Start();
        await app.Navigation.NavigateTo<IDetailViewModel>("card");
        var card = (DetailViewModel)Stack(app).Last();

        await app.Navigation.NavigateTo<IRedirectViewModel>();

        var stack = Stack(app);
        // Three entries are expected: the first screen, the card and the full editor. The redirect
        // page itself leaves no entry.
        Assert.Equal(3, stack.Count);
        Assert.Same(card, stack[1]);
        // The card must stay alive even though GoBack ran while it was the page under the one
        // being opened.
        Assert.False(card.Destroyed);
        Assert.Equal("full editor", Assert.IsType<DetailViewModel>(stack[2]).Parameter);

        await app.Navigation.GoBack();
        // Going back from the editor lands on the card, confirming nothing was left between them.
        Assert.Same(card, Stack(app).Last());
    }

    [Fact]
    public async Task APopupOpenedWhileAPopupOpens_ShowsAboveIt()
    {
        var app = Start();
        // Counted first because the popup stack is global and may already hold popups from earlier
        // tests.
        var before = PopupNavigation.Instance.PopupStack.Count;
        app.Navigation.ShowPopUp<IPickerHostViewModel>();

        var popups = PopupNavigation.Instance.PopupStack.Skip(before).Select(p => p.BindingContext).ToList();
        Assert.IsType<PickerHostViewModel>(popups[0]);
        Assert.IsType<PickerViewModel>(popups[1]);
        // Closes both popups so later tests don't find them on the shared stack.
        await app.Navigation.CloseAllPopups();
    }

    [Fact]
    public async Task APagePushedFromAPopup_ClosesThePopup()
    {
        var app = Start();
        app.Navigation.ShowPopUp<ISheetViewModel>();
        var sheet = (SheetViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext;

        // Pushing a page while a popup is open is expected to close the popup and destroy its view
        // model.
        await app.Navigation.NavigateTo<IDetailViewModel>("new chat");

        Assert.DoesNotContain(PopupNavigation.Instance.PopupStack, p => p.BindingContext == sheet);
        Assert.True(sheet.Destroyed);
        Assert.Equal("new chat", Assert.IsType<DetailViewModel>(Stack(app).Last()).Parameter);
    }
}
