/*
 * Adapts one SurveyListItem for a list cell: most properties pass its fields through, while the
 * Has and status members decide what the cell shows. The extended flag, fixed at construction,
 * gates the account, project and free-field rows, and each of those rows also needs a non-blank
 * value.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Survey.Constants;
using TorveDor.Survey.Controls.CellViews;
using TorveDor.Survey.Models;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.CellModels
{
    /// <summary>
    /// A survey in the survey list. The detailed style adds the free fields, the account and the
    /// project; the status icon tells open, in progress and done apart.
    /// </summary>
    public class SurveyListCellModel : BaseCellModel<SurveyListCell>
    {
        public SurveyListCellModel(SurveyListItem item, bool isExtended)
        {
            Item = item;
            IsExtended = isExtended;
        }

        public SurveyListItem Item { get; }
        public bool IsExtended { get; }
        public Guid RequestID => Item.RequestId;

        public string Name => Item.Name;
        public string Description => Item.Description;
        public string StartDate => Item.StartDate;
        public string CompletedDate => Item.CompletedDate;
        /// <summary>
        /// A non-blank completed date marks the survey as done; StatusIcon and StatusColor both
        /// test this same property.
        /// </summary>
        public bool CompletedDateIsVisible => !string.IsNullOrWhiteSpace(Item.CompletedDate);

        public string AccountName => Item.AccountName;
        public string AccountAddress => Item.AccountAddress;
        public string AccountZip => Item.AccountZipCode;
        public string AccountCity => Item.AccountCity;
        public bool HasAccount => IsExtended && !string.IsNullOrWhiteSpace(Item.AccountName);

        public string ProjectNumber => Item.ProjectNumber;
        public string ProjectDescription => Item.ProjectDescription;
        public bool HasProject => IsExtended && !string.IsNullOrWhiteSpace(Item.ProjectNumber);

        public string SurveyFreeField1 => FreeField(0);
        public string SurveyFreeField2 => FreeField(1);
        public string SurveyFreeField3 => FreeField(2);
        public string SurveyFreeField4 => FreeField(3);
        public bool HasFreeField1 => IsExtended && !string.IsNullOrWhiteSpace(SurveyFreeField1);
        public bool HasFreeField2 => IsExtended && !string.IsNullOrWhiteSpace(SurveyFreeField2);
        public bool HasFreeField3 => IsExtended && !string.IsNullOrWhiteSpace(SurveyFreeField3);
        public bool HasFreeField4 => IsExtended && !string.IsNullOrWhiteSpace(SurveyFreeField4);

        public Stream StartDateIcon => SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.StartDate);
        public Stream EndDateIcon => SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.EndDate);

        /// <summary>
        /// Done takes precedence over started: a completed date with SurveyStarted true still shows
        /// the done icon; without a completed date, SurveyStarted picks in progress, else open.
        /// </summary>
        public Stream StatusIcon => SvgIconLoader.GetStream(typeof(SurveyIcons),
            CompletedDateIsVisible ? SurveyIcons.SurveyDone : Item.SurveyStarted ? SurveyIcons.SurveyInProgress : SurveyIcons.SurveyOpen);

        /// <summary>
        /// Follows StatusIcon's precedence, so the icon and the colour always agree for the same
        /// item.
        /// </summary>
        public Color StatusColor => ResourceColor(CompletedDateIsVisible ? "GreenMedium" : Item.SurveyStarted ? "AccentColor" : "NeutralMedium");

        /// <summary>
        /// Missing slots give null: with two free fields, SurveyFreeField3 and 4 are null and
        /// HasFreeField3 and 4 are false, even in the extended style.
        /// </summary>
        private string FreeField(int index) => index < Item.FreeFields.Count ? Item.FreeFields[index] : null;

        private static Color ResourceColor(string key)
        {
            // Falls back to Color.Default when no Application is running, when the key is missing,
            // or when the resource is not a Color.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color ? color : Color.Default;
        }
    }
}
