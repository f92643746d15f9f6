using System.IO;
using CyveTix.DataSources.Interfaces;
using SQLite;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// SQLite databases in the app's files folder, by file name. Dates are stored as text, which the
    /// code's own SQL compares with date('now', …).
    /// </summary>
    public class AndroidSQLite : ISQLite
    {
        private static string GetPath(string fileName) => Path.Combine(Android.App.Application.Context.FilesDir.Path, fileName);

        public SQLiteAsyncConnection GetAsyncConnection(string fileName)
        {
            Directory.CreateDirectory(Android.App.Application.Context.FilesDir.Path);
            return new SQLiteAsyncConnection(GetPath(fileName), storeDateTimeAsTicks: false);
        }

        public bool DatabaseExists(string fileName) => File.Exists(GetPath(fileName));

        /// <summary>
        /// Open connections are closed first, so the next GetAsyncConnection starts a new database.
        /// </summary>
        public void DropDataBase(string fileName)
        {
            SQLiteAsyncConnection.ResetPool();
            File.Delete(GetPath(fileName));
        }
    }
}
