/*
 * A popup lists the email addresses passed in EmailBrowserParameter, and a tap reports the chosen
 * address through the parameter's EmailSelected handler before closing. The parameter must be set
 * before initialization, since OnInitialized reads the list from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Survey.Models;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
	public class EmailBrowserParameter
	{
		public List<EmailAddress> EmailAddresses { get; set; }

		/// <summary>
		/// A public delegate field rather than an event, assigned by the caller and invoked from
		/// HandleTapCommand.
		/// </summary>
		public EventHandler<EmailAddress> EmailSelected;
	}

	public class EmailBrowserViewModel : BasePopupViewModel, IEmailBrowserViewModel
	{
		private readonly INavigationService _navigationService;

		public EmailBrowserViewModel(INavigationService navigationService)
		{
			TapCommand = new Command<EmailAddress>(HandleTapCommand);
			_navigationService = navigationService;
			SetTitle(Translator.Translate("39343", "Email"));
		}

		/// <summary>
		/// The popup closes even when there is no parameter or no handler to notify.
		/// </summary>
		private void HandleTapCommand(EmailAddress obj)
		{
			Parameter?.EmailSelected?.Invoke(this, obj);
			Close(true);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// With no parameter or an empty list, EmailAddresses stays unset and the no-data state
			// is shown.
			if (Parameter != null && Parameter.EmailAddresses.Count > 0)
			{
				EmailAddresses = Parameter.EmailAddresses;
			}
			else
			{
				CheckNoDataFound(0);
			}
		}
		
		/// <summary>
		/// Two instances compare equal when their navigation services are equal under the default
		/// comparer.
		/// </summary>
		public override bool Equals(object obj)
		{
			var item = obj as EmailBrowserViewModel;

			if (item == null)
			{
				return false;
			}

			return EqualityComparer<INavigationService>.Default.Equals(_navigationService, item._navigationService);
		}

		private EmailBrowserParameter _parameter;

		public EmailBrowserParameter Parameter
		{
			get => _parameter;
			set => SetProperty(ref _parameter, value);
		}

		private ICommand _tapCommand;

		public ICommand TapCommand
		{
			get => _tapCommand;
			set => SetProperty(ref _tapCommand, value);
		}

		private List<EmailAddress> _emailAddresses;

		public List<EmailAddress> EmailAddresses
		{
			get => _emailAddresses;
			set => SetProperty(ref _emailAddresses, value);
		}
	}
}
