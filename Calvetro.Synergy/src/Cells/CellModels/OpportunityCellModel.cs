/*
 * Holds the display state for one opportunity row bound to OpportunityCellView. Every settable
 * property follows one pattern: the setter returns early when the new value equals the stored one,
 * otherwise stores it and calls OnPropertyChanged with the property's name, so bound controls
 * refresh only on a real change. The model has no constructor or logic of its own; callers fill in
 * the properties after creating it, and the two visibility flags let the view hide the account and
 * stage parts. OpportunitiesIcon is the only derived member.
 */
using FFImageLoading.Forms;
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Models;
using Calvetro.Synergy.Cells.CellViews;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Helpers.Enums;
using PropertyChanged;
using Xamarin.Forms;

#nullable enable
namespace Calvetro.Synergy.Cells.CellModels
{
    /// <summary>
    /// The generic argument ties this model to OpportunityCellView; nullable annotations are
    /// enabled, so every reference property may hold null.
    /// </summary>
    public class OpportunityCellModel : BaseCellModel<OpportunityCellView>
    {
        private bool isOpportunity;
        private int? id;
        private string? description;
        private string? accountName;
        private string? opportunityDate;
        private string? amount;
        private string? stage;
        private Guid? requestId;
        private Stream? accountIcon;
        private bool accountVisibile;
        private bool stageVisible;

        public bool IsOpportunity
        {
            get { return isOpportunity; }
            set
            {
                if (isOpportunity == value) return;
                    isOpportunity = value;
                    OnPropertyChanged(nameof(IsOpportunity));
            }
        }

        public int? Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                    id = value;
                    OnPropertyChanged(nameof(Id));
            }
        }

        public string? Description
        {
            get { return description; }
            set
            {
                // Strings compare by value here, so assigning the same text again raises no
                // notification.
                if (description == value) return;
                    description = value;
                    OnPropertyChanged(nameof(Description));
            }
        }

        public string? AccountName
        {
            get { return accountName; }
            set
            {
                if (accountName == value) return;
                    accountName = value;
                    OnPropertyChanged(nameof(AccountName));
            }
        }

        public string? OpportunityDate
        {
            get { return opportunityDate; }
            set
            {
                if (opportunityDate == value) return;
                    opportunityDate = value;
                    OnPropertyChanged(nameof(OpportunityDate));
            }
        }

        public string? Amount
        {
            get { return amount; }
            set
            {
                if (amount == value) return;
                    amount = value;
                    OnPropertyChanged(nameof(Amount));
            }
        }

        public string? Stage
        {
            get { return stage; }
            set
            {
                if (stage == value) return;
                    stage = value;
                    OnPropertyChanged(nameof(Stage));
            }
        }

        public Guid? RequestId { get => requestId; set
        {
            // Lifted Guid? equality treats two nulls as equal, so clearing an already empty id
            // does nothing.
            if (requestId == value) return;
            requestId = value;
            OnPropertyChanged(nameof(RequestId));
        } }

        public Stream? AccountIcon { get => accountIcon; set
        {
            // Streams compare by reference, so a different stream with the same content still
            // counts as a change and notifies.
            if (accountIcon == value) return;
            accountIcon = value;
            OnPropertyChanged(nameof(AccountIcon));
        } }

        /// <summary>
        /// Computed on every read by SvgIconLoader from this type and the SynergyIcons.Opportunity
        /// key; nothing in this class raises a notification for it, so bindings read it when they
        /// first attach.
        /// </summary>
        public Stream? OpportunitiesIcon => SvgIconLoader.GetStream(GetType(), SynergyIcons.Opportunity);

        public bool AccountVisibile
        {
            get { return accountVisibile; }
            set
            {
                if (accountVisibile == value) return;
                accountVisibile = value;
                OnPropertyChanged(nameof(AccountVisibile));
            }
        }

        public bool StageVisible
        {
            get { return stageVisible; }
            set
            {
                if (stageVisible == value) return;
                stageVisible = value;
                OnPropertyChanged(nameof(StageVisible));
            }
        }
    }
}
