/*
 * Checks non-empty Entry text with Utilities.IsValidEmailAddress and gives a translated error when
 * the check fails. Because DefaultValue is true, an empty field counts as valid.
 */
using CyveTix.App.Helpers;

namespace CyveTix.App.Controls.Behaviors
{
    public class EmailValidatorBehavior : BaseValidatorBehavior
    {
        public EmailValidatorBehavior()
        {
            DefaultValue = true;
            IsValid = true;       
        }

        protected override bool IsValidCheck(string value, out string error)
        {
            error = string.Empty;
            if (!Utilities.IsValidEmailAddress(value))
            {
                error = Helpers.Translator.TranslateToDo("Invalid email");
                return false;
            }
            return true;
        }
    }
}
