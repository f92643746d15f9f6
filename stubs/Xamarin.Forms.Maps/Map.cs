// Stand-in for Xamarin.Forms.Maps (Map, Pin, Position, MapSpan, Distance, Geocoder, FormsMaps.Init):
// a plain view that keeps its region; no map is drawn and no address is looked up here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    /// <summary>A region of the map: its centre and its height and width in degrees.</summary>
    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>The region around center that reaches radius to each side.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            var circleAtLatitude = Math.Cos(center.Latitude * Math.PI / 180);
            var longitudeDegrees = circleAtLatitude > 0 ? Math.Min(360, latitudeDegrees / circleAtLatitude) : 360;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    public enum PinType
    {
        Generic
    }

    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        /// <summary>The caller's own id of the pin, read back by the renderer.</summary>
        public object MarkerId { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>The region shown, or null before the first MoveToRegion.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    /// <summary>
    /// Turns an address into positions. The phone's geocoding service isn't here, so no address is
    /// found and the caller takes its not-found path.
    /// </summary>
    public class Geocoder
    {
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            return Task.FromResult(Enumerable.Empty<Position>());
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Called by the Android head with its activity and bundle (kept untyped, so that shared code
        /// doesn't depend on the Android stand-in). The plain map needs no set-up.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
        }
    }
}
