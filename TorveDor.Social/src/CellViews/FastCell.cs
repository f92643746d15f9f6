using CyveTix.App.Controls;

namespace TorveDor.Social.CellViews
{
    /// <summary>
    /// A list cell that builds its views once and then only refills them when the list hands it
    /// another item, instead of binding every control. Subclasses build the views in
    /// InitializeCell and copy the item's values onto them in SetupCell.
    /// </summary>
    public abstract class FastCell : BaseViewCell
    {
        public bool IsInitialized { get; private set; }

        protected abstract void InitializeCell();

        /// <param name="isRecycled">True when the cell shows another item than before.</param>
        protected abstract void SetupCell(bool isRecycled);

        /// <summary>
        /// Builds the views and fills them for the current item; runs once per cell.
        /// </summary>
        protected void PrepareCell()
        {
            InitializeCell();
            IsInitialized = true;
            SetupCell(false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (IsInitialized && BindingContext != null)
            {
                SetupCell(true);
            }
        }
    }
}
