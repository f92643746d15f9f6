/*
 * Event data that carries a rating as the public Score field.
 */
using System;

namespace Calvetro.FieldService.ViewModels
{
	public class RatingEventArgs : EventArgs
	{
		public RatingEventArgs()
		{
		}

		public int Score;
	}
}
