/*
 * Exercises two framework services through a DryIoc container set as IoC.Container: translation
 * lookup and menu ordering. The translation test loads the core term list and applies one server
 * text. It then expects Translator to return the server text, the given default for a term without
 * server text, and the fallback for an unknown id. The menu test builds the menu from
 * DefaultOrder, then builds it again after saving per-item settings, which should reorder items
 * and hide one.
 */
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using DryIoc;
using Xunit;

namespace CyveTix.App.Tests;

/// <summary>
/// Translation lookup and the menu's order, through the container the app fills at start.
/// </summary>
[Collection("IoC")]
public class FrameworkTests
{
    [Fact]
    public void Translate_GivesTheServersTextAndFallsBackToTheDefault()
    {
        var container = new Container();
        // Registered as a singleton, so Translator's own resolve reaches the same engine that
        // received the terms.
        new DependencyRegistrator(container, new NavigationService()).Register<ITranslationEngine, TranslationEngine>(Reuse.Singleton);
        IoC.Container = container;
        var engine = container.Resolve<ITranslationEngine>();
        engine.AddTerms(TermList.GetCoreTermList());
        engine.ApplyTranslations(new Dictionary<string, string> { { "9830", "Oké" } });

        Assert.Equal("Oké", Translator.Translate("9830", "Ok"));
        Assert.Equal("Close", Translator.Translate("8450", "Close"));
        Assert.Equal("Not a term", Translator.Translate("999999999", "Not a term"));
    }

    [Fact]
    public void BuildMenu_KeepsTheDefaultOrderUntilTheUserSavesAnother()
    {
        var settings = new CoreSettings(new MemorySettings());
        var container = new Container();
        new DependencyRegistrator(container, new NavigationService()).RegisterInstance<ICoreSettings>(settings);
        IoC.Container = container;
        NavigationMenuItem Item(string identifier, int order) => new NavigationMenuItem(identifier) { Caption = identifier, DefaultOrder = order };
        var info = new TestApplicationInfo(new List<IMenuItem> { Item("Documents", 3), Item("Inbox", 1), Item("Calendar", 2) });

        info.BuildMenu();
        // BuildMenu is expected to put a separator first and then sort by DefaultOrder: 1 Inbox, 2
        // Calendar, 3 Documents.
        Assert.Equal(new[] { "MandatorySeparator", "Inbox", "Calendar", "Documents" }, info.Menu.Select(item => item.Identifier));

        // Settings are saved under "menu_" plus the identifier. Calendar is switched off and
        // Documents is given Order 1; Inbox has no saved setting.
        settings.SetMenuInfo("menu_Calendar", new MenuSetting { IsSelected = false, Order = 2 });
        settings.SetMenuInfo("menu_Documents", new MenuSetting { IsSelected = true, Order = 1 });
        // A new info object is needed because BuildMenu runs against the menu passed to the
        // constructor.
        info = new TestApplicationInfo(new List<IMenuItem> { Item("Documents", 3), Item("Inbox", 1), Item("Calendar", 2) });
        info.BuildMenu();
        Assert.Equal(new[] { "MandatorySeparator", "Documents", "Inbox" }, info.Menu.Select(item => item.Identifier));
        // EditableMenu is expected to hold four entries, one more than the visible menu, so the
        // switched-off Calendar is still listed there.
        Assert.Equal(4, info.EditableMenu.Count);
    }
}
