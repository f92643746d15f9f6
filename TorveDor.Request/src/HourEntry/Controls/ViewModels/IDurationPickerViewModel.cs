/*
 * Declares an empty interface that requires nothing of its implementers.
 */
namespace TorveDor.Request.HourEntry.Controls.ViewModels
{
    public interface IDurationPickerViewModel
    {
    }
}
