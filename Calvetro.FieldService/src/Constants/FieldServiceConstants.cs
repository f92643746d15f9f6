/*
 * Keeps the field service's shared strings in one place: keys for local and device-preview
 * settings, the conflict mode and item browser search tab settings, two document type names, a
 * report setting name and a temp folder name, plus one numeric constant. Callers use these names
 * instead of repeating the literals.
 */
namespace Calvetro.FieldService.Constants
{
    public static class FieldServiceConstants
    {
        public const string FieldServiceLocalSetting = "FieldServiceLocal";
        public const string UseDevicePreviewSettingsKey = "UseDevicePreview";
        public const string IsConflictModeSettingsKey = "IsConflictMode";
        public const string ItemBrowserSearchTabSettingName = "ItemBrowserSearchTab";
        public const string UseDevicePreviewWarningKey = "UseDevicePreviewWarning";
        public const string FieldServiceDocumentType = "DocTypeServiceSlip";
        public const string FieldServiceDocumentTypeContract = "DocTypeServiceContract";
        public const string ReportMobileServicesWithSignature = "ReportMobileServicesWithSignature";
        public const string TempFolder = "tempreports";
        public const double IntegratedWebserviceCall = 267;
    }
}
