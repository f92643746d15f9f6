/*
 * Drives PayrollListViewModel with a repository proxy that serves queued pages, to check how
 * salary slips are grouped by year, numbered and paged. Xamarin.Forms is initialised with the
 * app's theme dictionaries before the view model is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Calvetro.SelfService.Repositories;
using Calvetro.SelfService.ViewModels;
using CyveTix.App;
using CyveTix.App.Helpers;
using DryIoc;
using TorveDor.Document.Models;
using Xunit;

namespace Calvetro.Synergy.Tests;

/// <summary>
/// Hands out the queued pages of salary slips, first page or next alike.
/// </summary>
public class SlipPages : DispatchProxy
{
    public Queue<List<DocumentListItem>> Pages { get; } = new Queue<List<DocumentListItem>>();

    /// <summary>
    /// Void methods get null, and every other call dequeues the next page, so a call after the
    /// queue is empty throws from Queue.Dequeue.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args) =>
        targetMethod.ReturnType == typeof(void) ? null : Task.FromResult(Pages.Dequeue());
}

/// <summary>
/// The salary slips screen, which Synergy's and SelfService's menus open.
/// </summary>
[Collection("IoC")]
public class PayrollListTests
{
    private static DocumentListItem Slip(int year) =>
        new DocumentListItem { Id = Guid.NewGuid(), Subject = "Slip " + year, CreatedDate = new DateTime(year, 1, 25) };

    [Fact]
    public void SlipsAreGroupedPerYearNumberedFromOneInEachNewYearAndANextPageContinuesTheYearOnScreen()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        var resources = new Xamarin.Forms.Application().Resources.MergedDictionaries;
        resources.Add(new CyveTix.App.Themes.Values());
        resources.Add(new CyveTix.App.Themes.LightTheme());
        IoC.Container = new Container();
        var repository = DispatchProxy.Create<IESSDocumentRepository, SlipPages>();
        var pages = ((SlipPages)(object)repository).Pages;
        // The first page holds 20 slips, 19 from one year and one from the year before; a full
        // page of 20 leaves IsEndOfList false.
        pages.Enqueue(Enumerable.Range(0, 19).Select(_ => Slip(2024)).Append(Slip(2023)).ToList());
        // The second page holds one slip of the older year, fewer than a full page, which ends the
        // list.
        pages.Enqueue(new List<DocumentListItem> { Slip(2023) });
        var payroll = new PayrollListViewModel(DispatchProxy.Create<INavigationService, NavigationRecorder>(), repository, null);

        payroll.Attach(null);
        Assert.False(payroll.IsEndOfList);
        payroll.NextPageCommand.Execute(null);

        Assert.Equal(new[] { "2024", "2023" }, payroll.SalaryList.Select(group => group.GroupHeader));
        // Numbering starts again for each year, so the newer year's slips are numbered 1 to 19.
        Assert.Equal("19", payroll.SalaryList[0].Last().Number);
        // The older year's slip from the first page is 1, and the slip from the next page joins
        // the same group as 2 instead of starting a new group.
        Assert.Equal(new[] { "1", "2" }, payroll.SalaryList[1].Select(cell => cell.Number));
        Assert.True(payroll.IsEndOfList);
        // With the end reached, the command must not load again; the empty queue shows that both
        // pages were taken, one for each load.
        payroll.NextPageCommand.Execute(null);
        Assert.Empty(pages);
    }
}
