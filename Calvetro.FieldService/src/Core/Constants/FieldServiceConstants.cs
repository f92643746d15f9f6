/*
 * Holds app-wide constants as fields of one static class: culture-dependent date and time
 * patterns, command names, three-letter request mode codes, two CSV file names, a numeric range,
 * resource keys for translated text, and paths to embedded language files. Every field except the
 * two doubles is a static readonly string, so its value is fixed once the type is initialized.
 * Callers read the fields directly without creating an instance. The resource keys and the
 * language file paths go together: a key yields text only when the loaded file has an entry whose
 * key is exactly that string. The only outside call is to CultureInfo, made during type
 * initialization.
 */
using System.Globalization;

namespace Calvetro.FieldService.Core.Constants
{
    /// <summary>
    /// Static, so it cannot be instantiated or inherited; members are reached as
    /// FieldServiceConstants.Name.
    /// </summary>
    public static class FieldServiceConstants
    {
        #region CultureConstants

        /// <summary>
        /// Read from CultureInfo.CurrentCulture once, when the class is first initialized, and kept
        /// after that. A later change of the current culture does not change these three strings.
        /// For example, ShortDatePattern is "M/d/yyyy" in en-US and "dd.MM.yyyy" in de-DE,
        /// whichever was current at that moment.
        /// </summary>
        public static readonly string DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        /// <summary>
        /// FullDateTimePattern holds the long date and the long time together, not just the date
        /// with its weekday. In en-US it is "dddd, MMMM d, yyyy h:mm:ss tt", so a value formatted
        /// with it also shows hours, minutes and seconds.
        /// </summary>
        public static readonly string DateFormatWithDay = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
        /// <summary>
        /// ShortTimePattern has no seconds: it is "h:mm tt" in en-US and "HH:mm" in de-DE.
        /// </summary>
        public static readonly string TimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        #endregion

        #region CommandConstants

        /// <summary>
        /// Each command value spells out its own field name. Renaming a field does not change its
        /// string, so after a rename the two no longer match.
        /// </summary>
        public static readonly string TapCommand = "TapCommand";
        public static readonly string LongPressRecordCommand = "LongPressRecordCommand";
        public static readonly string ContainerCommand = "ContainerCommand";
        public static readonly string ShowImageCommand = "ShowImageCommand";

        #endregion

        #region RequestModeConstants
        /// <summary>
        /// Each request mode is three upper-case letters, and all seventeen values in this group
        /// are different, so one code maps to one mode. A new mode needs a code that is not already
        /// in this list.
        /// </summary>
        public static readonly string ProductRequestMode = "PSI";
        public static readonly string PSActivationRequestMode = "PAC";
        public static readonly string PSQuestionnaireRequestMode = "PSQ";
        public static readonly string PESetVehicleRequestMode = "PVH";
        public static readonly string PEAddEquipmentRequestMode = "PAE";
        public static readonly string PEAddServiceElementRequestMode = "PAS";
        public static readonly string PESetInstalledBaseChecklistPropertiesRequestMode = "PCP";
        public static readonly string PEAddInstalledBaseChecklistItemInspectionRequestMode = "PCI";
        public static readonly string PEToggleInstalledBaseToInActiveRequestMode = "PDA";
        public static readonly string JobActivationRequestMode = "JAC";
        public static readonly string SetInvoiceStatusRequestMode = "IST";
        public static readonly string JESetFinishDateTimeDataRequestMode = "JFD";
        public static readonly string JESetStartDateTimeDataRequestMode = "JSD";
        public static readonly string JESetCommentsRequestMode = "JCM";
        public static readonly string JESetInternalCommentsRequestMode = "JIC";
        public static readonly string CreateDocumentAttachmentRequestMode = "DAS";
        public static readonly string SetDocumentAttachmentDescriptionRequestMode = "DAD";
        /// <summary>
        /// These two values sit in the request mode region but are file names, not codes, and each
        /// includes the .csv extension.
        /// </summary>
        public static readonly string EquipmentDataFile = "EquipmentData.csv";
        public static readonly string PartsDataFile = "PartsData.csv";

        #endregion

