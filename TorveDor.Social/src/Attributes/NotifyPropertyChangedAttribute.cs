using System;

namespace CyveTix.Attributes
{
    /// <summary>
    /// Marks a property whose changes are announced to bindings. The class implements
    /// INotifyPropertyChanged, so PropertyChanged.Fody weaves the notification into the setter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotifyPropertyChangedAttribute : Attribute
    {
    }
}
