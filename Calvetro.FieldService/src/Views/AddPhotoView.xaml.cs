/*
 * Code-behind for the photo view that passes its photoList control from the XAML to the bound view
 * model.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using Calvetro.FieldService.Repositories;
using Calvetro.FieldService.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    public partial class AddPhotoView : ContentView
    {
        public AddPhotoView()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// Runs on every binding context change, so a newly bound AddPhotoViewModel also receives
        /// the photoList control. Any other context type is left untouched.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is AddPhotoViewModel vm)
            {
                vm.PhotoList = this.photoList;
            }
        }
    }
}
