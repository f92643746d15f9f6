namespace CyveTix.App.Controls
{
    /// <summary>
    /// Why a list is empty: there is no data, or a search found nothing.
    /// </summary>
    public enum NoDataType
    {
        NoData,
        Search
    }
}
