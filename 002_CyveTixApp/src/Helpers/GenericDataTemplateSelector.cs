using System;
using System.Collections.Generic;
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Lists of cell models: each row gets the cell view its cell model names, one template per
    /// cell type.
    /// </summary>
    public class GenericDataTemplateSelector : DataTemplateSelector
    {
        private readonly Dictionary<Type, DataTemplate> _templates = new Dictionary<Type, DataTemplate>();

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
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
