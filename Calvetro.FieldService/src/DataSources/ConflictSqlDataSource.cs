/*
 * Keeps one local SQLite database file for conflicts. InitializeDatabase looks at whether the file
 * exists and which version settings last recorded, then either creates tables or migrates them.
 * Connection opens an async connection the first time it is read and reuses it after that.
 * CloseConnection releases that shared connection and clears it so the next read opens a new one,
 * and ResetDatabase closes it before dropping the file.
 */
using CyveTix.DataSources.Interfaces;
using SQLite;
using System;
using System.Threading.Tasks;

namespace Calvetro.FieldService.DataSources
{
    public class ConflictSqlDataSource : IConflictSqlDataSource, ISqlDataSource
    {
        /// <summary>
        /// Compared against the version stored in settings. When an existing database differs,
        /// migration runs and the stored value is then set to this one.
        /// </summary>
        private const int    CurrentDatabaseVersion = 1;
        /// <summary>
        /// Every platform call gets this name, so the existence check, the connection and the drop
        /// all act on the same file.
        /// </summary>
        private const string SynergyFileName        = "FSConflicts.db";

        /// <summary>
        /// Starts as null, which means the next Connection read opens a new connection.
        /// </summary>
        private          SQLiteAsyncConnection _asyncConnection;
        private readonly ISettingsDataSource   _settingsDataSource;
        private readonly ISQLite               _platformInstance;

        public ConflictSqlDataSource(ISettingsDataSource settingsDataSource, ISQLite platformInstance)
        {
            _settingsDataSource = settingsDataSource;
            _platformInstance   = platformInstance;
        }

        public async Task InitializeDatabase()
        {
            // A missing file takes only the create branch, and the stored version is neither
            // checked nor written there.
            if (!_platformInstance.DatabaseExists(SynergyFileName))
            {
                await CreateTables();
            }
            else if (_settingsDataSource.LastUsedDatabaseVersion != CurrentDatabaseVersion)
            {
                // The setting is overwritten only after migration returns, so a throwing migration
                // leaves the old version in place for the next start.
                MigrateTables(_settingsDataSource.LastUsedDatabaseVersion);
                _settingsDataSource.LastUsedDatabaseVersion = CurrentDatabaseVersion;
            }
        }

        public async Task ResetDatabase()
        {
            // Closing first means no cached connection still points at the file that is about to
            // be dropped.
            CloseConnection();
            _platformInstance.DropDataBase(SynergyFileName);
        }

        public void CloseConnection()
        {
            if (_asyncConnection != null)
            {
                try
                {
                    // Closes and disposes the underlying connection, then clears the library's
                    // connection pool.
                    _asyncConnection.GetConnection().Close();
                    _asyncConnection.GetConnection().Dispose();
                    SQLiteAsyncConnection.ResetPool();
                }
                catch (Exception)
                {
                    // The connection might already be closed or disposed, which is possible when there was no internet connection
                    // for example when the app is gracefully terminated and the default exception handling is called.
                }

                // Cleared outside the try, so the connection is reopened on the next access even
                // if closing threw.
                _asyncConnection = null;
            }
        }


        public SQLiteAsyncConnection Connection
        {
            get { return _asyncConnection ?? (_asyncConnection = _platformInstance.GetAsyncConnection(SynergyFileName)); }
        }

        private void MigrateTables(int lastUsedVersion)
        {
        }

        private async Task DropTables()
        {

        }

        private async Task CreateTables()
        {
            
        }
    }
}
