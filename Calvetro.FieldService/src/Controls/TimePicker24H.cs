/*
 * Subclasses TimePicker and adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls
{
	public class TimePicker24H : TimePicker
	{
		public TimePicker24H()
		{
		}
	}
}
