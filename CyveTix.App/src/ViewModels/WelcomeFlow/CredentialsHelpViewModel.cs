/*
 * Popup with help text for the server-address field. It sets a translated title when initialized
 * and supplies its description through TranslateToDo.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Essentials;

namespace CyveTix.App.ViewModels.WelcomeFlow
{
    public class CredentialsHelpViewModel : BasePopupViewModel, ICredentialsHelpViewModel
    {
        public string Description => Translator.TranslateToDo("The Synergy URL is the URL that you use to start Calvetro Synergy Enterprise. \nYou can find it in the address bar of the browser that you are using on your computer. If you for example see \"https://synergy.mycompany.nl/docs/portal.aspx\", you just need to type \"https://synergy.mycompany.nl\" in the Synergy URL field in the app.");

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The title is set after base initialization, when the popup is ready to display it.
            SetTitle(Translator.Translate("37669", "Synergy URL"));
        }
    }
}
