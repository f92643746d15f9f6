/*
 * Holds the state shared by editable entity cells: caption, mandatory flag, icons, colours that
 * depend on IsEnabled, the bound entity property and a value-changed handler. Subclasses supply
 * Refresh to reload their display from Property.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy.DataModels;
using System;
using System.IO;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    public abstract class BaseEntityCellModel : BaseCellModel
    {
        /// <summary>
        /// Set by the owner of the cell; subclasses pass it on, as the amount cell does to its
        /// currency browser.
        /// </summary>
        public EventHandler OnValueChanged;

        /// <summary>
        /// Each subclass reloads its display values from Property here; Redraw forwards to it.
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// A disabled cell ignores touch input.
        /// </summary>
        public bool IsInputTransparent => !IsEnabled;

        public Stream MandatoryIcon => SvgIconLoader.GetStream(CoreIcons.Mandatory);
        public Stream ChevronRightIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        /// <summary>
        /// The cell's place among the fields of its form.
        /// </summary>
        public int Order { get; set; }

        private string _caption;

        public string Caption
        {
            get => _caption;
            set
            {
                if (string.Equals(_caption, value, StringComparison.Ordinal)) return;
                _caption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes through Property, so the flag lives on the entity property itself and
        /// reads false when there is none.
        /// </summary>
        public bool IsMandatory
        {
            get
            {
                return Property != null && Property.IsMandatory;
            }
            set
            {
                if (IsMandatory == value) return;

                Property.IsMandatory = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both colour getters read the named keys from the application's resources on every get;
        /// the result changes only with IsEnabled.
        /// </summary>
        public Color ForegroundColor
        {
            get
            {
                if(!IsEnabled)
                    return (Color)Application.Current.Resources["NeutralMedium"];
                return (Color)Application.Current.Resources["NeutralSuperDark"];
            }
        }

        public Color BackgroundColor
        {
            get
            {
                if (!IsEnabled)
                    return (Color)Application.Current.Resources["NeutralLight"];
                return (Color)Application.Current.Resources["PageBackground"];
            }
        }

        private EntityProperty _property;
        public EntityProperty Property
        {
            get => _property;
            protected set
            {
                if (object.Equals(_property, value)) return;

                _property = value;
                // IsMandatory is derived from Property, so bindings to it are told to re-read when
                // the property object is replaced.
                OnPropertyChanged(nameof(IsMandatory));
                OnPropertyChanged(nameof(Property));
            }
        }
        public virtual void Redraw()
        {
            Refresh();
        }
    }
}
