using System;
using System.Collections.Generic;
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Lists of cell models: each row gets the cell view its cell model names, one template per
    /// cell type; a dashboard tile (MonitorCell) gets its MonitorCell row view.
    /// </summary>
    public class GenericDataTemplateSelector : DataTemplateSelector
    {
        private readonly Dictionary<Type, DataTemplate> _templates = new Dictionary<Type, DataTemplate>();
        private readonly DataTemplate _monitorTemplate = new DataTemplate(() => new ViewCell { View = new Controls.CellViews.MonitorCell() });

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Controls.CellModels.MonitorCell)
                return _monitorTemplate;
            var cellType = (item as BaseCellModel)?.CellType ?? typeof(TextCell);
            if (!_templates.TryGetValue(cellType, out var template))
            {
                template = new DataTemplate(cellType);
                _templates[cellType] = template;
            }
            return template;
        }
    }
}
