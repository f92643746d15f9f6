// Stands in for Xamarin.Essentials' Platform on Android, of which the renderers use only AppContext:
// the application's Android Context, here the one the Android stand-in keeps.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.Content.Context AppContext => Android.App.Application.Context;
    }
}
