/*
 * Wraps one attached object container in a bindable cell model for a new post's entity list.
 */
namespace TorveDor.Social.CellModels
{
    using CyveTix.App.Controls;
    using TorveDor.Social.CellViews;
    using TorveDor.Social.Models;


    public class NewPostEntityCellModel : BaseCellModel<NewPostEntityCellView>
    {
        private AttachedObjectContainer _entity;

        public AttachedObjectContainer Entity
        {
            get => _entity;
            set
            {
                // object.Equals also treats two nulls as equal, so assigning null to an empty cell
                // raises nothing.
                if (object.Equals(_entity, value))
                {
                    return;
                }

                _entity = value;
                this.OnPropertyChanged();
            }
        }

        public NewPostEntityCellModel(AttachedObjectContainer ent)
        {
            this.Entity = ent;
        }
    }
}
