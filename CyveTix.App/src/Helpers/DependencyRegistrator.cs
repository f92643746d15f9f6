/*
 * Registers services and view models in a DryIoc container, and for view models also tells the
 * navigation service which views belong to each view-model interface. The RegisterViewModel
 * variants pair a container registration of interface to view model with a navigation registration
 * of that interface to one view, or to separate phone and tablet views, so the two registrations
 * stay in step. The Register overloads wrap a Type-based, generic or Made-based implementation in
 * a ReflectionFactory before handing it to the container. Unregister removes a registration
 * together with its cached resolutions.
 */
using System;
using DryIoc;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    public class DependencyRegistrator : IDependencyRegistrator
    {
        private readonly IContainer _container;
        private readonly INavigationService _navigationService;

        public DependencyRegistrator(IContainer container, INavigationService navigationService)
        {
            _container = container;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Only entities with a card configuration get a view model and views. Every entity is
        /// stored as an ICalvetroEntity instance under its EntityName key, so two entities with the
        /// same name share one key.
        /// </summary>
        public void RegisterEntity(CalvetroEntity entity)
        {
            if (entity.CardConfiguration != null)
            {
                _container.Register(entity.CardConfiguration.Interface, entity.CardConfiguration.ViewModel);
                _navigationService.Register(entity.CardConfiguration.Interface, entity.CardConfiguration.PhoneView, entity.CardConfiguration.TabletView);
            }
            _container.RegisterInstance<ICalvetroEntity>(entity, serviceKey: entity.EntityName);
        }

        public void RegisterViewModel<TInterface, TViewModel, TPhoneView, TTabletView>()
            where TPhoneView : ContentView
            where TTabletView : ContentView
        {
            // No reuse is passed, so the container's default reuse applies to the view model.
            _container.Register(typeof(TInterface), typeof(TViewModel));
            _navigationService.Register(typeof(TInterface), typeof(TPhoneView), typeof(TTabletView));
        }

        public void RegisterViewModel<TInterface, TViewModel, TView>()
            where TView : ContentView
        {
            _container.Register(typeof(TInterface), typeof(TViewModel));
            _navigationService.Register(typeof(TInterface), typeof(TView));
        }

        /// <summary>
        /// Same steps as the single-view RegisterViewModel, with the view model constrained to
        /// BasePopupViewModel.
        /// </summary>
        public void RegisterPopupViewModel<TInterface, TViewModel, TView>()
            where TViewModel : BasePopupViewModel
            where TView : ContentView
        {
            _container.Register(typeof(TInterface), typeof(TViewModel));
            _navigationService.Register(typeof(TInterface), typeof(TView));
        }

        #region Type

        /// <summary>
        /// The default AppendNotKeyed adds another default registration for the service type, while
        /// reusing a serviceKey that is already registered makes the container throw.
        /// </summary>
        public void Register(
            Type serviceType,
            Factory factory,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
        {
            // The final false makes the container check at registration time that the factory's
            // implementation fits serviceType, since nothing at compile time guarantees it.
            _container.Register(factory, serviceType, serviceKey, ifAlreadyRegistered, false);
        }

        public void Register(
            Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
        {
            var reflectionFactory = ReflectionFactory.Of(implementationType, reuse, made, setup);
            _container.Register(reflectionFactory, serviceType, serviceKey, ifAlreadyRegistered, false);
        }

        public void Register(
            Type serviceAndMayBeImplementationType,
            IReuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
        {
            var reflectionFactory =
                ReflectionFactory.Of(serviceAndMayBeImplementationType, reuse, made, setup);
            // The one type serves as both the service and the implementation.
            _container.Register(reflectionFactory, serviceAndMayBeImplementationType, serviceKey, ifAlreadyRegistered,
                false);
        }

        #endregion Type

        #region Generic

        public void Register<TService, TImplementation>(
            IReuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
            where TImplementation : TService
        {
            var factory = ReflectionFactory.Of(typeof(TImplementation), reuse, made, setup);
            // true skips that check, because the where constraint already proves that
            // TImplementation is a TService.
            _container.Register(factory, typeof(TService), serviceKey, ifAlreadyRegistered, true);
        }

        public void Register<TImplementation>(
            IReuse reuse = null, Made made = null, Setup setup = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
        {
            this.Register<TImplementation, TImplementation>(reuse, made, setup, ifAlreadyRegistered, serviceKey);
        }

        #endregion Generic

        #region Func

        public void Register<TService, TMadeResult>(
            Made.TypedMade<TMadeResult> made,
            IReuse reuse = null, Setup setup = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
            where TMadeResult : TService
        {
            // No implementation type is given; the object comes from the factory method or
            // expression in made, whose result type is constrained to TService.
            var factory = ReflectionFactory.Of(null, reuse, made, setup);
            _container.Register(factory, typeof(TService), serviceKey, ifAlreadyRegistered, true);
        }

        public void Register<TService>(
            Made.TypedMade<TService> made,
            IReuse reuse = null, Setup setup = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed,
            object serviceKey = null)
        {
            this.Register<TService, TService>(made, reuse, setup, ifAlreadyRegistered, serviceKey);
        }

        #endregion Func

        #region Instance

        public void RegisterInstance(Type serviceType, object instance)
        {
            // No service key is passed, so this registers the instance for serviceType without a
            // key.
            _container.RegisterInstance(serviceType, instance);
        }

        public void RegisterInstance<TService>(TService instance)
        {
            _container.RegisterInstance(typeof(TService), instance);
        }

        #endregion Instance

        public void Unregister<TInterface>()
        {
            _container.Unregister<TInterface>();
            // Clearing the cache after unregistering stops already compiled resolutions from still
            // producing the removed implementation.
            _container.ClearCache<TInterface>();
        }
    }
}
