// Stands in for ImTools, the immutable-collections namespace that ships inside DryIoc. A part
// imports it and uses nothing from it; this type only makes the namespace exist.
namespace ImTools
{
    internal static class NamespaceMarker
    {
    }
}
