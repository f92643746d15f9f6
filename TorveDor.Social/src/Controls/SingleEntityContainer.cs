/*
 * Holds the display state for one attached social object shown as a single entity card. The
 * constructor stores the object and fills the name and subtitle through RefreshData. The caller
 * then calls LoadImage. LoadImage picks a default SVG icon stream by the object's type, then tries
 * the object's own image: an inline base64 data URI is decoded at once, and any other source is
 * loaded on a background task through ImageLoader. When no picture results,
 * LoadDefaultSpecialImages tries a stored employee image for persons. GetImage returns the default
 * image until one of these paths marks the load as done.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Models;
using TorveDor.Social.Constants;
using TorveDor.Social.Models;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Social.Controls
{
    /// <summary>
    /// The PropertyChanged weaver makes the auto-properties raise change notifications, so bindings
    /// see values set later by LoadImage, including those set inside the background loader
    /// callback.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SingleEntityContainer
    {
        /// <summary>
        /// Returned by GetImage while no load has finished; this is separate from the DefaultImage
        /// stream that LoadImage fills with a type-specific icon.
        /// </summary>
        private ImageSource _defaultImage;
        /// <summary>
        /// Set true once a load path has ended, even when no picture was found; from then on
        /// GetImage returns EntityImage, which may still be null.
        /// </summary>
        private bool _isImageLoaded;

        /// <summary>
        /// RefreshData runs here, but no image is loaded until the caller calls LoadImage.
        /// </summary>
        public SingleEntityContainer(BaseSocialAttachedObject attachedObject)
        {
            _defaultImage = ImageLoader.DefaultPhotoImage();
            AttachedObject = attachedObject;
            IsEntityImageVisible = true;
            RefreshData(attachedObject);
        }

        public bool IsSingleEntityImageVisible { get; set; }

        public bool IsDefaultImageVisible { get; set; }

        public Stream DefaultImage { get; set; }

        public ImageSource EntityImage { get; set; }

        public string EntityName { get; set; }

        public string EntitySubTitle { get; set; }

        public bool IsEntityImageVisible { get; set; }

        public BaseSocialAttachedObject AttachedObject { get; set; }

        public ImageSource GetImage()
        {
            return !_isImageLoaded ? _defaultImage : EntityImage;
        }

        public void LoadImage(Action<ImageSource> imageLoaded)
        {
            // The first matching type wins, both request kinds share the Request icon, and any
            // other type gets the camera icon.
            if (AttachedObject is SocialAttachedURL)
            {
                DefaultImage = SvgIconLoader.GetStream(CoreIcons.Website);
            }
            else if (AttachedObject is SocialAttachedProject)
            {
                // This branch resolves the icon resource against this control's runtime type,
                // where the branches below use typeof(SocialIcons).
                DefaultImage = SvgIconLoader.GetStream(GetType(), SocialIcons.Project);
            }
            else if (AttachedObject is SocialAttachedDocument)
            {
                DefaultImage = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Document);
            }
            else if (AttachedObject is SocialAttachedPerson)
            {
                DefaultImage = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Employee);
            }
            else if (AttachedObject is SocialAttachedRequest)
            {
                DefaultImage = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Request);
            }
            else if (AttachedObject is SocialAttachedEntityRequest)
            {
                DefaultImage = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Request);
            }
            else if (AttachedObject is SocialAttachedAccount)
            {
                DefaultImage = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Account);
            }
            else
            {
                DefaultImage = SvgIconLoader.GetStream(CoreIcons.Camera);
            }

            // AttachedObject is dereferenced here, so it must not be null when LoadImage is
            // called.
            string imageSource = AttachedObject.ImageSource;
            if (!string.IsNullOrEmpty(imageSource))
            {
                if (imageSource.StartsWith("data:image/"))
                {
                    // A malformed payload throws inside Convert.FromBase64String and is swallowed.
                    // The method then ends without setting any visibility flags or _isImageLoaded,
                    // and the fallback does not run.
                    try
                    {
                        // The type group matches lazily up to the first comma, and the data group
                        // takes the rest: for "data:image/png;base64,XYZ" the data group is "XYZ".
                        string base64 = Regex.Match(imageSource, @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value;
                        var bytes = Convert.FromBase64String(base64);
                        // The factory opens a new MemoryStream over the same byte array on every
                        // call, so the image source can be read more than once.
                        EntityImage = ImageSource.FromStream(() => new MemoryStream(bytes));
                        _isImageLoaded = true;
                        IsSingleEntityImageVisible = true;
                        IsDefaultImageVisible = false;
                        // The inline path returns without calling imageLoaded; callers see the
                        // picture only through the properties or GetImage.
                        return;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Fire-and-forget: LoadImage returns before the picture arrives, and the
                    // callback sets the properties and calls imageLoaded whenever ImageLoader
                    // invokes it.
                    Task.Run(() => ImageLoader.LoadImage(imageSource, (image, isLarge) =>
                    {
                        if (image != null)
                        {
                            EntityImage = image;
                            _isImageLoaded = true;
                            IsSingleEntityImageVisible = true;
                            IsDefaultImageVisible = false;
                            imageLoaded(EntityImage);
                        }
                        else
                        {
                            IsSingleEntityImageVisible = false;
                            IsDefaultImageVisible = true;
                            _isImageLoaded = true;
                        }
                        // This is true only after a null image, so the person fallback runs only
                        // when the remote load gives nothing.
                        if (IsDefaultImageVisible)
                        {
                            LoadDefaultSpecialImages(imageLoaded);
                        }
                    }
                    )).ConfigureAwait(false);
                    return;
                }
            }
            else
            {
                // With no image source, the load is marked done at once and the default icon is
                // shown before trying the person fallback.
                IsSingleEntityImageVisible = false;
                IsDefaultImageVisible = true;
                _isImageLoaded = true;
                if (IsDefaultImageVisible)
                {
                    LoadDefaultSpecialImages(imageLoaded);
                }
            }
        }

        /// <summary>
        /// Only persons get a lookup. For other types, EntityImage keeps its current value, so
        /// normally nothing changes and imageLoaded is not called.
        /// </summary>
        private void LoadDefaultSpecialImages(Action<ImageSource> imageLoaded)
        {
            var entity = AttachedObject as SocialAttachedPerson;
            if (entity != null)
            {
                // If no stored image exists for this PersonId, the default icon stays visible.
                EntityImage = ImageLoader.TryGetEmployeeImage(entity.PersonId);
            }
            if (EntityImage != null)
            {
                IsSingleEntityImageVisible = true;
                IsDefaultImageVisible = false;
                _isImageLoaded = true;

                imageLoaded(EntityImage);
            }
        }

        /// <summary>
        /// Checks types in a fixed order and the first successful cast wins; an unmatched type
        /// leaves EntityName and EntitySubTitle unchanged. AttachedObject is not updated here.
        /// </summary>
        public void RefreshData(BaseSocialAttachedObject attachedObject)
        {
            var group = attachedObject as SocialAttachedGroupInfo;
            if (group != null)
            {
                EntityName = group.Title;
                // The subtitle joins the formatted member count and the description with a comma,
                // such as "12 members, Design team".
                EntitySubTitle = group.MemberCountFormatted + ", " + group.GroupFullDescription;
                return;
            }
            var account = attachedObject as SocialAttachedAccount;
            if (account != null)
            {
                EntityName = account.Title;
                EntitySubTitle = account.AccountType;
                return;
            }
            var document = attachedObject as SocialAttachedDocument;
            if (document != null)
            {
                EntityName = document.Title;
                EntitySubTitle = string.Empty;
                return;
            }
            var url = attachedObject as SocialAttachedURL;
            if (url != null)
            {
                EntityName = url.Title;
                EntitySubTitle = url.Text;
                return;
            }
            var project = attachedObject as SocialAttachedProject;
            if (project != null)
            {
                EntityName = project.Title;
                EntitySubTitle = project.Manager;
                return;
            }
            var item = attachedObject as SocialAttachedWorkSpace;
            if (item != null)
            {
                EntityName = item.Title;
                EntitySubTitle = item.Description;
                return;
            }

            var person = attachedObject as SocialAttachedPerson;
            if (person != null)
            {
                EntityName = person.PersonTitle;
                EntitySubTitle = person.PersonJobTitle;
                return;
            }
            var entityRequest = attachedObject as SocialAttachedEntityRequest;
            if (entityRequest != null)
            {
                EntityName = entityRequest.RequestTitle;
                // The subtitle has the form "type : creator".
                EntitySubTitle = entityRequest.RequestType + " : " + entityRequest.RequestCreator;
                return;
            }
            var attachedItem = attachedObject as SocialAttachedItem;
            if (attachedItem != null)
            {
                EntityName = attachedItem.ItemTitle;
                // The creation date is appended with its default string conversion after the
                // creator.
                EntitySubTitle = attachedItem.ItemAssortment + " : " + attachedItem.ItemCreator + " " + attachedItem.ItemCreationDate;
                return;
            }
            var attachedOpportunity = attachedObject as SocialAttachedOpportunity;
            if (attachedOpportunity != null)
            {
                EntityName = attachedOpportunity.OppTitle;
                // This is the last branch, so it needs no return.
                EntitySubTitle = attachedOpportunity.OppAcct + " " + attachedOpportunity.OppOwner;
            }
        }
    }
}
