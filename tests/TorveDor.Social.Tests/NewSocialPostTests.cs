/*
 * Drives the new-post view model with a camera parameter carrying two files, on a post already
 * linked to project P1. Prepare starts the uploads, and each file becomes a photo-typed entity
 * marked IsSaving until its upload ends, so the test waits for that flag to clear.
 * FakeExternalDataSource records each upload as the endpoint plus the file name and returns a new
 * Guid as its id. Cancelling removes the uploaded files, empties the picked images and shows the
 * tab bar again, leaving only the project link.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.ViewModels;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using TorveDor.Social.Repositories;
using TorveDor.Social.ViewModels;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// "Share an update" with files shared into the app: they are uploaded and become the post's
    /// attachments; cancelling drops them but keeps the project the post belongs to.
    /// </summary>
    [Collection("Device database")]
    public class NewSocialPostTests
    {
        [Fact]
        public async Task SharedFilesAreUploadedAsTheAttachmentsOfThePost()
        {
            Phone.Start();
            var server = new FakeExternalDataSource();
            var app = FakeApplicationInfo.Create(262);
            var page = new NewSocialPostViewModel(new SocialRepository(null, server, null, app, null), app)
            {
                PostData = new SocialPostData { Receivers = new List<SocialReceiver>() },
                Parameter = new PostParameter
                {
                    Type = NewPostType.Camera,
                    ProjectId = "P1",
                    Data = new List<AttachmentData>
                    {
                        new AttachmentData { FileName = "photo.jpg", Attachment = new byte[] { 1, 2, 3 } },
                        new AttachmentData { FileName = "notes.pdf", Attachment = new byte[] { 4 } }
                    }
                }
            };
            // The project link is in place before Prepare, so the test can show it survives the
            // cancel.
            page.PostData.SelectedEntities = new List<AttachedObjectContainer> { new AttachedObjectContainer { Type = SocialAttachmentType.project, Identifier = "P1" } };

            page.Prepare();
            for (var i = 0; i < 100 && page.PostData.SelectedEntities.Any(e => e.IsSaving); i++)
            {
                await Task.Delay(20);
            }

            // Both files carry the photo type, but the jpg reports IsPhoto and the pdf
            // IsAttachment, so the kind is told apart per file.
            var files = page.PostData.SelectedEntities.Where(e => e.Type == SocialAttachmentType.photo).ToList();
            Assert.Equal(new[] { "photo.jpg", "notes.pdf" }, files.Select(f => f.Title));
            Assert.All(files, f => Assert.False(string.IsNullOrEmpty(f.Identifier)));
            Assert.True(files[0].IsPhoto);
            Assert.True(files[1].IsAttachment);
            // Every uploaded file carries the same FeedID, the one post the attachments are added
            // to.
            Assert.Single(files.Select(f => f.FeedID).Distinct());
            Assert.Equal(2, server.Asked.Count(a => a.StartsWith("api/feed/addAttachment/")));
            // After the uploaded files, the image strip ends with an add button.
            Assert.True(page.SelectedImages.Last().IsAddButton);

            page.CancelAddCommand.Execute(null);

            Assert.Equal("P1", page.PostData.SelectedEntities.Single().Identifier);
            Assert.Empty(page.SelectedImages);
            Assert.True(page.IsTabBarVisible);
        }
    }
}
