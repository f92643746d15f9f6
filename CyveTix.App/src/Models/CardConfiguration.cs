/*
 * Records the types that make up a card: a view-model interface, its view model, a phone view and
 * a tablet view, plus an optional list of monitor items. The base constructors are protected, so
 * instances come from the sealed generic subclasses. Those subclasses turn their type arguments
 * into Type values with typeof and pass them down.
 */
using System;
using System.Collections.Generic;

namespace CyveTix.App.Models
{
    public class CardConfiguration
    {
        #region Constructor & Destructor
        protected CardConfiguration(Type viewModelInterface, Type viewModel, Type phoneView, Type tabletView, List<MonitorItem> monitorItems = null)
        {
            Interface = viewModelInterface;
            ViewModel = viewModel;
            PhoneView = phoneView;
            TabletView = tabletView;
            // Null when no list is given. The caller's list reference is kept as is, so later
            // changes to that list show up here.
            MonitorItems = monitorItems;
        }

        /// <summary>
        /// Single-view form that passes the same view type as both PhoneView and TabletView.
        /// </summary>
        protected CardConfiguration(Type viewModelInterface, Type viewModel, Type view, List<MonitorItem> monitorItems = null) : this(viewModelInterface, viewModel, view, view, monitorItems)
        {
        }
        #endregion

        public Type Interface
        {
            get;
        }

        public Type ViewModel
        {
            get;
        }

        public Type PhoneView
        {
            get;
        }

        public Type TabletView
        {
            get;
        }

        public List<MonitorItem> MonitorItems
        {
            get;
        }
    }
    public sealed class CardConfiguration<TInterface, TViewModel, TPhoneView, TTabletView> : CardConfiguration
    {
        public CardConfiguration(List<MonitorItem> monitorItems = null): base(typeof(TInterface), typeof(TViewModel), typeof(TPhoneView), typeof(TTabletView), monitorItems)
        {
        }
    }
    /// <summary>
    /// Use this form when phone and tablet share one view; it goes through the single-view base
    /// constructor.
    /// </summary>
    public sealed class CardConfiguration<TInterface, TViewModel, TPhoneView> : CardConfiguration
    {
        public CardConfiguration(List<MonitorItem> monitorItems = null) : base(typeof(TInterface), typeof(TViewModel), typeof(TPhoneView), monitorItems)
        {
        }
    }
}
