/*
 * Contract for one kind of chat attachment source: it has a title, an attachment type and an icon
 * stream. SelectEntity starts the pick with the navigation service, and the outcome comes back as
 * an EntityResult through EntityHandled.
 */
using System;
using System.IO;
using CyveTix.App.Helpers;
using CyveTix.App.Models.Chat;

namespace CyveTix.App.Interfaces
{
	public interface IChatEntityHandler
	{
		event EventHandler<EntityResult> EntityHandled;

		string EntityTitle { get; }

		ChatAttachmentType Type { get; }

		Stream Icon { get; }
		void SelectEntity(INavigationService navigationService);
	}
}
