namespace Calvetro.FieldService.Controls.CellModels
{
    public enum ItemType
    {
        /// <summary>
        /// today and tomorrow
        /// </summary>
        TODO,
        /// <summary>
        /// yesterday and older
        /// </summary>
        History,
        /// <summary>
        /// other work (related)
        /// </summary>
        Related
    }
}
