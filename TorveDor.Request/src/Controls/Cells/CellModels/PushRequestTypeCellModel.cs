/*
 * Backs a list cell that shows one request type together with an on/off push status. The
 * constructor copies the description, ID and blocked flag from the given item, then chooses the
 * colour, bell icon and translated label from that flag. Later changes to IsBlocked make the same
 * choice again on the main thread. Each property setter skips equal values and otherwise raises a
 * change notification, so bound views refresh only on real changes.
 */
using System;
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class PushRequestTypeCellModel : BaseCellModel<PushRequestTypeCell>
    {
        public PushRequestTypeCellModel(BlockedRequestType requestType)
        {
            Description = requestType?.RequestTypeDescription;
            // A null request type leaves RequestType null instead of holding the text of an ID.
            RequestType = requestType != null ? requestType.ID.ToString() : null;
            Item = requestType;
            // A false value equals the field default, so the setter returns early and queues
            // nothing; the direct call below is what sets the status in that case.
            IsBlocked = requestType?.Blocked ?? false;
            SetStatus(!IsBlocked);
        }

        /// <summary>
        /// True picks the green colour, the Bell icon and the "on" label; false picks red, BellNo
        /// and "off". All three properties change together, so the cell never mixes the two states.
        /// </summary>
        private void SetStatus(bool enabled)
        {
            if (enabled)
            {
                StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                StatusIcon = SvgIconLoader.GetStream(CoreIcons.Bell);
                StatusLabel = Translator.Translate("8877", "on");
            }
            else
            {
                StatusColor = (Color)Application.Current.Resources["RedMedium"];
                StatusIcon = SvgIconLoader.GetStream(CoreIcons.BellNo);
                StatusLabel = Translator.Translate("1525", "off");
            }
        }

        #region Properties

        private string _statusLabel;
        public string StatusLabel
        {
            get => _statusLabel;
            set
            {
                if (string.Equals(_statusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _statusLabel = value;
                OnPropertyChanged(nameof(StatusLabel));
            }
        }

        private Color _statusColor;
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value)
                {
                    return;
                }
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        private Stream _statusIcon;
        public Stream StatusIcon
        {
            get => _statusIcon;
            set
            {
                // Stream does not override Equals, so two different stream objects for the same
                // icon count as unequal and still raise a notification.
                if (Equals(_statusIcon, value))
                {
                    return;
                }
                _statusIcon = value;
                OnPropertyChanged(nameof(StatusIcon));
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string _requestType;
        public string RequestType
        {
            get => _requestType;
            set
            {
                if (string.Equals(_requestType, value, StringComparison.Ordinal))
                {
                    return;
                }
                _requestType = value;
                OnPropertyChanged(nameof(RequestType));
            }
        }

        private BlockedRequestType _item;
        public BlockedRequestType Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value))
                {
                    return;
                }
                _item = value;
                OnPropertyChanged();
            }
        }

        private bool _isBlocked;

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                if (_isBlocked == value)
                {
                    return;
                }
                _isBlocked = value;
                OnPropertyChanged();
                // The posted action reads _isBlocked when it runs, not when it was queued, so
                // after several quick changes each queued call applies the latest value.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        SetStatus(!_isBlocked);
                    }
                );
            }
        }

        #endregion
    }
}
