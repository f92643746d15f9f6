/*
 * Delegate type for a tap handler that receives a Models.Stage value.
 */
namespace TorveDor.Request.Controls.ViewModels
{
    public delegate void MultiplePeopleTappedCommand(Models.Stage stage);
}
