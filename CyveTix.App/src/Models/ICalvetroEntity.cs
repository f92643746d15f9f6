/*
 * Contract for a record type the app can open: its entity name, URL and URL parameter, its
 * parameter type and its card setup. MinimumServerVersion is nullable, so an entity does not have
 * to set one.
 */
using System;

namespace CyveTix.App.Models
{
	public interface ICalvetroEntity
	{
		string EntityName { get; }

		string Url { get; }

		string UrlParameter { get; }

		double? MinimumServerVersion { get; }

		Type UrlParameterType { get; }

		CardConfiguration CardConfiguration { get; set; }
	}
}
