/*
 * Backs one row of an indented, expandable tree of configuration nodes. The constructor stores the
 * node, builds the label as the description followed by the code in parentheses, derives the row's
 * look through SetData, and creates two commands. SetData reads only Node, so it can be run again
 * after the node's IsOpen, Level, NumberChildren or IsLoading change to refresh the bound
 * properties. ExpandCommand checks Node.IsOpen to decide whether to raise CloseNode or OpenNode,
 * and TapCommand raises ContentTapped; neither handler changes the node itself. Every property
 * setter raises PropertyChanged only when the new value differs from the stored one.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ConfigurationCellModel : BaseCellModel<ConfigurationCell>
    {
        public event EventHandler CloseNode;
        public event EventHandler OpenNode;
        public event EventHandler ContentTapped;

        /// <summary>
        /// Leaves Node null, so SetData or a press of the expand button before Node is assigned
        /// would throw a NullReferenceException, and no commands exist until they are set from
        /// outside.
        /// </summary>
        public ConfigurationCellModel()
        {
        }

        public ConfigurationCellModel(ConfigurationNode node)
        {
            Node = node;
            // For example, a description of "Pump" with code "P1" gives the label "Pump (P1)".
            ConfigurationText = node.Description + " (" + node.ConfigurationCode + ")";
            // Must run after Node is assigned, because SetData reads every value from Node.
            SetData();
            ExpandCommand = new Command(HandleAction);
            TapCommand = new Command(HandleTapCommand);
        }

        public void SetData()
        {
            // The cast requires the application resource "AccentColor" to hold a Color.
            ExpandColor = (Color)Application.Current.Resources["AccentColor"];
            // Indents 20 units per tree level, so level 3 gets a left margin of 60 and level 0
            // stays flush at 0.
            Margin = new Thickness(Node.Level == 0 ? 0 : Node.Level * 20, 0, 0, 0);
            // An open node shows a downward chevron and a closed one a rightward chevron, so the
            // icon always reflects the node's current state.
            if (Node.IsOpen)
            {
                ExpandVisible = true;
                ExpandIcon = SvgIconLoader.GetStream(CoreIcons.ChevronDown);
            }
            else
            {
                ExpandVisible = true;
                ExpandIcon = SvgIconLoader.GetStream(CoreIcons.ChevronRight);
            }
            // Runs after the open/closed branch so that it overrides the visibility set there: a
            // leaf never shows the expand button, whatever its IsOpen flag says.
            if (Node.NumberChildren == 0)
            {
                ExpandVisible = false;
            }

            IsLoading = Node.IsLoading;
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private string _configurationText;

        public string ConfigurationText
        {
            get { return _configurationText; }
            set
            {
                if (string.Equals(_configurationText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _configurationText = value;
                OnPropertyChanged(nameof(ConfigurationText));
            }
        }

        private Thickness _margin;

        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                if (_margin == value)
                {
                    return;
                }

                _margin = value;
                OnPropertyChanged(nameof(Margin));
            }
        }

        private bool _expandVisible;

        public bool ExpandVisible
        {
            get { return _expandVisible; }
            set
            {
                if (_expandVisible == value)
                {
                    return;
                }

                _expandVisible = value;
                OnPropertyChanged(nameof(ExpandVisible));
            }
        }

        private Stream _expandIcon;

        public Stream ExpandIcon
        {
            get { return _expandIcon; }
            set
            {
                // Stream does not override Equals, so this is a reference check, and a new stream
                // with the same content still raises a change notification.
                if (Equals(_expandIcon, value))
                {
                    return;
                }

                _expandIcon = value;
                OnPropertyChanged(nameof(ExpandIcon));
            }
        }

        private ConfigurationNode _node;

        public ConfigurationNode Node
        {
            get { return _node; }
            set
            {
                if (Equals(_node, value))
                {
                    return;
                }

                _node = value;
                OnPropertyChanged(nameof(Node));
            }
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        private Color _expandColor;

        public Color ExpandColor
        {
            get { return _expandColor; }
            set
            {
                if (_expandColor == value)
                {
                    return;
                }

                _expandColor = value;
                OnPropertyChanged(nameof(ExpandColor));
            }
        }

        /// <summary>
        /// Calls the loader on every read instead of caching a stream in a field.
        /// </summary>
        public Stream OKIcon
        {
            get => SvgIconLoader.GetStream(CoreIcons.OK);
        }

        private ICommand _expandCommand;

        public ICommand ExpandCommand
        {
            get { return _expandCommand; }
            set
            {
                if (Equals(_expandCommand, value))
                {
                    return;
                }

                _expandCommand = value;
                OnPropertyChanged(nameof(ExpandCommand));
            }
        }

        /// <summary>
        /// Picks the event from the node's current IsOpen flag, so a subscriber that opens or
        /// closes the node must also call SetData to update the chevron.
        /// </summary>
        private void HandleAction(object obj)
        {
            if (Node.IsOpen)
            {
                CloseNode?.Invoke(this, new EventArgs());
            }
            else
            {
                OpenNode?.Invoke(this, new EventArgs());
            }
        }

        private ICommand _tapCommand;

        public ICommand TapCommand
        {
            get { return _tapCommand; }
            set
            {
                if (Equals(_tapCommand, value))
                {
                    return;
                }

                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        /// <summary>
        /// Carries no data; subscribers find the row through the sender.
        /// </summary>
        private void HandleTapCommand()
        {
            ContentTapped?.Invoke(this, new EventArgs());
        }
    }
}
