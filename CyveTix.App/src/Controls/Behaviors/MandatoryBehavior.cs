/*
 * Treats an Entry as invalid while it is empty. With DefaultValue false, empty text fails with the
 * translated mandatory message, and any non-empty text passes.
 */
namespace CyveTix.App.Controls.Behaviors
{
    public class MandatoryBehavior : BaseValidatorBehavior
    {
        public MandatoryBehavior()
        {
            DefaultValue = false;
        }

        protected override bool IsValidCheck(string value, out string error)
        {
            error = Helpers.Translator.Translate("1795", "Mandatory");
            return !string.IsNullOrEmpty(value);
        }
    }
}
