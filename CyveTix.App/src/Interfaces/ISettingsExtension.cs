/*
 * An extra settings entry with captions, a page type to open, how to open it, and whether to show
 * it.
 */
using System;

namespace CyveTix.App.Interfaces
{
	public interface ISettingsExtension
	{
		string Caption { get; }

		string SubCaption { get; }

		Type DetailsPage { get; }

		NavigationType NavigationType { get; }

		bool showSetting { get; }
	}

	/// <summary>
	/// The three ways a settings page can be opened.
	/// </summary>
	public enum NavigationType
	{
		Drawer,
		Popopover,
		Navigation,

		/// <summary>
		/// The same as Popopover.
		/// </summary>
		Popup = Popopover
	}
}
