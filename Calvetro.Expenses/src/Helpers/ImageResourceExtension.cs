/*
 * XAML markup extension that turns a resource name, given as its content, into an image source, or
 * null when no name is set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Expenses.Helpers
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
		public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
			if (Source == null) {
				return null;
			}

            // The cast selects the overload that takes an Assembly.
            return ImageSource.FromResource(Source, (System.Reflection.Assembly)null);
        }
    }
}
