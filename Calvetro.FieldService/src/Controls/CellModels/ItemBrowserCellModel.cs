/*
 * Turns one MaterialItem into a row for an item browser. The row shows the description, the item
 * code behind a translated label, and an icon whose image and colour depend on the item's kind and
 * condition. The kind is checked in priority order: batch, then serial number, then text, and
 * otherwise a box. Within each kind, a Condition of exactly "A" selects the full icon in
 * "NeutralDark", and any other value selects a "_No" icon in "NeutralLight". Everything is set
 * once in the constructor; the setters raise PropertyChanged only on real changes.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ItemBrowserCellModel : BaseCellModel<ItemBrowserCell>
    {
        public ItemBrowserCellModel(MaterialItem item)
        {
            BrowserDescription = item.ItemDescription;
            BrowserItem = item;
            // Value holds the item's id, while BrowserCode holds its separate item code for
            // display.
            Value = item.ItemId;
            BrowserCode = item.ItemCode;
            // The translator's result gets ": " appended, so the code label and the code can sit
            // side by side.
            BrowserCodeLabel = CyveTix.App.Helpers.Translator.Translate("4138", "Code") + ": ";
            // Batch is tested first, so an item that is flagged as both a batch item and a
            // serial-number item gets the batch icon.
            if (item.IsBatchItem)
            {
                // Putting the literal first means a null Condition falls through to the else
                // branch instead of throwing; the comparison is ordinal and case-sensitive, so "a"
                // counts as not "A".
                if ("A".Equals(item.Condition))
                {
                    IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Batch);
                    IconColor = (Color)Application.Current.Resources["NeutralDark"];
                }
                else
                {
                    IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Batch_No);
                    IconColor = (Color)Application.Current.Resources["NeutralLight"];
                }
            }
            else
            {
                // Reached only when the item is not a batch item.
                if (item.IsSerialNumberItem)
                {
                    if ("A".Equals(item.Condition))
                    {
                        IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Barcode);
                        IconColor = (Color)Application.Current.Resources["NeutralDark"];
                    }
                    else
                    {
                        IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Batch_No);
                        IconColor = (Color)Application.Current.Resources["NeutralLight"];
                    }
                }
                else
                {
                    // Reached only when the item is neither a batch item nor a serial-number item.
                    if (item.IsTextItem)
                    {
                        if ("A".Equals(item.Condition))
                        {
                            IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.TextItem);
                            IconColor = (Color)Application.Current.Resources["NeutralDark"];
                        }
                        else
                        {
                            IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.TextItem_No);
                            IconColor = (Color)Application.Current.Resources["NeutralLight"];
                        }
                    }
                    else
                    {
                        // The fallback for items that carry none of the three flags.
                        if ("A".Equals(item.Condition))
                        {
                            IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Box);
                            IconColor = (Color)Application.Current.Resources["NeutralDark"];
                        }
                        else
                        {
                            IconImage = SvgIconLoader.GetStream(GetType(), Calvetro.FieldService.Constants.FieldServiceIcons.Box_No);
                            IconColor = (Color)Application.Current.Resources["NeutralLight"];
                        }
                    }
                }
            }
        }

        private Stream _iconImage;

        public Stream IconImage
        {
            get => _iconImage;
            set
            {
                if (Equals(_iconImage, value))
                {
                    return;
                }

                _iconImage = value;
                OnPropertyChanged(nameof(IconImage));
            }
        }

        private Color _iconColor;

        public Color IconColor
        {
            get => _iconColor;
            set
            {
                if (_iconColor == value)
                {
                    return;
                }

                _iconColor = value;
                OnPropertyChanged(nameof(IconColor));
            }
        }

        /// <summary>
        /// A plain public field, so it raises no PropertyChanged and bindings to it do not see
        /// later assignments.
        /// </summary>
        public MaterialItem BrowserItem;

        private string _itemValue;

        public string Value
        {
            get => _itemValue;
            set
            {
                if (string.Equals(_itemValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemValue = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private string _browserDescription;

        public string BrowserDescription
        {
            get => _browserDescription;
            set
            {
                if (string.Equals(_browserDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _browserDescription = value;
                OnPropertyChanged(nameof(BrowserDescription));
            }
        }

        private string _browserCode;

        public string BrowserCode
        {
            get => _browserCode;
            set
            {
                if (string.Equals(_browserCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _browserCode = value;
                OnPropertyChanged(nameof(BrowserCode));
            }
        }

        private string _browserCodeLabel;

        public string BrowserCodeLabel
        {
            get => _browserCodeLabel;
            set
            {
                if (string.Equals(_browserCodeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _browserCodeLabel = value;
                OnPropertyChanged(nameof(BrowserCodeLabel));
            }
        }
    }
}
