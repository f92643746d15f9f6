/*
 * Checks non-empty Entry text with Utilities.IsValidWebsite and gives a translated error when the
 * check fails. Because DefaultValue is true, an empty field counts as valid.
 */
using CyveTix.App.Helpers;

namespace CyveTix.App.Controls.Behaviors
{
    public class WebsiteValidatorBehavior : BaseValidatorBehavior
    {
        public WebsiteValidatorBehavior()
        {
            DefaultValue = true;
            IsValid = true;
        }

        protected override bool IsValidCheck(string value, out string error)
        {
            error = string.Empty;
            if (!Utilities.IsValidWebsite(value))
            {
                error = Helpers.Translator.TranslateToDo("Invalid Url");
                return false;
            }
            return true;
        }
    }
}
