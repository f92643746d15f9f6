/*
 * Holds the display state of one opportunity row for OpportunityCellView. Each settable property
 * keeps its value in a backing field and calls OnPropertyChanged, inherited from BaseCellModel,
 * only when the new value differs from the stored one. No constructor fills the fields, so callers
 * set every property; until then strings, streams and nullable ids are null and flags are false.
 * OpportunitiesIcon is the only computed property, and it never raises a change notification.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Opportunity.Cells.CellViews;
using TorveDor.Opportunity.Constants;
using System;
using System.IO;

namespace TorveDor.Opportunity.Cells.CellModels
{
    public class OpportunityCellModel : BaseCellModel<OpportunityCellView>
    {
        private bool _isOpportunity;
        private int? _id;
        private string _description;
        private string _accountName;
        private string _opportunityDate;
        private string _amount;
        private string _stage;
        private Guid? _requestId;
        private Stream _accountIcon;
        private bool _accountVisibile;
        private bool _stageVisible;

        /// <summary>
        ///  Checks if it is an opportunity or history opportunity
        /// </summary>
        public bool IsOpportunity
        {
            get => _isOpportunity;
            set
            {
                // Returning early on an equal value means reassigning the same flag raises no
                // notification.
                if (_isOpportunity == value)
                    return;

                _isOpportunity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Id
        /// </summary>
        public int? Id
        {
            get => _id;
            set
            {
                // The nullable comparison is lifted: null against null counts as equal and returns
                // early, while null against 5 is a change and notifies.
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                // The ordinal comparison is case-sensitive, so changing "won" to "Won" notifies,
                // while null against null is equal and does not.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Account Name
        /// </summary>
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal))
                    return;

                _accountName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Date
        /// </summary>
        public string OpportunityDate
        {
            get => _opportunityDate;
            set
            {
                // The date is kept as preformatted text, so the same date written in two different
                // formats counts as a change here.
                if (string.Equals(_opportunityDate, value, StringComparison.Ordinal))
                    return;

                _opportunityDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Amount
        /// </summary>
        public string Amount
        {
            get => _amount;
            set
            {
                if (string.Equals(_amount, value, StringComparison.Ordinal))
                    return;

                _amount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Stage
        /// </summary>
        public string Stage
        {
            get => _stage;
            set
            {
                if (string.Equals(_stage, value, StringComparison.Ordinal))
                    return;

                _stage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity RequestId
        /// </summary>
        public Guid? RequestId
        {
            get => _requestId;
            set
            {
                if (_requestId == value)
                    return;

                _requestId = value;
                OnPropertyChanged();
            }
        }

        public Stream AccountIcon
        {
            get => _accountIcon;
            set
            {
                // Stream does not override Equals, so object.Equals compares references; only a
                // different instance, or a switch between null and a stream, notifies.
                if (object.Equals(_accountIcon, value))
                    return;

                _accountIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read asks SvgIconLoader for the Opportunity icon of this type. With no backing
        /// field, every read makes a new call and no notification is raised.
        /// </summary>
        public Stream OpportunitiesIcon => SvgIconLoader.GetStream(GetType(), OpportunityIcons.Opportunity);

        /// <summary>
        ///  Opportunity Account Name Visibility
        /// </summary>
        public bool AccountVisibile
        {
            get => _accountVisibile;
            set
            {
                // Both visibility flags start false, so assigning false first raises no
                // notification; only a switch to true does.
                if (_accountVisibile == value)
                    return;

                _accountVisibile = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///  Opportunity Stage Visibility
        /// </summary>
        public bool StageVisible
        {
            get => _stageVisible;
            set
            {
                if (_stageVisible == value)
                    return;

                _stageVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
