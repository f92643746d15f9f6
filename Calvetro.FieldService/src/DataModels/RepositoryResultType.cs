/*
 * Grades a repository result as ok, or as carrying an error, a warning or a validation error.
 */
namespace Calvetro.FieldService.DataModels
{
    public enum RepositoryResultType
    {
        Ok,
        WithError,
        WithWarning,
        WithValidationError
    }
}
