namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The screen that chooses which data to download for working local; sends "DataSynchronized".
    /// </summary>
    public interface ISynchronizeDataViewModel
    {
    }
}
