/*
 * Adapts a typed Action<T>, and optionally a Func<T, bool>, to the untyped Xamarin.Forms Command.
 * IsValidParameter guards every cast, so a parameter of the wrong type makes Execute do nothing
 * and CanExecute return false instead of throwing.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(
                o =>
                {
                    if (!IsValidParameter(o))
                    {
                        return;
                    }

                    execute((T)o);
                })
        {
            // The base constructor has already captured the wrapping lambda, so a null delegate is
            // caught only here; without this check it would fail later, on the first execute.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(
                o =>
                {
                    if (!IsValidParameter(o))
                    {
                        return;
                    }

                    execute((T)o);
                },
                o =>
                {
                    return IsValidParameter(o) && canExecute((T)o);
                })
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        private static bool IsValidParameter(object o)
        {
            if (o != null)
            {
                return o is T;
            }

            // Null is valid only when T can hold it: for Command<int?> null passes and casts to a
            // null int?, but for Command<int> it is rejected because (int)null would throw.
            var t = typeof(T);

            if (Nullable.GetUnderlyingType(t) != null)
            {
                return true;
            }

            return !t.GetTypeInfo().IsValueType;
        }
    }
}
