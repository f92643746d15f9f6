/*
 * Three connection states: connected, offline and disconnected, each a distinct value.
 */
namespace Calvetro.FieldService.Controls.ViewModels
{
    public enum ConnectionStatus
    {
        Connected,
        Offline,
        Disconnected
    }
}
