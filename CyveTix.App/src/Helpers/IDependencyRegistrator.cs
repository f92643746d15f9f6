/*
 * Contract for registering types and instances with a DryIoc container. Most overloads follow
 * DryIoc's own Register signatures, with the same parameters and optional defaults, so calls can
 * pass reuse, Made, Setup and service keys straight through. Other methods register entities and
 * link a view-model interface and implementation to one view, to phone and tablet views, or to a
 * popup view. Unregister removes a registration by interface type.
 */
using System;
using DryIoc;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
	public interface IDependencyRegistrator
	{
		/// <summary>
		/// Takes only the interface type, so it is meant for services that were registered without
		/// a service key.
		/// </summary>
		void Unregister<TInterface>();

		/// <summary>
		/// Entities come as CalvetroEntity instances rather than type parameters.
		/// </summary>
		void RegisterEntity(CalvetroEntity entity);

		/// <summary>
		/// Registers separate phone and tablet views for one view model; both must derive from
		/// ContentView.
		/// </summary>
		void RegisterViewModel<TInterface, TViewModel, TPhoneView, TTabletView>()
			where TPhoneView : ContentView
			where TTabletView : ContentView;

		void RegisterViewModel<TInterface, TViewModel, TView>()
			where TView : ContentView;

		/// <summary>
		/// The view model must derive from BasePopupViewModel, which is the instance type the popup
		/// methods of INavigationService accept.
		/// </summary>
		void RegisterPopupViewModel<TInterface, TViewModel, TView>()
			where TViewModel : BasePopupViewModel
			where TView : ContentView;
		
		/// <summary>
		/// Each Register overload defaults to IfAlreadyRegistered.AppendNotKeyed, which adds
		/// another unkeyed registration instead of replacing the existing one.
		/// </summary>
		void Register(Type serviceType, Factory factory, IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed, object serviceKey = null);

		void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
			Setup setup = null, IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
			object serviceKey = null);

		void Register(Type serviceAndMayBeImplementationType, IReuse reuse = null, Made made = null, Setup setup = null,
			IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed, object serviceKey = null);

		void Register<TService, TImplementation>(IReuse reuse = null, Made made = null, Setup setup = null,
			IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed, object serviceKey = null)
			where TImplementation : TService;

		void Register<TImplementation>(IReuse reuse = null, Made made = null, Setup setup = null,
			IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed, object serviceKey = null);

		/// <summary>
		/// The TypedMade overloads register a service from a typed factory expression, not from an
		/// implementation type.
		/// </summary>
		void Register<TService, TMadeResult>(Made.TypedMade<TMadeResult> made, IReuse reuse = null,
			Setup setup = null, IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
			object serviceKey = null)
			where TMadeResult : TService;

		void Register<TService>(Made.TypedMade<TService> made, IReuse reuse = null, Setup setup = null,
			IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed, object serviceKey = null);

		/// <summary>
		/// Registers an object that already exists, either with an explicit service type or with
		/// the type inferred from the generic argument.
		/// </summary>
		void RegisterInstance(Type serviceType, object instance);

		void RegisterInstance<TService>(TService instance);
	}
}
