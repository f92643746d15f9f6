/*
 * Carries the data for a new post: attachments, post type, an optional person and project, and the
 * receivers. All properties are settable and none is checked here.
 */
using System.Collections.Generic;
using TorveDor.Social.Models;

namespace TorveDor.Social.ViewModels
{
	public class PostParameter
	{
		public List<CyveTix.App.ViewModels.AttachmentData> Data { get; set; }
		public NewPostType Type { get; set; }

		public int? PersonId { get; set; }
		public string PersonFullName { get; set; }

		public string ProjectId { get; set; }
		public string ProjectName { get; set; }

		public List<SocialReceiver> Receivers { get; set; }

	}
}
