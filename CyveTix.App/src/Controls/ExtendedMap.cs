using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A map with numbered pins and a radius circle around a position (the nearby screen). The
    /// platform renderer draws CustomPins and the circle, and reports a tap on a pin through
    /// InvokePinTapped with the pin's MarkerId as text.
    /// </summary>
    public class ExtendedMap : Map
    {
        public static readonly BindableProperty ShowCircleProperty =
            BindableProperty.Create(nameof(ShowCircle), typeof(bool), typeof(ExtendedMap), false);

        public static readonly BindableProperty CirclePositionProperty =
            BindableProperty.Create(nameof(CirclePosition), typeof(Position), typeof(ExtendedMap), default(Position));

        /// <summary>
        /// In kilometres.
        /// </summary>
        public static readonly BindableProperty CircleRadiusProperty =
            BindableProperty.Create(nameof(CircleRadius), typeof(double), typeof(ExtendedMap), 0d);

        public static readonly BindableProperty CustomPinsProperty =
            BindableProperty.Create(nameof(CustomPins), typeof(List<Pin>), typeof(ExtendedMap));

        /// <summary>
        /// The MarkerId (as text) of the pin to centre on and open.
        /// </summary>
        public static readonly BindableProperty HighlightedPinIdentifierProperty =
            BindableProperty.Create(nameof(HighlightedPinIdentifier), typeof(string), typeof(ExtendedMap));

        public event EventHandler<string> PinTapped;

        public bool ShowCircle
        {
            get => (bool)GetValue(ShowCircleProperty);
            set => SetValue(ShowCircleProperty, value);
        }

        public Position CirclePosition
        {
            get => (Position)GetValue(CirclePositionProperty);
            set => SetValue(CirclePositionProperty, value);
        }

        public double CircleRadius
        {
            get => (double)GetValue(CircleRadiusProperty);
            set => SetValue(CircleRadiusProperty, value);
        }

        public List<Pin> CustomPins
        {
            get => (List<Pin>)GetValue(CustomPinsProperty);
            set => SetValue(CustomPinsProperty, value);
        }

        public string HighlightedPinIdentifier
        {
            get => (string)GetValue(HighlightedPinIdentifierProperty);
            set => SetValue(HighlightedPinIdentifierProperty, value);
        }

        public void InvokePinTapped(string identifier)
        {
            PinTapped?.Invoke(this, identifier);
        }
    }
}
