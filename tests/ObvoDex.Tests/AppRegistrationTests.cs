/*
 * Builds the app's dependency registrations without a Forms host and checks them against the menu
 * and entity cards. Registered creates the App without running its constructor, then calls its
 * non-public RegisterDependencies by reflection on a new container. The tests check that each view
 * model the menu or a card can open is registered, and which card a request loader picks.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using DryIoc;
using ObvoDex.Helpers;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Request.Models;
using Xunit;

namespace ObvoDex.Tests;

/// <summary>
/// Runs the app's RegisterDependencies on a fresh container (the App is created without its
/// constructor, which needs a running Forms host) and checks the menu and cards against it.
/// </summary>
[Collection("IoC")]
public class AppRegistrationTests
{
    private static Container Registered()
    {
        var container = new Container();
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var register = typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic);
        // The registrator wraps the fresh container, so each test sees only its own run's
        // registrations.
        register.Invoke(app, new object[] { new DependencyRegistrator(container, new NavigationService()) });
        return container;
    }

    [Fact]
    public void TheMenuOpensTheRegisteredOpportunityList()
    {
        var container = Registered();
        var info = new CRMApplicationInfo();
        // Building the menu twice must still leave a single item.
        info.BuildMenu();
        info.BuildMenu();

        var item = Assert.IsType<NavigationMenuItem>(Assert.Single(info.Menu));
        Assert.Equal(typeof(IOpportunitiesViewModel), item.ViewModelType);
        Assert.True(container.IsRegistered(item.ViewModelType, null));
        Assert.NotNull(item.IconSource);
    }

    [Fact]
    public void EveryCardTheOpportunityScreensOpenIsRegisteredAndAccountsAndEmployeesListTheirOpportunities()
    {
        var container = Registered();

        // For each entity, its card's interface and every monitor item's view model must be
        // registered; a null MonitorItems counts as empty.
        foreach (var name in new[] { "Opportunity", "SalesForecast", "Account", "ContactPerson", "Resource", "Request", "EditRequest", "Document" })
        {
            var card = container.Resolve<ICalvetroEntity>(name).CardConfiguration;
            Assert.True(container.IsRegistered(card.Interface, null), name);
            Assert.All(card.MonitorItems ?? new System.Collections.Generic.List<MonitorItem>(), m => Assert.True(container.IsRegistered(m.ViewModelType, null), name + "/" + m.Identifier));
        }
        foreach (var name in new[] { "Account", "Resource" })
        {
            // On Account and Resource cards, the Opportunities item opens the won/lost opportunity
            // view model.
            var opportunities = container.Resolve<ICalvetroEntity>(name).CardConfiguration.MonitorItems.Single(m => m.Identifier == "Opportunities");
            Assert.Equal(typeof(IOpportunityWonLostViewModel), opportunities.ViewModelType);
        }
    }

    /// <summary>
    /// Subclass that exposes the loader's protected DetermineViewModel for a bare Request; its base
    /// gets nulls because only that method is used.
    /// </summary>
    private class Probe : CRMRequestLoader
    {
        public Probe() : base(null, null) { }

        public Type CardFor(Request request) => DetermineViewModel(request, false, "Request");
    }

    [Fact]
    public void TheSalesForecastLoaderOpensOnlySalesBudgetRequestsInTheForecastCard()
    {
        // The registrations are installed as the global container before the loader is used.
        IoC.Container = Registered();
        Assert.True(IoC.Container.IsRegistered<IEntityLoader<Guid>>("SalesForecast"));

        var probe = new Probe();

        // Requests flagged for the sales budget open the forecast card; others get no card from
        // this loader.
        Assert.Equal(typeof(ISalesForecastViewModel), probe.CardFor(new Request { UseInSalesBudget = true }));
        Assert.Null(probe.CardFor(new Request { UseInSalesBudget = false }));
    }
}
