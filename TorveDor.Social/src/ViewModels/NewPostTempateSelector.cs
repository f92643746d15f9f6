/*
 * Chooses the view for each step of writing a new social post by checking the type of the bound
 * view model. The three templates are built once in the constructor and reused.
 */
using TorveDor.Social.Views;
using Xamarin.Forms;

namespace TorveDor.Social.ViewModels
{
	public class NewPostTempateSelector : DataTemplateSelector
	{
		private readonly DataTemplate _firstPageTemplate;
		private readonly DataTemplate _selectUsersTemplate;
		private readonly DataTemplate _selectEnitytTemplate;



		public NewPostTempateSelector()
		{
			_firstPageTemplate = new DataTemplate(typeof(NewSocialPostView));
			_selectUsersTemplate = new DataTemplate(typeof(NewSocialPostSelectReceiversView));
			_selectEnitytTemplate = new DataTemplate(typeof(NewSocialPostSelectEntityView));

		}

		/// <summary>
		/// Type checks run in order. Any other item, null included, falls back to the first page
		/// template.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item is NewSocialPostViewModel)
			{
				return _firstPageTemplate;
			}

			if (item is NewSocialPostSelectReceiversViewModel)
			{
				return _selectUsersTemplate;
			}
			
			if (item is NewSocialPostSelectEntityViewModel)
			{
				return _selectEnitytTemplate;
			}
			return _firstPageTemplate;
		}
	}
}
