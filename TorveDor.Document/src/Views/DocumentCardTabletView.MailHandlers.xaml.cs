/*
 * Code-behind for a tablet message card that handles its toolbar and flyout menu taps.
 * LoadToolbarItems turns up to five of the bound message's attachments into toolbar entries and
 * stores them on the message. It then loads all of them at once on the main thread. The flyout
 * handlers close the flyout first and then act on the view model, but only when the binding
 * context is a MessageDetailsViewModel. Changing the flyout's binding context rebuilds the
 * toolbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.Services;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCardTabletView : ContentView
    {
        /// <summary>
        /// Set to true in LoadToolbarItems when the toolbar list reaches five items.
        /// </summary>
        public bool IsMoreToolbarIconVisible { get; set; }

        private void LoadToolbarItems()
        {
            try
            {
                var items = new List<AttachmentItem>();
                if (BindingContext is MessageDetailsViewModel viewModel)
                {
                    // TakeLast keeps the final five attachments in list order. Three attachments
                    // yield all three, and eight yield the last five.
                    foreach (var item in viewModel.Message.Attachments.TakeLast(5))
                    {
                        AttachmentItem? attachment = AttachmentItem.LoadAttachment(item, viewModel.Message.Id, item.IsAttachment);
                        // The toolbar copy is flagged as not an attachment, whatever value was
                        // passed to LoadAttachment.
                        attachment.IsAttachment = false;
                        items.Add(attachment);
                    }

                    // A count of exactly five means the TakeLast cap was reached. Seven
                    // attachments set the flag, while four leave it unchanged.
                    if (items.Count == 5)
                    {
                        IsMoreToolbarIconVisible = true;
                    }

                    viewModel.Message.ToolbarItems = items;

                    // The loads run later on the UI thread, after ToolbarItems is already
                    // assigned. They all start together, and WhenAll waits for them to finish.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (viewModel.Message.Attachments.Count > 0)
                        {
                            var tasks = new List<Task>();

                            foreach (var attachment in items)
                            {
                                tasks.Add(viewModel.LoadAttachmentItems(attachment));
                            }

                            await Task.WhenAll(tasks);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LoggerService.WriteLog(LogType.ERROR, ex);
            }
        }

        private async void HideShowStarIconClick(object sender, EventArgs e)
        {
            var result = await Navigation.PresentSearchViewAsync();
        }

        private void OnMenuClicked(object sender, EventArgs e)
        {
            // The flyout closes even when the binding context is not the expected view model.
            flyoutContentView.IsOpen = false;
            if (BindingContext is MessageDetailsViewModel viewModel)
            {
                viewModel.ExecuteToggleMenuVisibilityCommand.Execute(this);
            }
        }

        private void OnTextFormatingClicked(object sender, EventArgs e)
        {
            flyoutContentView.IsOpen = false;
            if (BindingContext is MessageDetailsViewModel viewModel)
            {
                viewModel.FormattingMenuVisibility = !viewModel.FormattingMenuVisibility;
            }
        }

        private void OnSignatureClicked(object sender, EventArgs e)
        {
            flyoutContentView.IsOpen = false;
            if (BindingContext is MessageDetailsViewModel viewModel)
            {
                var selectedRecipient = viewModel.SelectedRecipient;
                if (selectedRecipient != null)
                {
                    // Only the first signature block of the selected recipient is used. With no
                    // recipient or no block, nothing is inserted.
                    var signature = selectedRecipient.SignBlockList.FirstOrDefault();
                    if (signature != null)
                    {
                        // Prints a newline, a space and then the signature name.
                        viewModel.RichTextEditor.Document.Print($"{Environment.NewLine} {signature.Name}");
                    }
                }
            }
        }

        private void OnImportantClicked(object sender, EventArgs e)
        {
            flyoutContentView.IsOpen = false;
            if (BindingContext is MessageDetailsViewModel viewModel)
            {
                viewModel.SetImportantMessage(!viewModel.IsImportant);
            }
        }

        public void SetBackgroundColorValue(Color color)
        {
            mainGrid.BackgroundColor = color;
        }

        public void DocumentCardTabletView_SizeChanged(object sender, EventArgs e)
        {
            editor.SizeChanged();
            // After a resize, the editor recalculates its layout and the rich editor container is
            // hidden.
            richEditorContainer.IsVisible = false;
        }

        public void FlyoutContentView_BindingContextChanged(object sender, EventArgs e)
        {
            // Any new binding context rebuilds the toolbar list from that context's message.
            LoadToolbarItems();
        }
    }
}
