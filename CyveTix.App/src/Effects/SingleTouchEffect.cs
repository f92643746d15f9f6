/*
 * Routing effect resolved by its effect name; TriggerStateChanged forwards a SingleTouchState to
 * StateChanged only when a handler is set.
 */
using System;
using Xamarin.Forms;

namespace CyveTix.App.Effects
{
    public class SingleTouchEffect : RoutingEffect
    {
        public Action<SingleTouchState> StateChanged { get; set; }

        public SingleTouchEffect() : base("PeldeZo.SingleTouchEffect")
        {
            
        }

        public void TriggerStateChanged(SingleTouchState state)
        {
            this.StateChanged?.Invoke(state);
        }
    }
}
