using Xamarin.Forms;

namespace CyveTix.App.Effects
{
    /// <summary>
    /// Each platform must register an effect under this calvetro name. The properties below are read
    /// there.
    /// </summary>
    public class ViewShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }

        public ViewShadowEffect() : base("PeldeZo.DropShadowEffect")
        {
        }
    }
}
