using CyveTix.App.Helpers;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Opportunity.Views;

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
			Register(registrator, true);
		}
		
		/// <summary>
		/// Registers the classes of the <see cref="OpportunityModule"/> in the provided <paramref name="registrator"/>.
		/// </summary>
		/// <param name="registrator">Registrator to be extended.</param>
		/// <param name="simple">Whether simple mode is used.</param>
		public static void Register(IDependencyRegistrator registrator, bool simple = false)
		{
			// Each page view model is paired with its view, so navigation can resolve the page
			// from the interface.
			registrator.RegisterViewModel<IOpportunitiesViewModel, OpportunitiesViewModel, OpportunitiesView>();
			registrator.RegisterViewModel<IOpportunityWonLostViewModel, OpportunityWonLostViewModel, OpportunityWonLostView>();
			registrator.RegisterViewModel<IEditOpportunityViewModel, EditOpportunityViewModel, EditOpportunityView>();
			// These two are registered as popups rather than pages, so they must be opened through
			// popup navigation.
			registrator.RegisterPopupViewModel<IOpportunityLostViewModel, OpportunityLostViewModel, OpportunityLostView>();
			registrator.RegisterPopupViewModel<IOpportunityLostBrowserViewModel, OpportunityLostBrowserViewModel, OpportunityLostBrowserView>();

			// Repositories and the settings data source are registered without a view.
			registrator.Register<IOpportunityRepository, OpportunityRepository>();
			registrator.Register<IOpportunityContactRepository, OpportunityContactRepository>();
			registrator.Register<IOpportunitySettingsDataSource, OportunitySettingsDataSource>();
		}
	}
}
