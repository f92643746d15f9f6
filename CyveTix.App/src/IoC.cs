/*
 * Holds the app-wide DryIoc container that the helpers resolve services from; it is null until
 * something assigns it.
 */
namespace CyveTix.App
{
    public static class IoC
    {
        public static DryIoc.Container Container { get; set; }
    }
}
