/*
 * Holds one read-write settings flag, WentLocalBefore.
 */
namespace Calvetro.FieldService.DataSources
{
    public interface IFieldServiceSettingsDataSource
    {
        bool WentLocalBefore { get; set; }
    }
}
