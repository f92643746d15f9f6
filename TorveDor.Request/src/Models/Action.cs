/*
 * Holds one action's name, caption, icon stream and the column and row where it is placed.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace TorveDor.Request.Models
{
    public class Action
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// Null when Caption is null; otherwise the caption in culture-invariant upper case.
        /// </summary>
        public string CaptionInCaps => Caption?.ToUpperInvariant();
        public Stream Icon { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
    }
}
