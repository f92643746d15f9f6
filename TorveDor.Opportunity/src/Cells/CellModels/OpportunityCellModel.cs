/*
 * Builds the display state of one opportunity row for OpportunityCellView from an
 * OpportunityListItem. The constructor copies and formats the item's fields once. After that, each
 * property keeps its value in a backing field and calls OnPropertyChanged, inherited from
 * BaseCellModel, only when the value actually changes. The visibility flags and the date and
 * amount texts are worked out in the constructor rather than on read, so later changes to the item
 * are not reflected. OpportunitiesIcon alone is computed on every read and never notifies.
 */
using System;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Cells.CellViews;
using TorveDor.Opportunity.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Opportunity.Cells.CellModels
{
    public class OpportunityCellModel : BaseCellModel<OpportunityCellView>
    {
        /// <summary>
        /// Fills the row from a list item. The account line is hidden when the list already
        /// belongs to one account; the date shown is the close date, or else the follow-up date.
        /// </summary>
        public OpportunityCellModel(OpportunityListItem item, bool hideAccount, bool closeDate)
        {
            // Assignments go through the setters, so any value that differs from the field's
            // default raises a notification during construction. A null item throws
            // NullReferenceException here, before any field is set.
            Id = item.Id;
            IsOpportunity = item.IsOpportunity;
            RequestId = item.RequestId;
            Description = item.Description;
            AccountName = item.AccountName;
            // Every instance gets its own account icon stream from SvgIconLoader, whatever the
            // item holds.
            AccountIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.Account);
            // For example, hideAccount false with AccountName "  " gives false, because whitespace
            // alone counts as no name. hideAccount true hides the account regardless of the name.
            AccountVisible = !hideAccount && !string.IsNullOrWhiteSpace(item.AccountName);
            Stage = item.StageDescription;
            // The stage text is assigned even when blank; only this flag marks it as hidden.
            StageVisible = !string.IsNullOrWhiteSpace(item.StageDescription);
            // The flag picks the date before the null check. So a null EndDate with closeDate true
            // leaves OpportunityDate null instead of falling back to FollowUpDate. "d" is the
            // current culture's short date pattern.
            OpportunityDate = (closeDate ? item.EndDate : item.FollowUpDate)?.ToString("d");
            // F2 always gives two decimals: Currency "EUR" and Amount 1234.5 become "EUR 1234.50",
            // with the decimal separator of the current culture. A null Currency adds nothing,
            // which leaves a leading space.
            Amount = item.Currency + " " + item.Amount.ToString("F2");
        }

        bool _IsOpportunity;
        public bool IsOpportunity
        {
            get { return _IsOpportunity; }
            set
            {
                if (_IsOpportunity == value)
                    return;

                _IsOpportunity = value;
                OnPropertyChanged();
            }
        }

        int? _Id;
        public int? Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                OnPropertyChanged();
            }
        }

        string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                // String == compares ordinally, so a change in letter case alone notifies, while
                // null against null does not.
                if (_Description == value)
                    return;

                _Description = value;
                OnPropertyChanged();
            }
        }

        string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                    return;

                _AccountName = value;
                OnPropertyChanged();
            }
        }

        string _OpportunityDate;
        public string OpportunityDate
        {
            get { return _OpportunityDate; }
            set
            {
                if (_OpportunityDate == value)
                    return;

                _OpportunityDate = value;
                OnPropertyChanged();
            }
        }

        string _Amount;
        public string Amount
        {
            get { return _Amount; }
            set
            {
                if (_Amount == value)
                    return;

                _Amount = value;
                OnPropertyChanged();
            }
        }

        string _Stage;
        public string Stage
        {
            get { return _Stage; }
            set
            {
                if (_Stage == value)
                    return;

                _Stage = value;
                OnPropertyChanged();
            }
        }

        Guid? _RequestId;
        public Guid? RequestId
        {
            get { return _RequestId; }
            set
            {
                if (_RequestId == value)
                    return;

                _RequestId = value;
                OnPropertyChanged();
            }
        }

        System.IO.Stream _AccountIcon;
        public System.IO.Stream AccountIcon
        {
            get { return _AccountIcon; }
            set
            {
                // Equals here is object.Equals, and Stream keeps reference equality. Only a
                // different instance, or a switch between null and a stream, notifies.
                if (Equals(_AccountIcon, value))
                    return;

                _AccountIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fetched on demand from SvgIconLoader with no backing field, so each read makes a new
        /// call and no change notification is ever raised for it.
        /// </summary>
        public System.IO.Stream OpportunitiesIcon
        {
            get
            {
                return SvgIconLoader.GetStream(GetType(), OpportunityIcons.Opportunity);
            }
        }

        bool _AccountVisible;
        public bool AccountVisible
        {
            get { return _AccountVisible; }
            set
            {
                if (_AccountVisible == value)
                    return;

                _AccountVisible = value;
                OnPropertyChanged();
            }
        }

        bool _StageVisible;
        public bool StageVisible
        {
            get { return _StageVisible; }
            set
            {
                if (_StageVisible == value)
                    return;

                _StageVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
