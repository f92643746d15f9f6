/*
 * Wires up the two SQLite stores, the in-memory settings, the app info and the repositories that
 * the field service tests use, all sharing one folder and one settings store. The constructor is
 * private, so callers go through Create, which resets both data sources so their tables exist
 * before any test writes to them. The FieldServiceLocal flag is switched on, so the work
 * repository works against the local databases.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Repositories;
using CyveTix.DataSources;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Tests;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// The app's two local databases (Synergy.db and FSConflicts.db) in a folder of their own, with
/// their tables as the app creates them, and the work repository over them working locally.
/// </summary>
public class FieldServiceStores
{
    public MemorySettings Settings { get; } = new MemorySettings();
    public SettingsDataSource SettingsDataSource { get; }
    public SqlDataSource Local { get; }
    public ConflictSqlDataSource Conflicts { get; }
    public FieldServiceApplicationInfo Info { get; }
    public WorkRepository Work { get; }
    public MasterDataRepository MasterData { get; }

    private FieldServiceStores()
    {
        var files = new FolderSQLite();
        SettingsDataSource = new SettingsDataSource(Settings);
        Local = new SqlDataSource(SettingsDataSource, files);
        // Both databases use the same folder helper, so their files sit side by side in one
        // folder.
        Conflicts = new ConflictSqlDataSource(SettingsDataSource, files);
        Info = new FieldServiceApplicationInfo
        {
            ServerInfo = new ServerInfo { ServerVersion = 267, CSModules = new List<string>() },
            SynergySettings = new SynergySettingsCollection()
        };
        Settings.SetBoolValue("FieldServiceLocal", true);
        // Nulls stand where these tests pass no collaborator; the local and conflict stores,
        // settings, info and settings data source are the shared ones.
        Work = new WorkRepository(null, null, null, null, null, Local, Conflicts, Settings, Info, SettingsDataSource);
        MasterData = new MasterDataRepository(null, Local, Settings, Info);
    }

    public static async Task<FieldServiceStores> Create()
    {
        var stores = new FieldServiceStores();
        // Both resets finish before the stores are returned, so a test never sees a database
        // without its tables.
        await FieldServiceApplicationInfo.ResetDataSource(stores.Local);
        await FieldServiceApplicationInfo.ResetDataSource(stores.Conflicts);
        return stores;
    }
}
