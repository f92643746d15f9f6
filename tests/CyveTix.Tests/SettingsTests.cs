/*
 * Tests that SettingsDataSource and CoreSettings keep their values in the settings store and not
 * in the object. Each test writes through one instance and reads through a new one over the same
 * MemorySettings store. The constructor points the device data folder at a new temporary folder
 * for every test. The collection attribute keeps these tests from running at the same time as
 * others that set the same process-wide folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using Xunit;

namespace CyveTix.Tests;

/// <summary>
/// The tests that use the device's data folder, which is one for the whole process, run one at a time.
/// </summary>
[Collection("Device data folder")]
public class SettingsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty secure-storage
    /// folder.
    /// </summary>
    public SettingsTests()
    {
        // The device's secure storage lives in its data folder.
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-tests-" + Guid.NewGuid());
    }

    [Fact]
    public void ServerUserAndSettingsSurviveForAnOfflineStart()
    {
        var store = new MemorySettings();
        var synergySettings = new SynergySettingsCollection
        {
            new SynergySetting { Name = "CRMAllowTypeSelect", Value = true },
            new SynergySetting { Name = "ExpenseClaimRequestType", Value = 12 }
        };
        // The object initializer writes through the property setters and the instance is then
        // dropped, so every read below can only come from the store.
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
        // The value is compared as text, so the assert holds whatever numeric type the stored
        // number comes back as.
        Assert.Equal("12", settings.SynergySettings["ExpenseClaimRequestType"].Value.ToString());
    }

    [Fact]
    public void LastStartupDateIsKeptAndClearedAsNull()
    {
        var settings = new SettingsDataSource(new MemorySettings());
        var started = new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Local);

        // An empty store gives null, and assigning null clears the stored date instead of keeping
        // the old one.
        Assert.Null(settings.LastStartupDate);
        settings.LastStartupDate = started;
        Assert.Equal(started, settings.LastStartupDate);
        settings.LastStartupDate = null;
        Assert.Null(settings.LastStartupDate);
    }

    [Fact]
    public async Task PinMovesFromPlainSettingsIntoSecureStorageAndClearRemovesIt()
    {
        var store = new MemorySettings();
        // The PIN starts in the plain store. After the first read, the plain key is emptied and a
        // new CoreSettings still returns it, so that first read has copied it into secure storage.
        store.SetStringValue("PinCodeSetting", "1234");
        var settings = new CoreSettings(store);

        Assert.Equal("1234", await settings.GetPINCode());
        store.SetStringValue("PinCodeSetting", null);
        Assert.Equal("1234", await new CoreSettings(store).GetPINCode());

        settings.Clear();
        // After Clear, the PIN reads as an empty string, not null.
        Assert.Equal(string.Empty, await settings.GetPINCode());
    }

    [Fact]
    public void MenuChoicesAreKeptPerItem()
    {
        var settings = new SettingsDataSource(new MemorySettings());

        // Menu choices are stored per item key; a key that was never set gives null rather than a
        // default MenuSetting.
        settings.SetMenuInfo("menu_Chat", new MenuSetting { IsSelected = false, Order = 3, CustomCaption = "Talk" });
        var chat = settings.GetMenuInfo("menu_Chat");

        Assert.False(chat.IsSelected);
        Assert.Equal(3, chat.Order);
        Assert.Equal("Talk", chat.CustomCaption);
        Assert.Null(settings.GetMenuInfo("menu_Timeline"));
    }
}
