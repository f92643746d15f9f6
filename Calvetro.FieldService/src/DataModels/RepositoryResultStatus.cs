/*
 * Marks a repository result as online, local, or made without a connection.
 */
namespace Calvetro.FieldService.DataModels
{
    public enum RepositoryResultStatus
    {
        Online,
        Local,
        NoConnection
    }
}
