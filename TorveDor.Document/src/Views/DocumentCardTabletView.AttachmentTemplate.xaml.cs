/*
 * Builds the visual tree for one attachment cell in code and returns it from LoadDataTemplate. The
 * fixed-height grid stacks several views that each show or hide through their own binding: an icon
 * when IsAttachment is true, the image when IsImage is true, a spinner while IsLoading, and a
 * rounded caption with a small icon and the file name. A tap sends the cell's item to
 * AttachmentSelectedCommand on the binding context of the element named attachmentsList.
 * FindReference finds that element in the name scopes of parentValues, so parentValues must be set
 * before LoadDataTemplate runs.
 */
#pragma warning disable
using System;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorveDor.Document.Views
{
	public partial class DocumentCardTabletView : ContentView
	{
		private sealed partial class AttachmentItemTemplate
		{
			internal DocumentCardTabletView root;
			/// <summary>
			/// FindReference searches these in array order, and the first one whose name scope
			/// holds the name wins.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 96, VerticalOptions = LayoutOptions.FillAndExpand };
				// Each new cell gets its own empty name scope, separate from the page's scope.
				NameScope.SetNameScope(grid, new NameScope());
				grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

				var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// The command comes from the list's BindingContext rather than from the cell's
				// item, and the "." parameter on the next line passes the tapped item to that
				// command.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentSelectedCommand", source: FindReference("attachmentsList")));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				grid.GestureRecognizers.Add(tapGesture);

				var attachmentGrid = new Grid();
				// All children share the grid's single cell and are drawn in the order they are
				// added: the image covers the icon, the spinner covers the image, and the caption
				// sits on top.
				attachmentGrid.SetBinding(VisualElement.IsVisibleProperty, "IsAttachment");
				var attachmentIcon = new CalvetroSvgIcon { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
				attachmentIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
				attachmentIcon.SetValue(CalvetroSvgIcon.SizeProperty, 48);
				attachmentIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AttachmentIconColor");
				attachmentGrid.Children.Add(attachmentIcon);
				grid.Children.Add(attachmentGrid);

				var image = new Image { Margin = new Thickness(0, 0, 1, 1), VerticalOptions = LayoutOptions.Fill, Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.Fill };
				image.SetBinding(VisualElement.IsVisibleProperty, "IsImage");
				image.SetBinding(Image.SourceProperty, "Image");
				grid.Children.Add(image);

				// IsRunning is always true, so only the IsLoading binding decides whether the
				// spinner appears.
				var activityIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, Scale = 1, WidthRequest = 40, HeightRequest = 40, VerticalOptions = LayoutOptions.Center, IsRunning = true, Color = Color.Black };
				activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
				grid.Children.Add(activityIndicator);

				// The caption sits at the bottom left with a 16-unit margin, and its height comes
				// from the Double32 resource.
				var border = new StylableBorder();
				border.SetDynamicResource(StylableBorder.FillColorProperty, "TransparentMedium");
				border.SetDynamicResource(VisualElement.HeightRequestProperty, "Double32");
				border.HorizontalOptions = LayoutOptions.Start;
				border.VerticalOptions = LayoutOptions.End;
				border.Margin = new Thickness(16);
				border.SetValue(StylableBorder.CornerRadiusProperty, 8);

				var stackLayout = new StackLayout { Margin = new Thickness(4), Orientation = StackOrientation.Horizontal, Spacing = 4 };
				var smallIcon = new CalvetroSvgIcon { VerticalOptions = LayoutOptions.Center };
				smallIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
				smallIcon.SetValue(CalvetroSvgIcon.SizeProperty, 16);
				// Unlike the large icon, which is bound to AttachmentIconColor, this icon is
				// always white to match the label.
				smallIcon.SetValue(CalvetroSvgIcon.ColorProperty, Color.White);
				stackLayout.Children.Add(smallIcon);

				var fileNameLabel = new Label { MaxLines = 1, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
				fileNameLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
				// A locally set color overrides any text color from the CellMainLabel style.
				fileNameLabel.TextColor = Color.White;
				fileNameLabel.SetBinding(Label.TextProperty, "AttachmentFileName");
				fileNameLabel.AutomationId = "DocumentCardView_lblAttachment";
				stackLayout.Children.Add(fileNameLabel);

				border.Children.Add(stackLayout);
				grid.Children.Add(border);
				return grid;
			}

			private object FindReference(string name)
			{
				foreach (var value in parentValues)
				{
					// Entries that are not BindableObjects, or that have no name scope, are
					// skipped.
					if (value is BindableObject bindable)
					{
						var found = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
						{
							return found;
						}
					}
				}
				// Reached when no entry holds the name, including when parentValues is empty.
				throw new InvalidOperationException("Can not find the object referenced by `" + name + "`");
			}
		}
	}
}
#pragma warning restore
