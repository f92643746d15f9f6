using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.HourEntry.Controls.CellViews;

namespace TorveDor.Request.HourEntry.Controls.CellModels
{
    /// <summary>
    /// A linked record on an hour entry card (account, project, activity, document); it opens the
    /// record when the app can show that entity and the cell carries its key.
    /// </summary>
    public class PSACardDataCellModel : BaseCellModel<PSACardDataCell>
    {
        public PSACardDataCellModel(string entityType, string caption, string value, Stream icon, object parameter)
        {
            EntityType = entityType;
            Caption = caption;
            Value = value;
            Icon = icon;
            Parameter = parameter;
        }

        public string EntityType { get; }
        public string Caption { get; }
        public string Value { get; }
        public Stream Icon { get; }
        public object Parameter { get; }
        public bool IsChevronVisible => Parameter != null && NavigationService.CanNavigateToEntity(EntityType);
        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);
    }
}
