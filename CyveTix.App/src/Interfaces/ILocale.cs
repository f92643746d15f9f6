/*
 * Returns the device's current culture as a CultureInfo.
 */
using System.Globalization;

namespace CyveTix.App.Interfaces
{
	public interface ILocale
	{
		CultureInfo GetLocale();
	}
}
