// Stand-in for FFImageLoading.Svg.Forms.SvgImageSource: an image source whose stream holds SVG markup.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// Reads its SVG from a fresh stream on each load, as a StreamImageSource does.
    /// </summary>
    public class SvgImageSource : StreamImageSource
    {
        public static SvgImageSource FromStream(Func<Stream> streamFunc)
        {
            return new SvgImageSource { Stream = token => Task.Run(streamFunc, token) };
        }
    }
}
