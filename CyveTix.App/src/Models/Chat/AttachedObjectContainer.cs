
/*
 * Represents one tile in a chat attachment list, which is a photo, an attachment or the add
 * button, as a bindable model whose commands only raise events for an owner to handle. The class
 * attribute weaves change notification into the auto-properties.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace CyveTix.App.Models.Chat
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class AttachedObjectContainer
    {
        public event System.EventHandler<AttachedObjectContainer> DeleteImage;
        public event System.EventHandler AddImage;
        public event System.EventHandler<AttachedObjectContainer> ImageSelected;

        public AttachedObjectContainer()
        {
            // Commands are built once here, so an owner must subscribe to the events before they
            // fire; with no subscriber, execution does nothing.
            DeleteImageCommand = new Xamarin.Forms.Command(HandleAction);
            AddImageCommand = new Xamarin.Forms.Command(HandleAdd);
            ImageSelectedCommand = new Xamarin.Forms.Command(HandleSelected);
        }

        private void HandleSelected(object obj)
        {
            // The container passes itself as both sender and argument so the handler knows which
            // tile was tapped.
            ImageSelected?.Invoke(this, this);
        }

        private void HandleAction(object obj)
        {
            DeleteImage?.Invoke(this, this);
        }
        private void HandleAdd()
        {
            // The add button has no item identity, so no arguments are sent.
            AddImage?.Invoke(this, null);
        }

        public System.Guid FeedID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Identifier { get; set; }
        public ChatAttachmentType Type { get; set; }
        public ImageSource Picture { get; set; }
        public bool IsSaving { get; set; }

        public System.IO.Stream DeleteIconSource { get; set; }
        public System.IO.Stream AttachmentIconSource { get; set; }
        public Xamarin.Forms.Color AttachmentIconColor { get; set; }
        public System.IO.Stream AddImageSource { get; set; }

        public bool IsPhoto { get; set; }
        public bool IsAttachment { get; set; }
        /// <summary>
        /// Not computed from IsPhoto or IsAttachment; whoever sets those must keep this in step.
        /// </summary>
        public bool IsPhotoOrAttachment { get; set; }
        public bool IsAddButton { get; set; }

        public System.Windows.Input.ICommand DeleteImageCommand { get; set; }
        public System.Windows.Input.ICommand AddImageCommand { get; set; }
        public System.Windows.Input.ICommand ImageSelectedCommand { get; set; }
    }
}
