/*
 * Hosts a signature pad for a sign-request screen and hands that pad to the view model whenever
 * the binding context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorveDor.Request.ViewModels;
using CyveTix.Synergy;
using SignaturePad.Forms;
using CyveTix.App.Controls;

namespace TorveDor.Request.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class SignRequestView : ContentView
    {
        public SignRequestView ()
        {
            InitializeComponent ();
        }

        #region  - Overrides -

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast yields null for any other context type, so only a SignRequestViewModel
            // receives the pad; clearing the context leaves an earlier view model's reference in
            // place.
            var vm = BindingContext as SignRequestViewModel;
            if ( vm != null )
            {
                vm.SignatureView = signatureControl;
            }
        }

        protected override SizeRequest OnMeasure( double widthConstraint, double heightConstraint )
        {
            return base.OnMeasure( widthConstraint, heightConstraint );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the same pad instance given to the view model.
        /// </summary>
        internal SignaturePadView GetSignaturePad()
        {
            return signatureControl;
        }

        #endregion
    }
}
