/*
 * Backs a menu cell that switches field-service work between online and local mode. The
 * constructor wires the tap command and a ThemeChanged subscription, then starts Init without
 * awaiting it. Init resolves application info and the work repository from the container and sets
 * the starting mode from the repository's status. Each tap asks the repository for the status
 * again and may refuse the switch with a message. A switch that goes ahead stores the
 * FieldServiceLocal setting, sends "GoOnlineWithoutUpload" or "GoLocal" through MessagingCenter,
 * and calls UpdateVisuals to redraw the text, colours and ball.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.CellViews;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;
using Resolver = DryIoc.Resolver;


namespace Calvetro.FieldService.Controls.CellModels
{
	public class MenuFSOptionsCellModel: CyveTix.App.Controls.BaseCellModel<MenuFSOptionsCell>, IMenuCellModel
	{
		/// <summary>
		/// Cached mode, also read by the ThemeChanged handler to recolour without querying the
		/// repository.
		/// </summary>
		bool _isOnline;
		IApplicationInfo _appInfo;
		/// <summary>
		/// Seeded from server info in Init and overwritten with AdminLocalAllowed on every tap; it
		/// controls only whether the ball is shown.
		/// </summary>
		bool _allowLocal;
		IWorkRepository _repo;



		public void UpdateIcon()
		{
			
		}

		public string Identifier { get => "FieldServiceOptions"; }

		LayoutOptions _ballPos;

		/// <summary>
		/// End places the ball on the online side, Start on the local side.
		/// </summary>
		public LayoutOptions BallPos

		{
			get { return _ballPos; }
			set
			{
				if (EqualityComparer<LayoutOptions>.Default.Equals(_ballPos, value))
				{
					return;
				}

				_ballPos = value;
				OnPropertyChanged();
			}
		}

		

		public ICommand TapCommand { get; }

		/// <summary>
		/// Being async void, it cannot be awaited by Command, so every failure is routed to
		/// HandleException in the catch below.
		/// </summary>
		async void HandleTapCommand()
		{
			try
			{
				
				var result = await _repo.CheckStatus();
				_allowLocal = result.AdminLocalAllowed;
				// With no internet, a user who is online is warned about outdated data but still
				// proceeds to the local switch, while a local user is stopped from going online.
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					if (!result.IsLocal)
					{
						await CyveTix.App.Helpers.Utilities.ShowMessage(CyveTix.App.Helpers.Translator.TranslateToDo("Please be aware that you might be working with outdated data because your are not connected."));
					}
					else
					{
                        await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("43976", "You need to have an internet connection to switch to Online mode. "));
						return;
					}
				}
				var settings = Resolver.Resolve<CyveTix.DataSources.Interfaces.ISettings>(IoC.Container);
				if (result.IsLocal)
				{
					// Conflicts are checked before pending changes, so when both exist only the
					// conflict message appears and the mode stays local.
					if (result.HasConflicts)
					{
						await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42522", "Conflicts found during last update."));
						return;
					}

					if (result.HasPendingChanges)
					{
                        await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("43918", "You have local changes. Please update your work first to Calvetro Synergy Enterprise."));
						return;
					}
					IsOnline = true;
					// The setting is written after IsOnline changes and before subscribers receive
					// the message.
					settings?.SetBoolValue("FieldServiceLocal", false);
					NotificationService.ShowNotificationBarOnly(String.Empty, Translator.TranslateToDo("Switched to online mode"));
					MessagingCenter.Instance.Send(this, "GoOnlineWithoutUpload");
				}
				else
				{
					if (!result.AdminLocalAllowed)
					{
                        await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.Translate("42498", "Your administrator has to enable the use of working local in the mobile settings in Calvetro Synergy Enterprise."));
						return;
					}

					// Accepts server 262.1 and above, or 261.1 up to but not including 262.0; for
					// example 261.5 passes, while 262.0 and 261.0 skip the signature-report check.
					if (_appInfo.ServerInfo.ServerVersion >= 262.1 || (_appInfo.ServerInfo.ServerVersion >= 261.1 && _appInfo.ServerInfo.ServerVersion < 262d))
					{
						// A missing setting, a null value or a value whose text is empty all count
						// as undefined.
						var reportSetting = _appInfo.SynergySettings.FirstOrDefault((SynergySetting s) => s.Name.Equals("ReportMobileServicesWithSignature"));
						if (reportSetting == null || reportSetting.Value == null || string.IsNullOrEmpty(reportSetting.Value.ToString()))
						{
							// The dialog's result is negated: when ShowDialog returns false
							// (No), the method returns and the mode is not changed.
							if (!await CyveTix.App.Helpers.Utilities.ShowDialog(Translator.Translate("3749", "Warning"), Translator.TranslateToDo("You don't have the Report with signature defined in the settings. You will not be able to sync Signed jobs. Go local?"), Translator.Translate("1015", "Yes"), Translator.Translate("1014", "No")))
							{
								return;
							}
						}
					}

					settings?.SetBoolValue("FieldServiceLocal", true);
					IsOnline = false;
					NotificationService.ShowNotificationBarOnly(String.Empty, Translator.TranslateToDo("Switched to local mode"));
					MessagingCenter.Instance.Send(this, "GoLocal");
				}
				
				// Reached only after a completed switch; every early return leaves the visuals
				// unchanged.
				UpdateVisuals(IsOnline);
			}
		catch (Exception ex)
			{
				await CyveTix.App.Helpers.Utilities.HandleException(ex);
			}
		}

		bool _isBallVisible;
		public bool IsBallVisible
		{
			get { return _isBallVisible; }
			set
			{
				if (_isBallVisible == value)
				{
					return;
				}

				_isBallVisible = value;
				OnPropertyChanged();
			}
		}

		Color _statusColor;

		public Color StatusColor
		{
			get { return _statusColor; }
			set
			{
				if (_statusColor == value)
				{
					return;
				}

				_statusColor = value;
				OnPropertyChanged();
			}
		}

		Color _textColor;

		public Color TextColor
		{
			get { return _textColor; }
			set
			{
				if (_textColor == value)
				{
					return;
				}

				_textColor = value;
				OnPropertyChanged();
			}
		}

		public MenuFSOptionsCellModel() : base()
		{
			TapCommand = new Command(HandleTapCommand);
			// Colours are read from resources when UpdateVisuals runs, so a theme change needs
			// them applied again.
			MessagingCenter.Subscribe<IThemeChanged>(this, "ThemeChanged",sender =>
			{
				UpdateVisuals(_isOnline);
			}); 
			// Init is not awaited, so IsOnline stays false and the visuals stay unset until the
			// repository status arrives.
			Init();
		}

		/// <summary>
		/// A failure to resolve either service is reported to analytics instead of being thrown.
		/// </summary>
		public async void Init()
		{
			try
			{
				_appInfo = Resolver.Resolve<IApplicationInfo>(IoC.Container);
			}
			catch (Exception ex)
			{
				AnalyticsCore.SendException(ex, "MenuFSOptionsCellModel", "Init");
			}

			try
			{
				_repo = Resolver.Resolve<IWorkRepository>(IoC.Container);
			}
			catch(Exception ex)
            {
				AnalyticsCore.SendException(ex, "MenuFSOptionsCellModel", "Init");
            }

			_allowLocal = _appInfo.ServerInfo.EnableFieldServiceOffline;
			// The starting mode comes only from the repository's IsLocal flag; the persisted
			// setting is not read here.
			var result = await _repo.CheckStatus();
			IsOnline = !result.IsLocal;
			UpdateVisuals(IsOnline);
		}

		public bool IsOnline
		{
			get { return _isOnline; }
			set
			{
				if (_isOnline == value)
				{
					return;
				}

				_isOnline = value;
				OnPropertyChanged();
			}
		}

		private string _onlineText;
		public string OnlineText
		{
			get { return _onlineText; }
			set
			{
				if (string.Equals(_onlineText, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_onlineText = value;
				OnPropertyChanged();
			}
        }

		/// <summary>
		/// Errors from translation or resource lookup are ignored; the ball visibility below is
		/// still updated.
		/// </summary>
		void UpdateVisuals(bool isOnline)
		{
			try
			{
				if (isOnline)
				{
					OnlineText = Translator.Translate("26597", "Online");
					StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["GreenMedium"];
					TextColor =(Color)Xamarin.Forms.Application.Current.Resources["ButtonForeground"];
					BallPos = LayoutOptions.End;
				}
				else
				{
					OnlineText = Translator.Translate("32198", "Local");
					StatusColor = (Color)Xamarin.Forms.Application.Current.Resources["NeutralLight"];
					TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"];
					BallPos = LayoutOptions.Start;
				}
			}
			catch
			{
				
			}

			// The ball is hidden only when local mode is not allowed and the cell is online, for
			// example _allowLocal false with IsOnline true.
			IsBallVisible = _allowLocal || !IsOnline;


		}

	}
}
