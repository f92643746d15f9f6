/*
 * Opens an async SQLite connection by file name, checks whether a database exists, and drops one.
 */
using SQLite;
namespace CyveTix.DataSources.Interfaces;

public interface ISQLite
{
    SQLiteAsyncConnection GetAsyncConnection(string fileName);

    bool DatabaseExists(string fileName);

    void DropDataBase(string fileName);
}
