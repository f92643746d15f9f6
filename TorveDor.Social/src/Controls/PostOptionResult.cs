/*
 * Carries the result of a post option: the post and reply ids, the chosen action, and error text.
 */
using System;
using CyveTix.App.Controls;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace TorveDor.Social.Controls
{
    public class PostOptionResult
    {
        public string PostId { get; set; }
        public string ReplyId { get; set; }
        public PostOptionsOverlay.PostAction Action { get; set; }
        public string Error { get; set; }
    }
}
