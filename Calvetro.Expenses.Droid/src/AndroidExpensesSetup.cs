using DryIoc;
using CyveTix.App;
using CyveTix.App.Droid;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;

namespace Calvetro.Expenses.Droid
{
    public class AndroidExpensesSetup : AndroidSetup
    {
        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            base.RegisterDependencies(registrator);

            // With singleton reuse, every resolve of IAnalytics returns the one shared
            // AndroidAnalytics instance, which takes the place of the core's.
            registrator.Unregister<IAnalytics>();
            registrator.Register<IAnalytics, AndroidAnalytics>(Reuse.Singleton);
        }
    }
}
