/*
 * Holds one attachment's own Guid, the Guid of its document, and its file name and extension.
 */
using System;
namespace CyveTix.DataSources.DataModels;

public class AttachmentListItemData
{
    public Guid ID { get; set; }

    public Guid DocumentID { get; set; }

    public string AttachmentFileName { get; set; }

    public string AttachmentFileExtension { get; set; }
}
