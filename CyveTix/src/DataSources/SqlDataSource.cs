using System;
using System.Threading.Tasks;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using SQLite;

namespace CyveTix.DataSources
{
    /// <summary>
    /// Owns the app's local database file and its single cached async connection. The platform
    /// decides where the file lives.
    /// </summary>
    public class SqlDataSource : ISqlDataSource
    {
        private const int CurrentDatabaseVersion = 1;
        private const string SynergyFileName = "Synergy.db";

        private SQLiteAsyncConnection _asyncConnection;
        private readonly ICoreSettings _settings;
        private readonly ISQLite _platformInstance;

        public SqlDataSource(ICoreSettings settings, ISQLite platformInstance)
        {
            _settings = settings;
            _platformInstance = platformInstance;
        }

        /// <summary>
        /// A missing file, or one written by another database version, gets its tables created;
        /// creating a table that exists adds only the columns its model has gained.
        /// </summary>
        public async Task InitializeDatabase()
        {
            if (!_platformInstance.DatabaseExists(SynergyFileName) || _settings.LastUsedDatabaseVersion != CurrentDatabaseVersion)
            {
                await CreateTables();
                _settings.LastUsedDatabaseVersion = CurrentDatabaseVersion;
            }
        }

        public SQLiteAsyncConnection Connection
        {
            // Opened on first use and kept until CloseConnection or ResetDatabase.
            get { return _asyncConnection ?? (_asyncConnection = _platformInstance.GetAsyncConnection(SynergyFileName)); }
        }

        /// <summary>
        /// Drops the file; the next InitializeDatabase creates it again.
        /// </summary>
        public Task ResetDatabase()
        {
            CloseConnection();
            _platformInstance.DropDataBase(SynergyFileName);
            return Task.CompletedTask;
        }

        public void CloseConnection()
        {
            if (_asyncConnection != null)
            {
                try
                {
                    _asyncConnection.GetConnection().Close();
                    _asyncConnection.GetConnection().Dispose();
                    // Clearing the pool keeps a later connection from reusing the closed one.
                    SQLiteAsyncConnection.ResetPool();
                }
                catch (Exception)
                {
                    // The connection may already be closed.
                }

                _asyncConnection = null;
            }
        }

        private async Task CreateTables()
        {
            await Connection.CreateTablesAsync<DbEmployeeImage, DbAccountImage, DbSocialImage, DBImage, DBItemImage>();
            await Connection.CreateTablesAsync<DBStockItemImage, DbSavedNotification, DBRequestType, DBSocialPushType, DbSocialMutedGroup>();
            await Connection.CreateTablesAsync<DbSocialRecentReceiverEmployee, DbSocialRecentReceiverGroup, DbTranslation, DbTerm>();
        }
    }
}
