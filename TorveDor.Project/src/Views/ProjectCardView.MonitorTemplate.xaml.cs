#pragma warning disable 1591

using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorveDor.Project.Views {

    /// <summary>
    /// Class <see cref="ProjectCardView"/>.
    /// </summary>
    public partial class ProjectCardView : global::Xamarin.Forms.ContentView {
        private sealed partial class MonitorTemplate {
            internal object LoadDataTemplate () {
                var monitor = FindReference ("Monitor");

                var container = new ClickableContainer ();
                NameScope.SetNameScope (container, new NameScope ());
                container.SetBinding (ClickableContainer.CommandProperty, new Binding ("BindingContext.MonitorTapCommand", source: monitor));
                container.SetBinding (ClickableContainer.CommandParameterProperty, new Binding ("."));
                container.AutomationId = "ProjectCardView_btnMonitor";

                var grid = new Grid () {
                    ColumnSpacing = 8,
                    Margin = new Thickness (16, 0),
                    ColumnDefinitions = {
                        new ColumnDefinition () { Width = GridLength.Auto },
                        new ColumnDefinition () { Width = GridLength.Star },
                        new ColumnDefinition () { Width = GridLength.Auto },
                    },
                };

                var icon = new CalvetroSvgIcon () {
                    Margin = new Thickness (0, 0, 8, 0),
                };
                icon.SetBinding (CalvetroSvgIcon.IconStreamProperty, "Icon");
                icon.SetDynamicResource (CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
                icon.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "NeutralDark");
                grid.Children.Add (icon);

                var monitorLabel = new Label () {
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn (monitorLabel, 1);
                monitorLabel.SetBinding (Label.TextProperty, "Caption");
                monitorLabel.SetDynamicResource (Label.FontFamilyProperty, "ApaxRegularFont");
                monitorLabel.SetDynamicResource (Label.TextColorProperty, "NeutralSuperDark");
                monitorLabel.Margin = new Thickness (0, 16);
                monitorLabel.SetDynamicResource (Label.FontSizeProperty, "FontSize14");
                monitorLabel.AutomationId = "ProjectCardView_lblMonitor";
                grid.Children.Add (monitorLabel);

                var chevron = new CalvetroSvgIcon ();
                chevron.SetBinding (CalvetroSvgIcon.IconStreamProperty, new Binding ("BindingContext.ChevronRightIcon", source: monitor));
                chevron.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
                Grid.SetColumn (chevron, 2);
                chevron.SetValue (CalvetroSvgIcon.SizeProperty, 16);
                chevron.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add (chevron);

                container.Children.Add (grid);
                container.Children.Add (new SeparatorLine () {
                    VerticalOptions = LayoutOptions.End,
                });
                return container;
            }

            private object FindReference (string name) {
                if (parentValues == null)
                    return null;
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var found = NameScope.GetNameScope (bindable)?.FindByName (name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
#pragma warning restore 1591
