/*
 * Exercises the conflict database's data source over SQLite files kept by a folder helper, with
 * settings held in memory. The tests cover three things: raising an older version number,
 * resetting the file, and the start-up routine that creates tables in both the local and the
 * conflict database without wiping their rows. xUnit builds a new instance for each test, so each
 * one starts from its own settings store and its own folder.
 */
using System;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using CyveTix.App;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Tests;
using DryIoc;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// FSConflicts.db: the local database of the jobs that could not be sent, as the conflict code
/// reads and writes it.
/// </summary>
[Collection("IoC")]
public class ConflictDatabaseTests
{
    private readonly MemorySettings _store = new MemorySettings();
    private readonly FolderSQLite _files = new FolderSQLite();
    private readonly ConflictSqlDataSource _dataSource;

    public ConflictDatabaseTests()
    {
        // The data source and any SettingsDataSource a test builds share _store, so a version
        // written through one is read through the other.
        _dataSource = new ConflictSqlDataSource(new SettingsDataSource(_store), _files);
    }

    [Fact]
    public async Task AnOlderDatabaseIsBroughtToTheCurrentVersion()
    {
        // Version 0 marks the file as older than current; after InitializeDatabase the shared
        // store must hold 1.
        var settings = new SettingsDataSource(_store) { LastUsedDatabaseVersion = 0 };
        // An existing DBError table makes the file look like one already in use before the upgrade
        // runs.
        await _dataSource.Connection.CreateTableAsync<DBError>();

        await _dataSource.InitializeDatabase();

        Assert.Equal(1, settings.LastUsedDatabaseVersion);
    }

    [Fact]
    public async Task ResetDropsTheFileAndTheNextConnectionStartsEmpty()
    {
        await _dataSource.Connection.CreateTableAsync<DBTodoItem>();
        await _dataSource.Connection.InsertAsync(new DBTodoItem { JobDetailID = Guid.NewGuid() });
        // Kept so the test can show that the reset replaces the connection object itself, not only
        // the rows behind it.
        var before = _dataSource.Connection;

        await _dataSource.ResetDatabase();

        Assert.False(_files.DatabaseExists("FSConflicts.db"));
        Assert.NotSame(before, _dataSource.Connection);
        // sqlite_master lists every table in the file, so an empty result means the new connection
        // opened a fresh, empty database.
        var tables = await _dataSource.Connection.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
        Assert.Empty(tables);
    }

    [Fact]
    public async Task AtStartBothDatabasesGetTheirTablesAndKeepWhatTheyHold()
    {
        var local = new SqlDataSource(new SettingsDataSource(_store), _files);
        // A job already stored in the conflict database must survive EnsureData, so it is written
        // before the call.
        await _dataSource.Connection.CreateTableAsync<DBTodoItem>();
        var job = Guid.NewGuid();
        await _dataSource.Connection.InsertAsync(new DBTodoItem { JobDetailID = job });
        // The same two instances are registered under their interfaces in a fresh static
        // container, so the asserts below read exactly what EnsureData touched.
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ISqlDataSource>(local);
        IoC.Container.RegisterInstance<IConflictSqlDataSource>(_dataSource);

        await new FieldServiceApplicationInfo().EnsureData();

        Assert.NotNull(await _dataSource.Connection.FindAsync<DBTodoItem>(job));
        Assert.Empty(await _dataSource.Connection.Table<DBError>().ToListAsync());
        // The local tables can be queried and are empty, which shows they were created rather than
        // left missing.
        Assert.Empty(await local.Connection.Table<DBMainCard>().ToListAsync());
        Assert.Empty(await local.Connection.Table<DBSignData>().ToListAsync());
    }
}
