using System;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using CyveTix.DataSources;
using CyveTix.Tests;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// FSConflicts.db: the local database of the jobs that could not be sent, as the conflict code
/// reads and writes it.
/// </summary>
public class ConflictDatabaseTests
{
    private readonly MemorySettings _store = new MemorySettings();
    private readonly FolderSQLite _files = new FolderSQLite();
    private readonly ConflictSqlDataSource _dataSource;

    public ConflictDatabaseTests()
    {
        _dataSource = new ConflictSqlDataSource(new SettingsDataSource(_store), _files);
    }

    [Fact]
    public async Task AnOlderDatabaseIsBroughtToTheCurrentVersion()
    {
        var settings = new SettingsDataSource(_store) { LastUsedDatabaseVersion = 0 };
        await _dataSource.Connection.CreateTableAsync<DBError>();

        await _dataSource.InitializeDatabase();

        Assert.Equal(1, settings.LastUsedDatabaseVersion);
    }

    [Fact]
    public async Task ResetDropsTheFileAndTheNextConnectionStartsEmpty()
    {
        await _dataSource.Connection.CreateTableAsync<DBTodoItem>();
        await _dataSource.Connection.InsertAsync(new DBTodoItem { JobDetailID = Guid.NewGuid() });
        var before = _dataSource.Connection;

        await _dataSource.ResetDatabase();

        Assert.False(_files.DatabaseExists("FSConflicts.db"));
        Assert.NotSame(before, _dataSource.Connection);
        var tables = await _dataSource.Connection.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
        Assert.Empty(tables);
    }

    [Fact]
    public async Task AJobsConflictRowsAreFoundAndRemovedByItsJobDetail()
    {
        var job = Guid.NewGuid();
        var other = Guid.NewGuid();
        await _dataSource.Connection.CreateTableAsync<DBTodoItem>();
        await _dataSource.Connection.CreateTableAsync<DBError>();
        await _dataSource.Connection.InsertAsync(new DBTodoItem { JobDetailID = job, AccountName = "Harbour Works" });
        await _dataSource.Connection.InsertAsync(new DBError { JobDetailID = job, Description = "Already realized", ReasonType = 5 });
        await _dataSource.Connection.InsertAsync(new DBError { JobDetailID = job, Description = "Other job within same Signing failed" });
        await _dataSource.Connection.InsertAsync(new DBError { JobDetailID = other, Description = "Not reachable" });

        // the conflict list shows a job's errors, and moving the job back drops them and the job
        var errors = await _dataSource.Connection.QueryAsync<DBError>("SELECT * FROM DBError WHERE JobDetailID = ?", job);
        Assert.Equal(2, errors.Count);
        Assert.Equal("Harbour Works", (await _dataSource.Connection.FindAsync<DBTodoItem>(job)).AccountName);

        await _dataSource.Connection.DeleteAsync<DBTodoItem>(job);
        await _dataSource.Connection.ExecuteAsync("DELETE FROM DBError WHERE JobDetailID = ? ", job);

        Assert.Null(await _dataSource.Connection.FindAsync<DBTodoItem>(job));
        var left = await _dataSource.Connection.Table<DBError>().ToListAsync();
        Assert.Equal(other, Assert.Single(left).JobDetailID);
    }
}
