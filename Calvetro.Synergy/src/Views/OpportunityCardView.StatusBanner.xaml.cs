/*
 * Builds a status banner for an opportunity card once, when the view is constructed. UpdateUI
 * checks the binding context for a status text or a pending-locker description. If either is
 * present, it adds a framed label to the Monitor layout and binds the label's text and Monitor's
 * background color to the context's current status. Otherwise it clears the view's effects and
 * collapses Monitor to zero height. The binding paths are fixed once, from the context's type at
 * the moment UpdateUI runs.
 */
using TorveDor.Account.DataModels;
using TorveDor.Employee.DataModels;
using TorveDor.Social.DataModels;
using Calvetro.Synergy.Framework.Helpers;
using System;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardView : ContentView
    {
        public OpportunityCardView()
        {
            InitializeComponent();

            // UpdateUI uses named elements created by InitializeComponent, such as Monitor, so it
            // must run after it.
            this.UpdateUI();
        }

        private void UpdateUI()
        {
            object[] parentValues = new object[] { this.BindingContext };

            // The lambda returns true when at least one of its two strings is not null, empty or
            // whitespace, and only then is the banner built; the unboxing cast needs Convert to
            // return a bool.
            if ((bool)
                new MultiBindingConverter
                {
                    Bindings = new System.Collections.Generic.List<BindingBase>
                    {
                        new Binding
                        {
                            Source = BindingContext,
                            Path = "Opportunity.File.Document.CurrentStatusResult.Text"
                        },
                        new Binding
                        {
                            Source = BindingContext,
                            Path = "OpportunityRelation.BuyingPendingLockerResult.Description"
                        }
                    },
                    Converter = new LambdaConverter<string, string, bool>
                    {
                        ConvertFunc = (ctx) => !String.IsNullOrWhiteSpace(ctx.Item1) || !String.IsNullOrWhiteSpace(ctx.Item2)
                    }
                }.Convert(parentValues, typeof(bool), null, null))
            {
                var stl = new StackLayout();
                var txt = new Label
                {
                    Style = (Style)Application.Current.Resources["CustomLargeLabelStyleInverted"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };

                // The context must be an Opportunity or an OpportunityRelation; any other non-null
                // type makes the cast throw, and a null File, Document or CurrentStatusResult
                // gives a null status.
                var currentStatus = this.BindingContext is Opportunity ?

                    ((Opportunity)this.BindingContext).File?.Document?.CurrentStatusResult?.Text :
                    ((OpportunityRelation)this.BindingContext).Opportunity?.File?.Document?.CurrentStatusResult?.Text;

                // A blank status falls back to the Social.Default.Status entry of the Localize
                // resource when that resource is a Localize, and to the literal Status otherwise.
                // An OpportunityRelation context reaches the status through its Opportunity
                // property, hence the longer path.
                txt.SetBinding(
                    Label.TextProperty,
                    new Binding
                    {
                        Converter = new LambdaConverter<string, string>
                        {
                            ConvertFunc = (ctx) => String.IsNullOrWhiteSpace(ctx) ?
                                                            this.Resources["Localize"] is Localize ?
                                                                ((Localize)this.Resources["Localize"])["Social.Default.Status"] :
                                                                "Status" :
                                                            ctx
                        },
                        Source = BindingContext,
                        Path = this.BindingContext is Opportunity ? "File.Document.CurrentStatusResult.Text" : "Opportunity.File.Document.CurrentStatusResult.Text"
                    });

                stl.Children.Add(txt);

                // The Frame wraps the label; the lookups expect CustomFrameSlimStyle to hold a
                // Style and CornerRadius:Custom to hold an int, or the casts throw.
                this.Monitor.Children.Add(
                    new Frame
                    {
                        Style = (Style)this.Resources["CustomFrameSlimStyle"],
                        Padding = 0,
                        HasShadow = false,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        BackgroundColor = Xamarin.Forms.Color.Blue,
                        Content = stl,
                        CornerRadius = (int)this.Resources["CornerRadius:Custom"]
                    });

                // The background color follows the status ID, and the converter group also
                // receives the status text read above and the won-stage ID as its parameters.
                this.Monitor.SetBinding(
                    StackLayout.BackgroundColorProperty,
                    new Binding
                    {
                        Converter = ((ValueConverterGroup)this.Resources["StatusCardBackgroundConverter"]).ConvertersWithParam<string, Guid, Xamarin.Forms.Color>(
                                    currentStatus,
                                    TorveDor.Social.Constants.Opportunity.CUSTOM_PIPELINE.REF_WON.ID),
                        Source = BindingContext,
                        Path = this.BindingContext is Opportunity ? "File.Document.CurrentStatusResult.ID" : "Opportunity.File.Document.CurrentStatusResult.ID",
                        Mode = BindingMode.OneWay
                    });

                var monitorHeight = Device.Idiom == TargetIdiom.Tablet ? 30 : 30;

                // Every idiom gets the same value, so Monitor is 30 units tall on phone, tablet,
                // desktop and TV alike.
                this.Monitor.HeightRequest = new OnIdiom<double>
                {
                    Phone = monitorHeight,
                    Tablet = monitorHeight,
                    Desktop = monitorHeight,
                    TV = monitorHeight
                };

                // Returning here skips the collapse below, which only applies when there is no
                // status to show.
                return;
            }

            // With nothing to show, Monitor stays in the layout but at zero height rather than
            // being removed.
            this.Effects.Clear();

            this.Monitor.HeightRequest = 0;
        }
    }
}
