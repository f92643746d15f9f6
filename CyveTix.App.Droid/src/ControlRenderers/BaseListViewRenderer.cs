/*
 * Renders BaseListView on Android: it removes the default row highlight, tints the pull-to-refresh
 * spinner from the LoadingIndicatorColor resource, and copies the element's LockScroll flag onto
 * the native vertical scrollbar. OnElementChanged stores the element and applies the starting
 * state, and OnElementPropertyChanged keeps the scrollbar in step afterward. OnLayout reads that
 * same scrollbar flag to decide whether to lay out again while the element is in edit mode, so the
 * scrollbar setting also serves as the lock state.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using CyveTix.App.Controls;
using CyveTix.App.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApplication = Android.App.Application;
using FFlex = Xamarin.Forms.FlexDirection;

[assembly: ExportRenderer(typeof(BaseListView), typeof(CyveTix.App.Droid.ControlRenderers.BaseListViewRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  public class BaseListViewRenderer : ListViewRenderer
  {
    /// <summary>
    /// Element cast kept for OnLayout. It keeps its earlier value when the new element is null, and
    /// it is null when the element is not a BaseListView.
    /// </summary>
    private BaseListView listView;

    public BaseListViewRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
      // Only LockScroll changes reach the native control; the cast assumes the element is a
      // BaseListView.
      if (e.PropertyName.Equals("LockScroll"))
      {
        Control.VerticalScrollBarEnabled = !(Element as BaseListView).LockScroll;
      }
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
    {
      base.OnElementChanged(e);

      if (e.NewElement != null)
      {
        listView = e.NewElement as BaseListView;
      }


      if (Control != null)
      {
        // A transparent cache hint and selector stop Android from painting its default highlight
        // behind tapped or scrolled rows.
        Control.CacheColorHint = Color.Transparent.ToAndroid();
        Control.SetSelector(Android.Resource.Color.Transparent);

        // A missing LoadingIndicatorColor key or a value that is not a Color throws here; the
        // catch then leaves the spinner in its default colors.
        try
        {
          // The native list is inside a SwipeRefreshLayout only when pull-to-refresh is present;
          // otherwise swipe is null and the tint is skipped.
          var swipe = Control.Parent as SwipeRefreshLayout;
          var color = (Color)Xamarin.Forms.Application.Current.Resources["LoadingIndicatorColor"];
          swipe?.SetColorSchemeColors(color.ToAndroid());
        }
        catch (Exception)
        {
        }


        if (e.NewElement != null)
        {
          Control.VerticalScrollBarEnabled = !(e.NewElement as BaseListView).LockScroll;
        }
      }
    }

    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
      // A layout pass runs normally when the bounds changed, when no BaseListView is attached, or
      // outside edit mode. In edit mode with unchanged bounds, it is skipped while scrolling is
      // locked (scrollbar disabled) and runs when scrolling is unlocked.
      if (changed == true || listView is null || !listView.EditMode)
      {
        base.OnLayout(changed, l, t, r, b);
      }
      else if (Control.VerticalScrollBarEnabled == true)
      {
        base.OnLayout(changed, l, t, r, b);
      }
    }

    private void ClearViewFocus(object sender, AbsListView.RecyclerEventArgs args)
    {
      // When a recycled row still holds focus, that focus is cleared and the soft keyboard is
      // hidden using the row's window token.
      var im = (InputMethodManager)args.View.Context.GetSystemService("input_method");
      if (args.View.HasFocus == true)
      {
        args.View.ClearFocus();
        if (im != null)
        {
          im.HideSoftInputFromWindow(args.View.WindowToken, HideSoftInputFlags.None);
        }
      }
    }
  }
}
