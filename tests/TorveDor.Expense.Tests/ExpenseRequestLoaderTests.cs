/*
 * Checks which view model an expense loader opens: the new-claim form for a new request of the
 * configured claim type, the expense card for an existing one, and nothing for any other type or
 * when the claim type is empty. OneRequest feeds the loader one prepared request for every
 * repository call. The constructor replaces the static IoC container and registers an expense
 * entity under the key "Expense". The "IoC" collection keeps these tests from running alongside
 * other tests that also swap that container.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Models;
using DryIoc;
using TorveDor.Expense.Helpers;
using TorveDor.Expense.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xunit;

namespace TorveDor.Expense.Tests;

/// <summary>
/// A request store that answers every new or fetched request with the one it is given.
/// </summary>
public class OneRequest : DispatchProxy
{
    public Request.Models.Request Request { get; set; }

    public static IRequestRepository Answering(Request.Models.Request request)
    {
        // Create returns the proxy typed as the interface, so it is cast through object to reach
        // the proxy and set its Request.
        var repository = DispatchProxy.Create<IRequestRepository, OneRequest>();
        ((OneRequest)(object)repository).Request = request;
        return repository;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        // Whatever targetMethod and args are, the answer is a completed
        // Task<Request.Models.Request> holding Request.
        return Task.FromResult(Request);
    }
}

/// <summary>
/// Which screen an expense claim opens in.
/// </summary>
[Collection("IoC")]
public class ExpenseRequestLoaderTests
{
    public ExpenseRequestLoaderTests()
    {
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ICalvetroEntity>(new ExpenseEntity { CardConfiguration = new CardConfiguration<IExpenseClaimViewModel, object, object>() }, serviceKey: "Expense");
    }

    private static ExpenseRequestLoader Loader(Request.Models.Request request, string claimType = "7")
    {
        return new ExpenseRequestLoader(OneRequest.Answering(request), FakeApplicationInfo.Create(claimType));
    }

    /// <summary>
    /// Each claim gets a fresh RequestId, so the first test can check that the new form receives
    /// this request's id.
    /// </summary>
    private static Request.Models.Request Claim(int type, bool isNew) => new Request.Models.Request { RequestType = type, IsNew = isNew, RequestId = Guid.NewGuid() };

    private static List<object> OfType(int type) => new List<object> { new RequestProperty<int?> { Name = "RequestType", Value = type } };

    [Fact]
    public async Task ANewClaimOpensTheClaimFormAndAnExistingOneTheExpenseCard()
    {
        var claim = Claim(7, true);
        var created = await Loader(claim).LoadNewEntityCard(OfType(7), "Expense");
        var existing = await Loader(Claim(7, false)).LoadEntityCard(Guid.NewGuid());

        Assert.Equal(typeof(INewExpenseClaimViewModel), created.Item1);
        Assert.Equal(claim.RequestId, created.Item2);
        Assert.Equal(typeof(IExpenseClaimViewModel), existing);
    }

    [Fact]
    public async Task ARequestOfAnotherTypeOrWithTheClaimTypeUnsetOpensNothing()
    {
        Assert.Null(await Loader(Claim(12, true)).LoadNewEntityCard(OfType(12)));
        Assert.Null(await Loader(Claim(12, false)).LoadEntityCard(Guid.NewGuid()));
        Assert.Null(await Loader(Claim(7, false), "").LoadEntityCard(Guid.NewGuid()));
    }
}
