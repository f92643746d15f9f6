/*
 * Wires the opportunity module into the app's dependency registrator. It pairs view-model
 * interfaces with their implementations and views, binds repository and settings data-source
 * interfaces to their classes, and then registers the opportunity and sales-forecast entities with
 * their card configurations. The three monitor items built near the end refer by interface to the
 * contact, document and request list view models registered earlier, so those registrations and
 * the card's monitor list must stay in step.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using TorveDor.Account.Constants;
using TorveDor.Opportunity.Constants;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Opportunity.Views;
using System.Collections.Generic;

namespace TorveDor.Opportunity
{
	/// <summary>
	/// This class is responsible for registering opportunity module classes.
	/// </summary>
	public static class OpportunityModule
	{
		/// <summary>
		/// Registers the classes of the module in the provided <paramref name="registrator"/>.
		/// </summary>
		/// <param name="registrator">Registrator to be extended</param>
		public static void RegisterBasic(IDependencyRegistrator registrator)
		{
			// Shares the full registration path with Register, passing true for the simple flag.
			Register(registrator, true);
		}
		
		/// <summary>
		/// Registers the classes of the <see cref="OpportunityModule"/> in the provided <paramref name="registrator"/>.
		/// </summary>
		/// <param name="registrator">Registrator to be extended.</param>
		/// <param name="simple">Whether simple mode is used.</param>
		public static void Register(IDependencyRegistrator registrator, bool simple = false)
		{
			// Each call ties a view-model interface to its implementation and to the view type
			// that displays it.
			registrator.RegisterViewModel<IOpportunitiesViewModel, OpportunitiesViewModel, OpportunitiesView>();
			registrator.RegisterViewModel<IOpportunityWonLostViewModel, OpportunityWonLostViewModel, OpportunityWonLostView>();
			registrator.RegisterViewModel<IEditOpportunityViewModel, EditOpportunityViewModel, EditOpportunityView>();
			// The lost-reason screens go through RegisterPopupViewModel rather than
			// RegisterViewModel, so they are registered as popups.
			registrator.RegisterPopupViewModel<IOpportunityLostViewModel, OpportunityLostViewModel, OpportunityLostView>();
			registrator.RegisterPopupViewModel<IOpportunityLostBrowserViewModel, OpportunityLostBrowserViewModel, OpportunityLostBrowserView>();

			// The card's tabs, opened from its monitor items.
			registrator.RegisterViewModel<IOpportunityContactListViewModel, OpportunityContactListViewModel, OpportunityContactListView>();
			registrator.RegisterViewModel<IOpportunityDocumentListViewModel, OpportunityDocumentListViewModel, OpportunityDocumentListView>();
			registrator.RegisterViewModel<IOpportunityRequestListViewModel, OpportunityRequestListViewModel, OpportunityRequestListView>();

			// Data access is registered as plain interface-to-class pairs, with no view attached.
			registrator.Register<IOpportunityRepository, OpportunityRepository>();
			registrator.Register<IOpportunityContactRepository, OpportunityContactRepository>();
			registrator.Register<ICRMDocumentsRepository, CRMDocumentsRepository>();
			registrator.Register<ICRMRequestRepository, CRMRequestRepository>();
			registrator.Register<IOpportunitySettingsDataSource, OportunitySettingsDataSource>();

			// The cards that NavigateToEntity opens for "Opportunity" and "SalesForecast".
			var monitorItems = new List<MonitorItem>
			{
				new OpportunityContactsMonitorItem
				{
					// ViewModelType holds the interface registered above for this tab, which links
					// the monitor item to its list view model; Identifier and Caption are fixed
					// literals.
					Identifier = "OpportunityContacts", Caption = "Contacts", TermId = "291",
					Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson),
					ViewModelType = typeof(IOpportunityContactListViewModel)
				},
				new OpportunityDocumentsMonitorItem
				{
					Identifier = "OpportunityDocuments", Caption = "Documents", TermId = "8550",
					Icon = SvgIconLoader.GetStream(CoreIcons.Document),
					ViewModelType = typeof(IOpportunityDocumentListViewModel)
				},
				new OpportunityRequestsMonitorItem
				{
					Identifier = "OpportunityRequests", Caption = "Requests", TermId = "17",
					Icon = SvgIconLoader.GetStream(typeof(OpportunityIcons), OpportunityIcons.Request),
					ViewModelType = typeof(IOpportunityRequestListViewModel)
				}
			};
			// The opportunity card gets separate phone and tablet view types and receives the
			// three monitor items as its tabs.
			registrator.RegisterEntity(new OpportunityEntity
			{
				CardConfiguration = new CardConfiguration<IOpportunityCardViewModel, OpportunityCardViewModel, OpportunityCardView, OpportunityCardViewTablet>(monitorItems)
			});
			// The sales-forecast card is built without a monitor-item list, unlike the opportunity
			// card.
			registrator.RegisterEntity(new SalesForecastEntity
			{
				CardConfiguration = new CardConfiguration<ISalesForecastViewModel, SalesForecastViewModel, SalesForecastView, SalesForecastViewTablet>()
			});
		}
	}
}
