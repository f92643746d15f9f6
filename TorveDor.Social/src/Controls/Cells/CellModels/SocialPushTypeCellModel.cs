/*
 * Backs a settings cell whose switch turns push delivery on or off for one item. The constructor
 * copies the item's description, ID and inverted Blocked flag into bindable properties. Each
 * property raises a change notification only when its value really changes. After construction, a
 * change to IsPushEnabled starts saveSetting, which runs one save at a time and brings the
 * DBSocialPushType table in line with the switch by deleting or inserting the row keyed by the
 * item ID.
 */
using System;
using System.IO;
using System.Threading;
using CyveTix.App.Controls;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.CellViews;
using TorveDor.Social.Models;
using Xamarin.Forms;

namespace TorveDor.Social.Controls.Cells.CellModels
{
    /// <summary>
    /// Lets users enable/disable push delivery for a <see cref="BlockedSocialType"/> category.
    /// </summary>
    public class SocialPushTypeCellModel : BaseCellModel<SocialPushTypeCell>
    {
        /// <summary>
        /// Both dependencies are assigned only in the constructor, and a null _sqlDataSource turns
        /// off saving from IsPushEnabled.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISqlDataSource _sqlDataSource;
        private string _statusLabel;
        private Color _statusColor;
        private Stream _statusIcon;
        private string _description;
        private string _requestType;
        private BlockedSocialType _item;
        private bool _isPushEnabled;
        /// <summary>
        /// Initial and maximum count of one, so saves run one after another even though every
        /// toggle starts a new save that nobody awaits.
        /// </summary>
        private readonly SemaphoreSlim _saveLock = new SemaphoreSlim(1, 1);

        public SocialPushTypeCellModel(BlockedSocialType socialType, IApplicationInfo applicationInfo, ISqlDataSource sqlDataSource)
        {
            Description = socialType?.RequestTypeDescription;
            // Holds the item's ID as text for binding.
            RequestType = socialType?.ID.ToString();
            Item = socialType;
            // This runs before _sqlDataSource is assigned, so the setter's null check skips saving
            // and loading the stored state does not write it back; moving this below the
            // assignments would start a database save during construction.
            IsPushEnabled = !socialType.Blocked;
            _applicationInfo = applicationInfo;
            _sqlDataSource = sqlDataSource;
        }

        public string StatusLabel
        {
            get => _statusLabel;
            set
            {
                // Ordinal comparison treats any character difference, including case, as a change,
                // so only an identical string suppresses the event.
                if (string.Equals(_statusLabel, value, System.StringComparison.Ordinal))
                    return;

                _statusLabel = value;
                RaisePropertyChanged(nameof(StatusLabel));
            }
        }

        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value)
                    return;

                _statusColor = value;
                RaisePropertyChanged(nameof(StatusColor));
            }
        }

        public Stream StatusIcon
        {
            get => _statusIcon;
            set
            {
                // The static Equals helper also handles null on either side, so clearing an
                // already null stream raises nothing.
                if (Equals(_statusIcon, value))
                    return;

                _statusIcon = value;
                RaisePropertyChanged(nameof(StatusIcon));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, System.StringComparison.Ordinal))
                    return;

                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string RequestType
        {
            get => _requestType;
            set
            {
                if (string.Equals(_requestType, value, System.StringComparison.Ordinal))
                    return;

                _requestType = value;
                RaisePropertyChanged(nameof(RequestType));
            }
        }

        public BlockedSocialType Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value))
                    return;

                _item = value;
                RaisePropertyChanged(nameof(Item));
            }
        }
        public bool IsPushEnabled
        {
            get { return _isPushEnabled; }
            set
            {
                // Stops a binding that writes back the same value from starting a redundant save.
                if (value == _isPushEnabled)
                    return;

                _isPushEnabled = value;
                RaisePropertyChanged(nameof(IsPushEnabled));
                // The notification is raised before the save starts, so the UI updates without
                // waiting on the database.
                if (_sqlDataSource != null)
                {
                    // saveSetting is async void, so this call returns at its first await and its
                    // failures stay inside its own catch block.
                    saveSetting();
                }
            }
        }

        /// <summary>
        /// Blocked kinds are kept as rows in DBSocialPushType keyed by the item ID. Enabling push
        /// deletes an existing row, and disabling push inserts a row marked Blocked when none exists.
        /// </summary>
        private async void saveSetting()
        {
            // Later toggles queue here, and each queued run reads _isPushEnabled only after taking
            // the lock, so it acts on the switch value current at that moment.
            await _saveLock.WaitAsync();
            try
            {
                // Primary key lookup by Item.ID; a null result means no blocked row is stored for
                // this item.
                var result = await _sqlDataSource.Connection.FindAsync<DBSocialPushType>(Item.ID);
                // Deletion needs an existing row and push being enabled. Insertion needs a missing
                // row and push being disabled. Otherwise the stored state already matches.
                if (_isPushEnabled)
                {
                    if (result != null)
                        await _sqlDataSource.Connection.DeleteAsync<DBSocialPushType>(Item.ID);
                }
                else if (result == null)
                {
                    // For example, switching off an item with ID 7 that has no row inserts row 7
                    // with Blocked true, and switching it on again finds row 7 and deletes it.
                    var value = new DBSocialPushType
                    {
                        Blocked = true,
                        Description = Item.RequestTypeDescription,
                        ID = Item.ID,
                        Type = Item.Type
                    };
                
                    await _sqlDataSource.Connection.InsertAsync(value);
                }
            }
            catch (Exception)
            {
                // Saving is best effort; the switch keeps its current state.
            }
            finally
            {
                // Released in finally so a failed database call does not leave later saves waiting
                // forever.
                _saveLock.Release();
            }
        }
    }
}
