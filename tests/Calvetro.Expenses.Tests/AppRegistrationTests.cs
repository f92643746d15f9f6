using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using DryIoc;
using TorveDor.Expense.ViewModels;
using Xunit;

namespace Calvetro.Expenses.Tests;

/// <summary>
/// Runs the app's RegisterDependencies on a fresh container (the App is created without its
/// constructor, which needs a running Forms host) and checks its one menu item against it.
/// </summary>
[Collection("IoC")]
public class AppRegistrationTests
{
    [Fact]
    public void TheOneMenuItemOpensARegisteredExpenseList()
    {
        var container = new Container();
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var register = typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic);
        register.Invoke(app, new object[] { new DependencyRegistrator(container, new NavigationService()) });

        var info = new ExpensesApplicationInfo();
        info.BuildMenu();
        info.BuildMenu();

        var item = Assert.IsType<NavigationMenuItem>(Assert.Single(info.Menu));
        Assert.Equal(typeof(IExpenseListViewModel), item.ViewModelType);
        Assert.True(container.IsRegistered(item.ViewModelType, null));
    }
}
