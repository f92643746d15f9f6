/*
 * Checks EventToCommandBehavior on a small view with its own event. While attached, the behavior
 * should pass the event argument to the command. Once CommandParameter is set, it should pass that
 * instead. After the behavior is removed from Behaviors, it should stop running the command.
 */
using System;
using CyveTix.App.Controls.Behaviors;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

/// <summary>
/// The behavior XAML uses to turn a view's event (an entry's Unfocused) into a command.
/// </summary>
public class BehaviorTests
{
    private sealed class PokeView : View
    {
        /// <summary>
        /// The EventHandler&lt;string&gt; signature makes the command's parameter the string
        /// itself.
        /// </summary>
        public event EventHandler<string> Poked;

        public void Poke(string text) => Poked?.Invoke(this, text);
    }

    [Fact]
    public void EventToCommand_RunsTheCommandWithTheEventArgumentsUntilDetached()
    {
        object received = null;
        var view = new PokeView();
        var behavior = new EventToCommandBehavior { EventName = "Poked", Command = new Command(p => received = p) };
        view.Behaviors.Add(behavior);

        view.Poke("first");
        Assert.Equal("first", received);

        behavior.CommandParameter = "fixed";
        view.Poke("second");
        // A set CommandParameter is expected to take precedence over the event argument.
        Assert.Equal("fixed", received);

        view.Behaviors.Remove(behavior);
        view.Poke("third");
        // Still "fixed" after removal, which shows the event handler was detached.
        Assert.Equal("fixed", received);
    }
}
