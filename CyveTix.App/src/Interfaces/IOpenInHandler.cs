/*
 * An app or target that opens a list of attachments; it has a title, icon, availability flag and
 * identifier.
 */
using System.Collections.Generic;
using System.IO;
using CyveTix.App.ViewModels;

namespace CyveTix.App.Interfaces
{
    public interface IOpenInHandler
    {
        string Title { get; }

        Stream Icon { get; }

        void OpenAttachments(List<AttachmentData> attachments);

        bool IsAvailable { get; }

        string Identifier { get; }
    }
}
