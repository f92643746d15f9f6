using System;
using System.Collections.Generic;
using CyveTix.DataSources;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using Xunit;

namespace CyveTix.Tests;

public class SettingsTests
{
    [Fact]
    public void ServerUserAndSettingsSurviveForAnOfflineStart()
    {
        var store = new MemorySettings();
        var synergySettings = new SynergySettingsCollection
        {
            new SynergySetting { Name = "CRMAllowTypeSelect", Value = true },
            new SynergySetting { Name = "ExpenseClaimRequestType", Value = 12 }
        };
        new SettingsDataSource(store)
        {
            ServerInfo = new ServerInfo { ServerVersion = 266.3, MobileMenuItems = new List<MenuItemIdentifier> { MenuItemIdentifier.Chat } },
            UserInfo = new UserInfo { ResourceId = 7, Language = "NL" },
            SynergySettings = synergySettings
        };

        var settings = new SettingsDataSource(store);

        Assert.Equal(266.3, settings.ServerInfo.ServerVersion);
        Assert.Equal(MenuItemIdentifier.Chat, Assert.Single(settings.ServerInfo.MobileMenuItems));
        Assert.Equal(7, settings.UserInfo.ResourceId);
        Assert.True(settings.SynergySettings.Contains("CRMAllowTypeSelect"));
        Assert.Equal(true, settings.SynergySettings["CRMAllowTypeSelect"].Value);
        Assert.Equal("12", settings.SynergySettings["ExpenseClaimRequestType"].Value.ToString());
    }

    [Fact]
    public void LastStartupDateIsKeptAndClearedAsNull()
    {
        var settings = new SettingsDataSource(new MemorySettings());
        var started = new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Local);

        Assert.Null(settings.LastStartupDate);
        settings.LastStartupDate = started;
        Assert.Equal(started, settings.LastStartupDate);
        settings.LastStartupDate = null;
        Assert.Null(settings.LastStartupDate);
    }
}
