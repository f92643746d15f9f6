/*
 * A screen that lists the available ways to open one or more attachments and gives the attachments
 * to the option the user taps. Each time it appears, it closes the page menu and rebuilds Handlers
 * from every IOpenInHandler resolved from the container whose IsAvailable is true. Parameter
 * carries the attachments, and FileNameLabel shows the decoded name of the first one. A tap logs
 * an analytics event, navigates back, and then calls the tapped handler's OpenAttachments with
 * Parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
	/// <summary>
	/// Pairs an attachment's raw bytes with its file name. FileNameLabel URL-decodes that name for
	/// display.
	/// </summary>
	public class AttachmentData
	{
		public byte[] Attachment { get; set; }
		public string FileName { get; set; }
	}

	public class OpenInViewModel: BaseViewModel, IOpenInViewModel
	{
		private readonly ICoreApplicationInfo _applicationInfo;
		private readonly INavigationService _navigationService;

		public OpenInViewModel(
			INavigationService navigationService,
			ICoreApplicationInfo applicationInfo)
		{
			AnalyticsScreenName = "OpenInView";
			_applicationInfo = applicationInfo;
			_navigationService = navigationService;

			TapCommand = new Command<OpenInCellModel>(HandleTap);
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
			_page.CloseMenu();
			// The list is rebuilt on every appearing, so each handler's IsAvailable is checked
			// again.
			GetData();
		}
		
		private void GetData()
		{
			IntroText = _applicationInfo.OpenInIntroText;

			// Assigning a new collection raises a single Handlers change, not one event per
			// removed item.
			Handlers = new System.Collections.ObjectModel.ObservableCollection<OpenInCellModel>();

			// ResolveMany yields every registered handler. Unavailable ones are skipped, and the
			// rest keep the container's order.
			foreach (var item in IoC.Container.ResolveMany<IOpenInHandler>().Where(o => o.IsAvailable))
			{
				var model = new OpenInCellModel(item.Title, item);
				Handlers.Add(model);
			}

			IsLoading = false;
		}

		private string _introText;
		public string IntroText
		{
			get => _introText;
			set
			{
				if (Equals(_introText, value))
					return;
				_introText = value;
				OnPropertyChanged(nameof(IntroText));
			}
		}

		private System.Collections.ObjectModel.ObservableCollection<OpenInCellModel> _handlers;
		public System.Collections.ObjectModel.ObservableCollection<OpenInCellModel> Handlers
		{
			get => _handlers;
			set
			{
				if (Equals(_handlers, value))
					return;
				_handlers = value;
				OnPropertyChanged(nameof(Handlers));
			}
		}

		private List<AttachmentData> _fileToOpen;
		public List<AttachmentData> Parameter
		{
			get => _fileToOpen;
			set
			{
				if (Equals(_fileToOpen, value))
					return;
				_fileToOpen = value;
				// FileNameLabel is computed from Parameter, so its change is announced too.
				OnPropertyChanged(nameof(FileNameLabel));
				OnPropertyChanged(nameof(Parameter));
			}
		}

		/// <summary>
		/// Gives null when Parameter is null or empty. Otherwise "My%20File.pdf" becomes "My
		/// File.pdf"; '+' also decodes to a space.
		/// </summary>
		public string FileNameLabel => HttpUtility.UrlDecode(Parameter?.FirstOrDefault()?.FileName);
		public Stream AttachmentIcon => SvgIconLoader.GetStream(AttachmentIcons.Default);
		private ICommand _tapCommand;
		public ICommand TapCommand
		{
			get => _tapCommand;
			set
			{
				if (Equals(_tapCommand, value))
					return;
				_tapCommand = value;
				OnPropertyChanged(nameof(TapCommand));
			}
		}

		private void HandleTap(OpenInCellModel cell)
		{
			if (cell.Handler != null)
			{
				// The event name is "ItemTapped" followed directly by the handler's Identifier.
				AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped" + cell.Handler.Identifier);
				// The screen is left before the handler runs. A cell with no Handler does nothing.
				_navigationService.GoBack();
				cell.Handler.OpenAttachments(Parameter);
			}
		}
	}
}
