using CyveTix.DataSources.Interfaces;

namespace Calvetro.FieldService.DataSources
{
    /// <summary>
    /// The local database of the jobs that could not be sent to the server (FSConflicts.db),
    /// kept apart from the working database.
    /// </summary>
    public interface IConflictSqlDataSource : ISqlDataSource
    {
    }
}
