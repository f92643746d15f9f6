/*
 * Adds to the entity cell model the view-cell type it renders with and the page it lives on. It
 * also offers lookups of named elements inside that cell, used for focus and for inspecting an
 * entry.
 */
using CyveTix.App.Controls;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    public abstract class BaseEntityCellModel<T> : BaseEntityCellModel where T : ViewCell
    {
        private readonly Page _page;
        protected BaseEntityCellModel(IEntityProperty property, Page page = null)
        {
            _page = page;
            CellType = typeof(T);
            Property = property as EntityProperty;
            IsMandatory = Property != null && Property.IsMandatory;

        }
        protected virtual string GetFocusFieldName()
        {
            return "";
        }
        public VisualElement GetElementByName(string name)
        {
            if (_page == null)
                return null;
            return (GetViewCell() as ViewCell)?.View?.FindByName<VisualElement>(name);
        }
        /// <summary>
        /// Without a page, both this and GetElementByName do nothing. Otherwise it focuses the
        /// element named by GetFocusFieldName, which is empty unless a subclass overrides it.
        /// </summary>
        public void SetFocus()
        {
            if (_page == null)
                return;
            (GetViewCell() as ViewCell)?.View?.FindByName<VisualElement>(GetFocusFieldName())?.Focus();
        }
    }
}
