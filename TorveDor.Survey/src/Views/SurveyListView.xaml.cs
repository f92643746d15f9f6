/*
 * Builds the XAML-defined layout, then gives the grouped survey list its group header template in
 * code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Survey.ViewModels;
using TorveDor.Request.HourEntry.Helpers.Collections;


namespace TorveDor.Survey.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyListView : ContentView
	{
		public SurveyListView()
		{
			InitializeComponent();
			// SurveyGroupedList exists only after InitializeComponent, so this assignment must
			// follow it.
			SurveyGroupedList.GroupHeaderTemplate = CreateGroupHeaderTemplate();
		}
	}
}
