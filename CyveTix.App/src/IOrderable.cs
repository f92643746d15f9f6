/*
 * Contract for lists whose items can be moved by index, with an event raised when the order
 * changes.
 */
using System;

namespace CyveTix.App
{
    public interface IOrderable
    {
        event EventHandler OrderChanged;

        void ChangeOrdinal(int oldIndex, int newIndex);
    }
}
