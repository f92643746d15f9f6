/*
 * Holds the bindable state of one tile in an attachment list: a picture, a file attachment or an
 * add button, depending on which flags the owner sets. The PropertyChanged weaver adds change
 * notification to its properties. The two commands only raise events, leaving deletion and adding
 * to whoever subscribes.
 */
using TorveDor.Social.Helpers;
using PropertyChanged;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Social.Models
{
    [AddINotifyPropertyChangedInterface]
    public class AttachedObjectContainer
    {
        public event EventHandler<AttachedObjectContainer> DeleteImage;
        public event EventHandler AddImage;

        public AttachedObjectContainer()
        {
            DeleteImageCommand = new Command(HandleAction);
            AddImageCommand = new Command(HandleAdd);
        }

        void HandleAction(object obj)
        {
            // Passes itself as both sender and argument, so subscribers get the tile already typed
            // without casting the sender.
            DeleteImage?.Invoke(this, this);
        }

        private void HandleAdd()
        {
            AddImage?.Invoke(this, null);
        }

        public Guid FeedID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Identifier { get; set; }
        public SocialAttachmentType Type { get; set; }


        public ImageSource Picture { get; set; }



        public bool IsSaving { get; set; }


        public Stream DeleteIconSource { get; set; }


        public Stream AttachmentIconSource { get; set; }

        public Color AttachmentIconColor { get; set; }

        public Stream AddImageSource { get; set; }

        public bool IsPhoto { get; set; }

        public bool IsAttachment { get; set; }

        /// <summary>
        /// Stored rather than computed from IsPhoto and IsAttachment, so the owner must keep it in
        /// step with them.
        /// </summary>
        public bool IsPhotoOrAttachment { get; set; }

        public bool IsAddButton { get; set; }

        public ICommand DeleteImageCommand { get; set; }
        public ICommand AddImageCommand { get; set; }
    }
}
