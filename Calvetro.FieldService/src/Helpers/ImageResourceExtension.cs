/*
 * XAML markup extension that turns a Source string written in markup into an image loaded from the
 * embedded resource of that name; a missing Source yields no image.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Helpers
{
	[ContentProperty (nameof(Source))]
	public class ImageResourceExtension : IMarkupExtension 
	{
		public string Source { get; set; }

		public object ProvideValue (IServiceProvider serviceProvider)
		{
			if (Source == null) 
			{
				return null;
			}

			return ImageSource.FromResource (Source);
		}
	}
}
