// Stand-in for Rg.Plugins.Popup's navigation (Contracts.IPopupNavigation, Services.PopupNavigation):
// the stack of popups shown above the app's pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly IPopupNavigation _instance = new PopupNavigationImpl();

        public static IPopupNavigation Instance => _instance;
    }

    /// <summary>
    /// The top of the stack is the last item. A pushed popup joins the application (for its
    /// resources) and appears; a removed one disappears and leaves it.
    /// </summary>
    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>
        /// The animate flag is ignored, and the task is already complete when it is returned,
        /// whereas the library animates the popup and completes its task only after the popup is
        /// shown.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (_stack.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            }
            _stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            return RemovePageAsync(_stack.Last(), animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            foreach (var page in _stack.ToList())
            {
                await RemovePageAsync(page, animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (!_stack.Remove(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
