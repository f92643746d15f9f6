/*
 * Extends the shared Android setup with the field service app's own service bindings, the data
 * source and the extended email implementation. They are registered after the base registrations.
 * The constructor passes the activity and saved state straight to the base setup.
 */
using Android.App;
using Android.OS;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Droid.Helpers;
using Calvetro.FieldService.Helpers;

namespace Calvetro.FieldService.Droid
{
    /// <summary>
    /// Android field service setup.
    /// </summary>
    public class AndroidFieldServiceSetup : AndroidSetup
    {
        #region Public Methods

        /// <summary>
        /// Registers the dependencies.
        /// </summary>
        /// <param name="registrator">Registrator.</param>
        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            // Base registrations run first, so the two bindings below are added on top of them.
            base.RegisterDependencies(registrator);

            registrator.Register<IFieldServiceDataSoure, FieldServiceDataSource>();
            registrator.Register<IEmailExtended, EmailExtendedDroid>();
        }

        #endregion
        /// <summary>
        /// Only forwards to the base; MainActivity creates one in OnCreate with itself and its
        /// bundle.
        /// </summary>
        public AndroidFieldServiceSetup(Activity activity, Bundle savedInstanceState) : base(activity, savedInstanceState)
        {
        }
    }
}
