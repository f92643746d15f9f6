/*
 * Popup view model that gives a translated help text on taking the Synergy URL from the browser
 * address bar, and titles the popup on initialization.
 */
namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    using CyveTix.App.Helpers;
    using CyveTix.App.ViewModels;
    using CyveTix.App.ViewModels.BaseClasses;

    public class CredentialsHelpViewModel : BasePopupViewModel, ICredentialsHelpViewModel
    {
        /// <summary>
        /// The text goes through the translator again on every read and is not cached.
        /// </summary>
        public string Description => Translator.TranslateToDo("The Synergy URL is the URL that you use to start Calvetro Synergy Enterprise. \n" +
            "You can find it in the address bar of the browser that you are using on your computer. If you for example see \"https://synergy.mycompany.nl/docs/portal.aspx\", " +
            "you just need to type \"https://synergy.mycompany.nl\" in the Synergy URL field in the app.");

        public CredentialsHelpViewModel()
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.SetTitle(Translator.Translate("37669", defaultValue: "Synergy URL"));
        }
    }
}
