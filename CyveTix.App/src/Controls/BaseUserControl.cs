/*
 * User controls that create their content view by reflection from a type argument, chosen by idiom
 * in the two-type form, and store it in the inherited _baseContentView.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class BaseUserControl<T> : BaseUserControl
        where T : ContentView
    {
        public BaseUserControl()
        {
            // Activator.CreateInstance needs a public parameterless constructor on T and throws
            // MissingMethodException otherwise.
            var view = System.Activator.CreateInstance(typeof(T)) as ContentView;

            _baseContentView = view;
        }
    }

    public class BaseUserControl<TPhone, TTablet> : BaseUserControl
        where TPhone : ContentView where TTablet : ContentView
    {
        public BaseUserControl()
        {
            ContentView view;

            if (Device.Idiom == TargetIdiom.Phone)
                view = System.Activator.CreateInstance(typeof(TPhone)) as ContentView;
            else
                view = System.Activator.CreateInstance(typeof(TTablet)) as ContentView;

            _baseContentView = view;
        }
    }
}
