/*
 * Declares the hour-entry overview screen as an OverviewViewModel over its selector, nullable Guid
 * keys and HourEntry models, adding no members.
 */
using System;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Request.HourEntry.Selector.Selector;

namespace TorveDor.Request.HourEntry.ViewModels
{
    [ScreenName(nameof(HourEntryOverviewViewModel))]
    public class HourEntryOverviewViewModel : OverviewViewModel<HourEntryOverviewSelector, System.Guid?, Models.HourEntry>, IHourEntryOverviewViewModel
    {

    }
}
