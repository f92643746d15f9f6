/*
 * Carries signing data; the contact name can only be set within this assembly.
 */
namespace Calvetro.FieldService.ViewModels
{
    public class SignDocumentParameter
    {
        public string CustomerName { get; set; }
        public string[] JobDetailIds { get; set; }
        public string AccountContactName { get; internal set; }
    }
}
