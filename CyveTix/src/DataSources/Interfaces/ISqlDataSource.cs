/*
 * Exposes one shared SQLiteAsyncConnection, with calls to initialize or reset the database and to
 * close the connection.
 */
using SQLite;
using System.Threading.Tasks;
namespace CyveTix.DataSources.Interfaces;

public interface ISqlDataSource
{
    Task InitializeDatabase();

    SQLiteAsyncConnection Connection { get; }

    Task ResetDatabase();

    void CloseConnection();
}
