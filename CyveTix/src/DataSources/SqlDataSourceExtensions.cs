using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.DataSources;

public static class SqlDataSourceExtensions
{
    /// <summary>
    /// Creates the table of T when it is missing, and adds the columns that T has gained.
    /// </summary>
    public static Task EnsureTable<T>(this ISqlDataSource sqlDataSource) where T : new()
    {
        return sqlDataSource.Connection.CreateTableAsync<T>();
    }
}