        #region ValidationRule
        /// <summary>
        /// The range runs from 0.0 to 100.0. Unlike every other field in the class, these two are
        /// not readonly, so an assignment anywhere changes the bound that every later reader sees.
        /// </summary>
        public static double MinValueForReason = 0.0;
        public static double MaxValueForReason = 100.0;

        #endregion
        #region ResourceKey

        /// <summary>
        /// Resource keys are looked up in the language text files by calvetro string. A key that is
        /// not in a file only shows up at run time, when that text is requested.
        /// </summary>
        public static readonly string QSyncData = "QSyncData";
        /// <summary>
        /// Most key values repeat their field name exactly, so a text can be found in a language
        /// file by searching for the field name. The exceptions are noted further down.
        /// </summary>
        public static readonly string QItemReason = "QItemReason";
        public static readonly string QName = "QName";
        public static readonly string STitle = "STitle";
        public static readonly string QShowHide = "QShowHide";
        public static readonly string SExpandCollapse = "SExpandCollapse";
        public static readonly string QError = "QError";
        /// <summary>
        /// Title and message are two separate keys, as with the other Title and Message pairs
        /// below. A dialog built from both needs an entry for each one.
        /// </summary>
        public static readonly string QGenericTitle = "QGenericTitle";
        public static readonly string QGenericMessage = "QGenericMessage";
        public static readonly string QSuccess = "QSuccess";
        public static readonly string QAll = "QAll";
        public static readonly string QLanguage = "QLanguage";
        public static readonly string QAppVersion = "QAppVersion";
        public static readonly string QLogout = "QLogout";
        public static readonly string QDescription = "QDescription";
        public static readonly string QItem = "QItem";
        public static readonly string QPart = "QPart";
        public static readonly string QCompany = "QCompany";
        public static readonly string QEmployee = "QEmployee";
        public static readonly string QPartNumber = "QPartNumber";
        public static readonly string QEquipment = "QEquipment";
        public static readonly string QLanguageFileUpdate = "QLanguageFileUpdate";
        public static readonly string QBusinessPartner = "QBusinessPartner";
        public static readonly string QBusinessPartnerNumber = "QBusinessPartnerNumber";
        public static readonly string QContact = "QContact";
        public static readonly string QRole = "QRole";
        public static readonly string QCostAmount = "QCostAmount";
        public static readonly string QSalesAmount = "QSalesAmount";
        public static readonly string QSelectedEquipment = "QSelectedEquipment";
        public static readonly string QBillable = "QBillable";
        public static readonly string QRemainingAmount = "QRemainingAmount";
        public static readonly string QSelectedParts = "QSelectedParts";
        public static readonly string QReferenceJob = "QReferenceJob";
        /// <summary>
        /// Each QEmpty key sits next to the key it pairs with (reference job, questionnaire, cost
        /// center, department, project). It is a separate string and is not built from that key at
        /// run time.
        /// </summary>
        public static readonly string QEmptyReferenceJob = "QEmptyReferenceJob";
        public static readonly string QQuestionnaire = "QQuestionnaire";
        public static readonly string QEmptyQuestionnaire = "QEmptyQuestionnaire";
        public static readonly string QJob = "QJob";
        public static readonly string QCostCenter = "QCostCenter";
        public static readonly string QEmptyCostCenter = "QEmptyCostCenter";
        public static readonly string QDepartment = "QDepartment";
        public static readonly string QEmptyDepartment = "QEmptyDepartment";
        public static readonly string QProject = "QProject";
        public static readonly string QEmptyProject = "QEmptyProject";
        public static readonly string QInvoiceAccount = "QInvoiceAccount";
        public static readonly string QStatus = "QStatus";
        public static readonly string QInvoicing = "QInvoicing";
        /// <summary>
        /// The time slot error title and message form one pair; QMoreThenOneDayTimeSlotError and
        /// QNoTimeSlotsForCreationError below follow the same pattern.
        /// </summary>
        public static readonly string QTimeSlotErrorTitle = "QTimeSlotErrorTitle";
        public static readonly string QTimeSlotErrorMessage = "QTimeSlotErrorMessage";
        public static readonly string QStart = "QStart";
        public static readonly string QNoStart = "QNoStart";
        public static readonly string QNoEnd = "QNoEnd";
        public static readonly string QFinish = "QFinish";
        public static readonly string QDuration = "QDuration";
        public static readonly string QOverride = "QOverride";
        public static readonly string QCancel = "QCancel";
        public static readonly string QHistory = "QHistory";
        public static readonly string QEquipmentTab = "QEquipmentTab";
        public static readonly string QPartsTab = "QPartsTab";
        /// <summary>
        /// The hour and minute symbols are separate keys, so a language file can give each unit its
        /// own symbol.
        /// </summary>
        public static readonly string QHourSymbol = "QHourSymbol";
        public static readonly string QMinuteSymbol = "QMinuteSymbol";
        public static readonly string QWarningForDataChange = "QWarningForDataChange";
        /// <summary>
        /// The key string is "QStthWentWrongErrorMessage", which differs from the field name.
        /// Language files must carry this exact spelling, and searching them for the field name
        /// finds nothing.
        /// </summary>
        public static readonly string QSthWentWrongErrorMessage = "QStthWentWrongErrorMessage";
        public static readonly string QRequired = "QRequired";
        /// <summary>
        /// These keys hold text only. The numeric bounds are in MinValueForReason and
        /// MaxValueForReason, and this class does not link the two.
        /// </summary>
        public static readonly string QMinPercentageAmount = "QMinPercentageAmount";
        public static readonly string QMaxPercentageAmount = "QMaxPercentageAmount";
        public static readonly string QInvalidAmount = "QInvalidAmount";
        public static readonly string QNone = "QNone";
        public static readonly string QSelect = "QSelect";
        public static readonly string QChange = "QChange";
        public static readonly string QFromTo = "QFromTo";
        public static readonly string QStartTime = "QStartTime";
        public static readonly string QReportedTime = "QReportedTime";
        public static readonly string QMobilePhone = "QMobilePhone";
        public static readonly string QWorkPhone = "QWorkPhone";
        public static readonly string QHomePhone = "QHomePhone";
        /// <summary>
        /// Open, in progress and finished are three separate keys, one for each state name.
        /// </summary>
        public static readonly string QOpen = "QOpen";
        public static readonly string QInProgress = "QInProgress";
        public static readonly string QFinished = "QFinished";
        public static readonly string QTasks = "QTasks";
        public static readonly string QService = "QService";
        public static readonly string QRemote = "QRemote";
        public static readonly string QEmployeeDetails = "QEmployeeDetails";
        /// <summary>
        /// The confirmation for finishing a job is another title and message pair of separate keys.
        /// </summary>
        public static readonly string QFinishJobConfirmationTitle = "QFinishJobConfirmationTitle";
        public static readonly string QFinishJobConfirmationMessage = "QFinishJobConfirmationMessage";
        public static readonly string QMaterials = "QMaterials";
        public static readonly string QOverview = "QOverview";
        public static readonly string QDistance = "QDistance";
        public static readonly string QTravelTime = "QTravelTime";
        public static readonly string QEstimatedTravelTime = "QEstimatedTravelTime";
        public static readonly string QInspection = "QInspection";
        public static readonly string QInstalledBase = "QInstalledBase";
        /// <summary>
        /// Long key strings are allowed. Only an exact match against a language file entry matters,
        /// not the length.
        /// </summary>
        public static readonly string QTravelSheetLinesHasChangedErrorTitle = "QTravelSheetLinesHasChangedErrorTitle";
        public static readonly string QTravelSheetLinesHasChangedErrorMessage = "QTravelSheetLinesHasChangedErrorMessage";
        public static readonly string QOneServiceCompanyErrorTitle = "QOneServiceCompanyErrorTitle";
        public static readonly string QOneServiceCompanyErrorMessage = "QOneServiceCompanyErrorMessage";
        /// <summary>
        /// This pair reuses the key strings of the service-company pair above instead of having its
        /// own, so both pairs show the same text. To give cost center companies their own wording,
        /// change these values and add matching entries to every language file.
        /// </summary>
        public static readonly string QOneCostCenterCompanyErrorTitle = "QOneServiceCompanyErrorTitle";
        public static readonly string QOneCostCenterCompanyErrorMessage = "QOneServiceCompanyErrorMessage";
        /// <summary>
        /// The offline-changes, no-invoice-account and multiple-invoice-accounts errors each use
        /// their own distinct title and message keys.
        /// </summary>
        public static readonly string QOfflineChangesExistErrorTitle = "QOfflineChangesExistErrorTitle";
        public static readonly string QOfflineChangesExistErrorMessage = "QOfflineChangesExistErrorMessage";
        public static readonly string QNoInvoiceAccountErrorTitle = "QNoInvoiceAccountErrorTitle";
        public static readonly string QNoInvoiceAccountErrorMessage = "QNoInvoiceAccountErrorMessage";
        public static readonly string QMultipleInvoiceAccountsErrorTitle = "QMultipleInvoiceAccountsErrorTitle";
        public static readonly string QMultipleInvoiceAccountsErrorMessage = "QMultipleInvoiceAccountsErrorMessage";
        /// <summary>
        /// The two select titles have distinct keys, unlike the error pair shared above.
        /// </summary>
        public static readonly string QSelectServiceCompanyTitle = "QSelectServiceCompanyTitle";
        public static readonly string QSelectCostCenterCompanyTitle = "QSelectCostCenterCompanyTitle";
        public static readonly string QNoJobQuestionnaires = "QNoJobQuestionnaires";
        public static readonly string QServiceRequestDateTime = "QServiceRequestDateTime";
        public static readonly string QNoPlannedDates = "QNoPlannedDates";
        public static readonly string QReasonCode = "QReasonCode";
        public static readonly string QChecked = "QChecked";
        public static readonly string QUnChecked = "QUnChecked";
        public static readonly string QMeasureItemNumberTitle = "QMeasureItemNumberTitle";
        public static readonly string QServicePartner = "QServicePartner";
        public static readonly string QNoContacts = "QNoContacts";
        public static readonly string QPlannedCostAmount = "QPlannedCostAmount";
        public static readonly string QPlannedSalesAmount = "QPlannedSalesAmount";
        public static readonly string QMandatoryCell = "QMandatoryCell";
        public static readonly string QRepeat = "QRepeat";
        public static readonly string QBasicValue = "QBasicValue";
        public static readonly string QPerformedBy = "QPerformedBy";
        public static readonly string QChoseFirstPerformer = "QChoseFirstPerformer";
        public static readonly string QChangePerformer = "QChangePerformer";
        /// <summary>
        /// The no-employee error follows the same Title and Message pattern.
        /// </summary>
        public static readonly string QNoEmployeeErrorTitle = "QNoEmployeeErrorTitle";
        public static readonly string QNoEmployeeErrorMessage = "QNoEmployeeErrorMessage";
        public static readonly string QNoTimeSlotsForCreationErrorTitle = "QNoTimeSlotsForCreationErrorTitle";
        public static readonly string QNoTimeSlotsForCreationErrorMessage = "QNoTimeSlotsForCreationErrorMessage";
        public static readonly string QAddTimeSlots = "QAddTimeSlots";
        public static readonly string QAttachActivities = "QAttachActivities";
        public static readonly string QAdd = "QAdd";
        public static readonly string QWOTitle = "QWOTitle";
        public static readonly string QCheckGPS = "QCheckGPS";
        public static readonly string QMoreThenOneDayTimeSlotErrorTitle = "QMoreThenOneDayTimeSlotErrorTitle";
        public static readonly string QMoreThenOneDayTimeSlotErrorMessage = "QMoreThenOneDayTimeSlotErrorMessage";
        public static readonly string QDays = "QDays";
        /// <summary>
        /// Like STitle and SExpandCollapse, these keys begin with S rather than Q. The prefix is
        /// part of the key string, so the language file must contain it as written.
        /// </summary>
        public static readonly string SOkAlert = "SOkAlert";
        public static readonly string SCancelAlert = "SCancelAlert";
        public static readonly string QEquipmentTS = "QEquipmentTS";
        public static readonly string QDate = "QDate";
        /// <summary>
        /// The event-log error pair uses the same two-key pattern as the other errors.
        /// </summary>
        public static readonly string QNoDataForEventLogErrorTitle = "QNoDataForEventLogErrorTitle";
        public static readonly string QNoDataForEventLogErrorMessage = "QNoDataForEventLogErrorMessage";
        public static readonly string QEvent = "QEvent";
        public static readonly string QDetail = "QDetail";
        public static readonly string QUser = "QUser";
        public static readonly string QBackroomServerError = "QBackroomServerError";
        public static readonly string QTypeOfWork = "QTypeOfWork";
        public static readonly string QSalesUnit = "QSalesUnit";
        /// <summary>
        /// The numbers 1 and 2 are part of each sales dimension key, so each dimension has its own
        /// entry.
        /// </summary>
        public static readonly string QSalesDimension1 = "QSalesDimension1";
        public static readonly string QSalesDimension2 = "QSalesDimension2";
        public static readonly string QSalesPrice = "QSalesPrice";
        /// <summary>
        /// Price and discount each have a plain key and a separate Percentage key.
        /// </summary>
        public static readonly string QSalesPricePercentage = "QSalesPricePercentage";
        public static readonly string QSalesDiscount = "QSalesDiscount";
        public static readonly string QSalesDiscountPercentage = "QSalesDiscountPercentage";
        public static readonly string QStockItem = "QStockItem";
        public static readonly string QPrintReport = "QPrintReport";
        public static readonly string QSerialNumber = "QSerialNumber";
        public static readonly string QTimeSlots = "QTimeSlots";
        /// <summary>
        /// Start and finish each have three keys: a date, a start time and an end time. That gives
        /// six keys in this group: StartDate, StartTimeStart, EndTimeStart, FinishDate,
        /// StartTimeFinish and EndTimeFinish.
        /// </summary>
        public static readonly string QStartDate = "QStartDate";
        public static readonly string QStartTimeStart = "QStartTimeStart";
        public static readonly string QEndTimeStart = "QEndTimeStart";
        public static readonly string QFinishDate = "QFinishDate";
        public static readonly string QStartTimeFinish = "QStartTimeFinish";
        public static readonly string QEndTimeFinish = "QEndTimeFinish";
        /// <summary>
        /// Line type and line subtype are separate keys.
        /// </summary>
        public static readonly string QTimeSlotType = "QTimeSlotType";
        public static readonly string QFindDirections = "QFindDirections";
        public static readonly string QPlace = "QPlace";
        public static readonly string QLines = "QLines";
        public static readonly string QLineType = "QLineType";
        public static readonly string QLineSubType = "QLineSubType";
        public static readonly string QVehicles = "QVehicles";
        public static readonly string QVehicle = "QVehicle";
        public static readonly string QCannotDownload = "QCannotDownload";
        /// <summary>
        /// The class keeps no list of all keys, so adding one means only a new field here plus an
        /// entry in each language file.
        /// </summary>
        public static readonly string QAssetType = "QAssetType";

        #endregion

        #region ResourcePathKey
        /// <summary>
        /// Each path points to a language file embedded in the assembly, under the namespace
        /// Calvetro.FieldService.Assets.LanguageFiles. Moving or renaming a file changes its resource
        /// name, and then the matching path here no longer resolves.
        /// </summary>
        public static readonly string PathQI1524DEU = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1524DEU.txt";
        /// <summary>
        /// Each file set has DEU, ENU and NLD files. These suffixes match what
        /// CultureInfo.ThreeLetterWindowsLanguageName returns for German, US English and Dutch.
        /// </summary>
        public static readonly string PathQI1524ENU = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1524ENU.txt";
        public static readonly string PathQI1524NLD = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1524NLD.txt";
        public static readonly string PathQI1548DEU = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1548DEU.txt";
        public static readonly string PathQI1548ENU = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1548ENU.txt";
        public static readonly string PathQI1548NLD = "resource://Calvetro.FieldService.Assets.LanguageFiles.QI1548NLD.txt";

        #endregion
    }
}
