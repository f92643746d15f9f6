using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Parameter used to open a job card: the item, whether to force loading it online, and whether
    /// it was opened from history or from related jobs.
    /// </summary>
    public class MainCardParameter
    {
        public ToDoItem Item { get; set; }
        public bool ForceOnline { get; set; }
        public bool IsHistoryOrRelatedJob { get; set; }
    }
}
