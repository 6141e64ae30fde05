/*
 * Defines caption strings for each screen as public constants, so every screen shares one spelling
 * instead of repeating literals. Almost every value is exactly its own constant name. The
 * exceptions are ChecklistOverView_OrderTitle, the sort dictionary's values, and
 * LoginView_SyncDataDialogText, whose value ends in two non-breaking spaces. The class has no
 * behaviour. Consts are copied into the calling code at compile time, so changing a value means
 * rebuilding callers in other assemblies. The two static fields are read at runtime instead.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.UI.Captions
{
    public static class ViewCaptions
    {
        /// <summary>
        /// Three keys for the additional-fields screen: the navigation bar title, Loading and
        /// Saving. Like the rest of the class, each value repeats the constant name character for
        /// character, so any lookup keyed on these strings must match that exact spelling and case.
        /// </summary>
        public const string AdditionalFieldsView_NavigationBarTitle = "AdditionalFieldsView_NavigationBarTitle";
        public const string AdditionalFieldsView_Loading = "AdditionalFieldsView_Loading";
        public const string AdditionalFieldsView_Saving = "AdditionalFieldsView_Saving";

        /// <summary>
        /// The article list has only a title key here. Its other texts, if any, come from
        /// elsewhere.
        /// </summary>
        public const string ArticleListView_NavigationBarTitle = "ArticleListView_NavigationBarTitle";

        /// <summary>
        /// Article screen keys. The scanner permission group below carries separate _Redirect_IOs
        /// and _Redirect_IOs_Title constants, so a message and its title are looked up by two
        /// different values.
        /// </summary>
        public const string ArticleView_NavigationBarTitle = "ArticleView_NavigationBarTitle";
        public const string ArticleView_Deleting = "ArticleView_Deleting";
        public const string ArticleView_CheckArticleButtonText = "ArticleView_CheckArticleButtonText";
        public const string ArticleView_Error_Permission_Scanner = "ArticleView_Error_Permission_Scanner";
        public const string ArticleView_Error_Permission_Scanner_Redirect_IOs = "ArticleView_Error_Permission_Scanner_Redirect_IOs";
        public const string ArticleView_Error_Permission_Scanner_Redirect_IOs_Title = "ArticleView_Error_Permission_Scanner_Redirect_IOs_Title";
        /// <summary>
        /// This key has no screen prefix, unlike most in the class. Its value is still just its own
        /// name.
        /// </summary>
        public const string GotoSettingsButton = "GotoSettingsButton";

        public const string ReportVIew_Loading = "ReportVIew_Loading";

        public const string ReportView_NavigationBarTitle = "ReportView_NavigationBarTitle";

        /// <summary>
        /// Twelve keys for the mail screen, covering the title, loading text, the To, Cc, Bcc,
        /// attachment, subject and body labels, a success title and two numbered errors. Values
        /// keep the names' spellings such as "Adress", "Attachement" and "Sucess", so lookups must
        /// use those forms.
        /// </summary>
        public const string MailView_NavigationBarTitle = "MailView_NavigationBarTitle";
        public const string MailView_Loading = "MailView_Loading";
        public const string MailView_ErrorNoAdress = "MailView_ErrorNoAdress";
        public const string MailView_ToTitle = "MailView_ToTitle";
        public const string MailView_CcTitle = "MailView_CcTitle";
        public const string MailView_BccTitle = "MailView_BccTitle";
        public const string MailView_AttachementTitle = "MailView_AttachementTitle";
        public const string MailView_SubjectTitle = "MailView_SubjectTitle";
        public const string MailView_BodyTitle = "MailView_BodyTitle";
        public const string MailView_SucessTitle = "MailView_SucessTitle";
        public const string MailView_Error1 = "MailView_Error1";
        public const string MailView_Error2 = "MailView_Error2";

        //CameraView
        public const string CameraView_NavigationBarTitle = "CameraView_NavigationBarTitle";
        /// <summary>
        /// Camera screen keys. The permission pair is spelled Redirect_IOs in one name and
        /// Redirect_Ios_Title in the next, and each value follows its own name's casing.
        /// </summary>
        public const string CameraView_Delete = "CameraView_Delete";
        public const string CameraView_Error_Permission = "CameraView_Error_Permission";
        public const string CameraView_Error_Permission_Redirect_IOs = "CameraView_Error_Permission_Redirect_IOs";
        public const string CameraView_Error_Permission_Redirect_Ios_Title = "CameraView_Error_Permission_Redirect_Ios_Title";

        /// <summary>
        /// One of the few constants whose value differs from its name. The value is the short
        /// string "OrderTitle", not "ChecklistOverView_OrderTitle".
        /// </summary>
        public const string ChecklistOverView_OrderTitle = "OrderTitle";
        /// <summary>
        /// Maps each of eight SortItem.SortTypes members to a caption key string. Reading it with
        /// the indexer for a SortTypes value that has no entry throws KeyNotFoundException.
        /// readonly only fixes the reference, so the dictionary contents can still be changed at
        /// runtime. A duplicate key in this initializer would throw when the class is first used.
        /// </summary>
        public static readonly Dictionary<SortItem.SortTypes, string> ChecklistOverView_SortItemCaptions = new Dictionary<SortItem.SortTypes, string>
        {
            {SortItem.SortTypes.CHECKLIST_NUMBER, "Sort_ChecklistNumberLabel"},
            {SortItem.SortTypes.STORE_NUMBER, "Sort_StoreNumberLabel"},
            {SortItem.SortTypes.STORE_DESCRIPTION, "Sort_StoreDescriptionLabel"},
            {SortItem.SortTypes.STORE_CITY, "Sort_CityLabel"},
            {SortItem.SortTypes.STORE_STREET, "Sort_StreetLabel"},
            {SortItem.SortTypes.TEMPLATE, "Sort_TemplateLabel"},
            {SortItem.SortTypes.DATETIME, "Sort_DateTimeLabel"},
            {SortItem.SortTypes.TESTTYPE, "Sort_TestTypeLabel"}
        };

        /// <summary>
        /// Keys for the checklist description list: its actions (sort, send, report, delete, state,
        /// additional fields, signature, details, history, comment) and its status texts for
        /// loading, deleting and report loading.
        /// </summary>
        public const string ChecklistDescriptionListView_Sort = "ChecklistDescriptionListView_Sort";
        public const string ChecklistDescriptionListView_Send = "ChecklistDescriptionListView_Send";
        public const string ChecklistDescriptionListView_Report = "ChecklistDescriptionListView_Report";
        public const string ChecklistDescriptionListView_Delete = "ChecklistDescriptionListView_Delete";
        public const string ChecklistDescriptionListView_State = "ChecklistDescriptionListView_State";
        public const string ChecklistDescriptionListView_AdditionalFields = "ChecklistDescriptionListView_AdditionalFields";
        public const string ChecklistDescriptionListView_Signature = "ChecklistDescriptionListView_Signature";
        public const string ChecklistDescriptionListView_Details = "ChecklistDescriptionListView_Details";
        public const string ChecklistDescriptionListView_LoadHistory = "ChecklistDescriptionListView_LoadHistory";
        public const string ChecklistDescriptionListView_ShowHistory = "ChecklistDescriptionListView_ShowHistory";
        public const string ChecklistDescriptionListView_ShowComment = "ChecklistDescriptionListView_ShowComment";
        /// <summary>
        /// Value keeps the mixed-language name "ErrorStateKomplettErfasst" exactly. The similarly
        /// named Error_No_State_with_KomplettErfasst further down is a separate constant with its
        /// own value.
        /// </summary>
        public const string ChecklistDescriptionListView_ErrorStateKomplettErfasst = "ChecklistDescriptionListView_ErrorStateKomplettErfasst";
        /// <summary>
        /// A general error key without a screen prefix, sitting inside the checklist description
        /// group. Its value is just its own name.
        /// </summary>
        public const string Error_Fehler = "Error_Fehler";
        public const string ChecklistDescriptionListView_LoadReport = "ChecklistDescriptionListView_LoadReport";
        public const string ChecklistDescriptionListView_Loading = "ChecklistDescriptionListView_Loading";
        public const string ChecklistDescriptionListView_Deleting = "ChecklistDescriptionListView_Deleting";

        /// <summary>
        /// Checklist template list keys: title and loading text.
        /// </summary>
        public const string ChecklistTemplateListView_NavigationBarTitle = "ChecklistTemplateListView_NavigationBarTitle";
        public const string ChecklistTemplateListView_Loading = "ChecklistTemplateListView_Loading";

        //Create Checklist view
        public const string CreateChecklistView_InspectorLabel = "CreateChecklistView_InspectorLabel";
        /// <summary>
        /// Keys for creating a checklist: inspector, profile, option profile and checkbox labels,
        /// plus title, loading texts and an invalid-tester notification.
        /// </summary>
        public const string CreateChecklistView_ProfileLabel = "CreateChecklistView_ProfileLabel";
        public const string CreateChecklistView_OptionProfileLabel = "CreateChecklistView_OptionProfileLabel";
        public const string CreateChecklistView_CheckBoxLabel = "CreateChecklistView_CheckBoxLabel";
        /// <summary>
        /// Unlike its neighbours this is a static field, not a const. Code can reassign it at
        /// runtime, and readers get the current value rather than a compile-time copy.
        /// </summary>
        public static string CreateChecklistView_NavigationBarTitleLoading = "CreateChecklistView_NavigationBarTitleLoading";
        public const string CreateChecklistView_NavigationBarTitle = "CreateChecklistView_NavigationBarTitle";
        public const string CreateChecklistView_Loading = "CreateChecklistView_Loading";
        /// <summary>
        /// Notification key placed with the create-checklist group. The value matches its name.
        /// </summary>
        public const string Notification_Invalid_Tester = "Notification_Invalid_Tester";

        /// <summary>
        /// History screen keys, including two numbered titles. HistoryView_Title_01 and _02 are
        /// independent values, and nothing here combines them.
        /// </summary>
        public const string HistoryView_NavigationBarTitle = "HistoryView_NavigationBarTitle";
        public const string HistoryView_Title_01 = "HistoryView_Title_01";
        public const string HistoryView_Title_02 = "HistoryView_Title_02";
        public const string HistoryView_Loading = "HistoryView_Loading";
        public const string HistoryView_EvaluationResult = "HistoryView_EvaluationResult";
        public const string HistoryView_ChecklistNumber = "HistoryView_ChecklistNumber";

		//QuestionList View
		public const string QuestionList_FeststellungMissing = "QuestionList_FeststellungMissing";

        //Info View
        public const string InfoView_NavigationBarTitle = "InfoView_NavigationBarTitle";
        /// <summary>
        /// Info screen keys for app version, app name, server version, error log and error log
        /// directory, and creating an error.
        /// </summary>
        public const string InfoView_AppVersionLabel = "InfoView_AppVersionLabel";
        public const string InfoView_AppNameLabel = "InfoView_AppNameLabel";
        public const string InfoView_ServerVersionLabel = "InfoView_ServerVersionLabel";
        public const string InfoView_ErrorLogLabel = "InfoView_ErrorLogLabel";
        /// <summary>
        /// A LoginView_ key declared inside the info group. Its value follows its own name, so
        /// moving it to the login group changes nothing at runtime.
        /// </summary>
        public const string LoginView_ErrorLogLabel = "LoginView_ErrorLogLabel";
        public const string InfoView_ErrorLogDirectoryLabel = "InfoView_ErrorLogDirectoryLabel";
        public const string InfoView_CreateErrorLabel = "InfoView_CreateErrorLabel";

        //Login view
        public const string LoginView_Title = "LoginView_Title";
        /// <summary>
        /// Login screen keys for buttons, the password, username and server URL hints, the sync
        /// dialogs, the privacy notice button, biometric login and a database update message.
        /// </summary>
        public const string LoginView_LoginButton = "LoginView_LoginButton";
        public const string LoginView_PasswordResetButton = "LoginView_PasswordResetButton";
        public const string LoginView_PasswordHint = "LoginView_PasswordHint";
        public const string LoginView_UsernameHint = "LoginView_UsernameHint";
        public const string LoginView_ServerUrlHint = "LoginView_ServerUrlHint";
        public const string LoginView_StartSynchronisationDialogText = "LoginView_StartSynchronisationDialogText";
        /// <summary>
        /// The only value with trailing characters. It ends in two U+00A0 non-breaking spaces, so
        /// it equals neither its own name nor a trimmed string, and a lookup using the plain name
        /// text will not match it.
        /// </summary>
        public const string LoginView_SyncDataDialogText = "LoginView_SyncDataDialogText\u00A0\u00A0";
        public const string LoginView_SyncCanceled = "LoginView_SyncCanceled";
        public const string LoginView_PrivacyNoticeBtnTitle = "LoginView_PrivacyNoticeBtnTitle";
        /// <summary>
        /// Four biometry keys: question title, question, login and error.
        /// </summary>
        public const string LoginView_TitleBiometryQuestion = "LoginView_TitleBiometryQuestion";
        public const string LoginView_BiometryQuestion = "LoginView_BiometryQuestion";
        public const string LoginView_BiometryLogin = "LoginView_BiometryLogin";
        public const string LoginView_BiometryError = "LoginView_BiometryError";
        /// <summary>
        /// Database update keys, one error message and one dialog key. They carry no LoginView_
        /// prefix.
        /// </summary>
        public const string Error_DbUpdate_Message = "Error_DbUpdate_Message";
        public const string Dialog_DbUpdate = "Dialog_DbUpdate";

        //Reset Password view
        public const string ResetPasswordView_Title = "ResetPasswordView_Title";
        /// <summary>
        /// Reset password screen keys for title, username hint, reset button and cancel button.
        /// </summary>
        public const string ResetPasswordView_UsernameHintText = "ResetPasswordView_UsernameHintText";
        public const string ResetPasswordView_ResetPasswordButton = "ResetPasswordView_ResetPasswordButton";
        public const string ResetPasswordView_CancelButton = "ResetPasswordView_CancelButton";

        //Set New Password view
        public const string SetNewPassword_Title = "SetNewPassword_Title";
        /// <summary>
        /// Set-new-password keys: title, old and new password hints, confirm button and success.
        /// The validation errors below cover missing, identical, too short, complexity and value
        /// cases.
        /// </summary>
        public const string SetNewPassword_OldPasswordHintText = "SetNewPassword_OldPasswordHintText";
        public const string SetNewPassword_NewPasswordHintText = "SetNewPassword_NewPasswordHintText";
        public const string SetNewPassword_ConfirmButtonText = "SetNewPassword_ConfirmButtonText";
        public const string SetNewPassword_Succeeded = "SetNewPassword_Succeeded";
        public const string SetNewPassword_ErrorInvalidOldPassword = "SetNewPassword_ErrorInvalidOldPassword";
        public const string SetNewPassword_ErrorMissingOldPassword = "SetNewPassword_ErrorMissingOldPassword";
        public const string SetNewPassword_ErrorMissingNewPassword = "SetNewPassword_ErrorMissingNewPassword";
        public const string SetNewPassword_ErrorSamePasswords = "SetNewPassword_ErrorSamePasswords";
        /// <summary>
        /// Numbered suffixes such as TooShort1/TooShort2 and Complexity1 to Complexity4 are
        /// separate constants with separate values. A further part means adding a new constant
        /// here.
        /// </summary>
        public const string SetNewPassword_ErrorPasswordTooShort1 = "SetNewPassword_ErrorPasswordTooShort1";
        public const string SetNewPassword_ErrorPasswordTooShort2 = "SetNewPassword_ErrorPasswordTooShort2";
        public const string SetNewPassword_ErrorComplexity1 = "SetNewPassword_ErrorComplexity1";
        public const string SetNewPassword_ErrorComplexity2 = "SetNewPassword_ErrorComplexity2";
        public const string SetNewPassword_ErrorComplexity3 = "SetNewPassword_ErrorComplexity3";
        public const string SetNewPassword_ErrorComplexity4 = "SetNewPassword_ErrorComplexity4";
        public const string SetNewPassword_ErrorWert1 = "SetNewPassword_ErrorWert1";
        public const string SetNewPassword_ErrorWert2 = "SetNewPassword_ErrorWert2";

        //TextModules View
        public const string TextModulesView_NavigationBarTitle = "TextModulesView_NavigationBarTitle";
        /// <summary>
        /// Text modules screen keys for title and loading.
        /// </summary>
        public const string TextModulesView_Loading = "TextModulesView_Loading";

        //StoreList View
        public const string StoreListView_NavigationBarTitle = "StoreListView_NavigationBarTitle";
        /// <summary>
        /// Store list keys: title, loading, a location error and two service-not-enabled errors
        /// numbered by suffix.
        /// </summary>
        public const string StoreListView_Loading = "StoreListView_Loading";
        public const string StoreListView_ErrorLocation = "StoreListView_ErrorLocation";
        public const string StoreListView_ErrorServiceNotEnabled = "StoreListView_ErrorServiceNotEnabled";
        public const string StoreListView_ErrorServiceNotEnabled2 = "StoreListView_ErrorServiceNotEnabled2";

        //RootView
        public const string RootView_CreateChecklistButton = "RootView_CreateChecklistButton";
        /// <summary>
        /// Root screen keys for the create checklist, sync, settings, info and logout buttons, the
        /// title, loading and more options.
        /// </summary>
        public const string RootView_SyncButton = "RootView_SyncButton";
        public const string RootView_SettingsButton = "RootView_SettingsButton";
        public const string RootView_InfoButton = "RootView_InfoButton";
        public const string RootView_LogoutButton = "RootView_LogoutButton";
        public const string RootView_NavigationBarTitle = "RootView_NavigationBarTitle";
        public const string RootView_Loading = "RootView_Loading";
        public const string RootView_MoreOptions = "RootView_MoreOptions";

        //Question
        public const string Question_History = "Question_History";
        /// <summary>
        /// The largest group, with keys for fields of a question: counts, evaluation, actions,
        /// risk, rule, responsibility, dates, effort, flags, diagnosis, loading and priority title.
        /// Values reproduce names such as "AudiTracker" exactly.
        /// </summary>
        public const string Question_Textmodule = "Question_Textmodule";
        public const string Question_NumControls = "Question_NumControls";
        public const string Question_NumOk = "Question_NumOk";
        public const string Question_NumRejected = "Question_NumRejected";
        public const string Question_Evaluation = "Question_Evaluation";
        public const string Question_NumTests = "Question_NumTests";
        public const string Question_NumSubjectiveErrors = "Question_NumSubjectiveErrors";
        public const string Question_NumForeignErrors = "Question_NumForeignErrors";
        public const string Question_NotTested = "Question_NotTested";
        public const string Question_AudiTracker = "Question_AudiTracker";
        public const string Question_Action01 = "Question_Action01";
        public const string Question_Action02 = "Question_Action02";
        public const string Question_Risk = "Question_Risk";
        public const string Question_QuestionLong = "Question_QuestionLong";
        public const string Question_InspectionTip = "Question_InspectionTip";
        public const string Question_Rule = "Question_Rule";
        public const string Question_Position = "Question_Position";
        public const string Question_RuleText = "Question_RuleText";
        public const string Question_Argument = "Question_Argument";
        public const string Question_Responsible = "Question_Responsible";
        public const string Question_Appointment = "Question_Appointment";
        public const string Question_Reminder = "Question_Reminder";
        public const string Question_InspectionEffort = "Question_InspectionEffort";
        public const string Question_RiskFactor = "Question_RiskFactor";
        public const string Question_ActionsCompatible = "Question_ActionsCompatible";
        public const string Question_ActionsImplemented = "Question_ActionsImplemented";
        public const string Question_UseRiskFactorKO = "Question_UseRiskFactorKO";
        public const string Question_Important = "Question_Important";
        public const string Question_Flag1 = "Question_Flag1";
        public const string Question_Flag2 = "Question_Flag2";
        public const string Question_NotTestable = "Question_NotTestable";
        public const string Question_ForeignError = "Question_ForeignError";
        public const string Question_QuestionGroup = "Question_QuestionGroup";
        /// <summary>
        /// Values keep the spelling "Diagonsis" used in the names, with numbered variants 01 and
        /// 02.
        /// </summary>
        public const string Question_Diagonsis01 = "Question_Diagonsis01";
        public const string Question_Diagonsis02 = "Question_Diagonsis02";
        public const string Question_Loading = "Question_Loading";
        public const string Question_Prioritaet_Title = "Question_Prioritaet_Title";
        /// <summary>
        /// Two KomplettErfasst error keys without a screen prefix, numbered only by a trailing 2 on
        /// the second.
        /// </summary>
        public const string Error_No_State_with_KomplettErfasst = "Error_No_State_with_KomplettErfasst";
        public const string Error_No_State_with_KomplettErfasst2 = "Error_No_State_with_KomplettErfasst2";

        //SyncView
        public const string SyncView_NavigationBarTitle = "SyncView_NavigationBarTitle";
        /// <summary>
        /// Sync screen keys for title, offline checkbox, sync button and popup title.
        /// </summary>
        public const string SyncView_ChkBoxSyncOfflinePlTitle = "SyncView_ChkBoxSyncOfflinePlTitle";
        public const string SyncView_SyncButton = "SyncView_SyncButton";
        public const string SyncView_PopUpTitle = "SyncView_PopUpTitle";
        /// <summary>
        /// Three unprefixed sync-related keys: last sync text, a TB error and a timeout error.
        /// </summary>
        public const string LastSyncText = "LastSyncText";
        public const string TortenixSync_ErrorTB = "TortenixSync_ErrorTB";
        public const string TortenixSync_ErrorTimeout = "TortenixSync_ErrorTimeout";

        //DetailsView
        public const string DetailsView_NavigationBarTitle = "DetailsView_NavigationBarTitle";
        /// <summary>
        /// Details screen keys: inspection date and time, the selected store, department,
        /// inspector, test type and level, state, system, channel, client and options, numbering,
        /// last record and report info, import and export, follow-up profile and loading.
        /// </summary>
        public const string DetailsView_InspectionDateTime = "DetailsView_InspectionDateTime";
        public const string DetailsView_Time = "DetailsView_Time";
        public const string DetailsView_SelectedStore = "DetailsView_SelectedStore";
        public const string DetailsView_SelectedDepartment = "DetailsView_SelectedDepartment";
        public const string DetailsView_SelectedInspector = "DetailsView_SelectedInspector";
        public const string DetailsView_SelectedTestType = "DetailsView_SelectedTestType";
        public const string DetailsView_SelectedTestLevel = "DetailsView_SelectedTestLevel";
        public const string DetailsView_SelectedState = "DetailsView_SelectedState";
        public const string DetailsView_SelectedTestSystem = "DetailsView_SelectedTestSystem";
        public const string DetailsView_SelectedDistributionChannel = "DetailsView_SelectedDistributionChannel";
        public const string DetailsView_SelectedClient = "DetailsView_SelectedClient";
        public const string DetailsView_SelectedReportOptions = "DetailsView_SelectedReportOptions";
        public const string DetailsView_SelectedChecklistOptions = "DetailsView_SelectedChecklistOptions";
        public const string DetailsView_Number = "DetailsView_Number";
        public const string DetailsView_LastRecord = "DetailsView_LastRecord";
        public const string DetailsView_LastUser = "DetailsView_LastUser";
        public const string DetailsView_NumberMainTest = "DetailsView_NumberMainTest";
        public const string DetailsView_ChecklistTemplate = "DetailsView_ChecklistTemplate";
        public const string DetailsView_TestNumber = "DetailsView_TestNumber";
        public const string DetailsView_NumAppendix = "DetailsView_NumAppendix";
        public const string DetailsView_ImportNotebook = "DetailsView_ImportNotebook";
        public const string DetailsView_ExportNotebook = "DetailsView_ExportNotebook";
        public const string DetailsView_LastReportDate = "DetailsView_LastReportDate";
        public const string DetailsView_LastReportCreator = "DetailsView_LastReportCreator";
        public const string DetailsView_SelectedAPProfilFollowUp = "DetailsView_SelectedAPProfilFollowUp";
        public const string DetailsView_Loading = "DetailsView_Loading";

        //Settings View
        public const string SettingsView_NavigationBarTitle = "SettingsView_NavigationBarTitle";
        /// <summary>
        /// Settings screen keys for title, the two language selections and loading.
        /// </summary>
        public const string SettingsView_SelectedLanguage = "SettingsView_SelectedLanguage";
        public const string SettingsView_SelectedLanguageData = "SettingsView_SelectedLanguageData";
        public const string SettingsView_Loading = "SettingsView_Loading";

        //Comment View
        public const string CommentView_NavigationBarTitle = "CommentView_NavigationBarTitle";
        /// <summary>
        /// Comment screen keys for title and an HTML message.
        /// </summary>
        public const string CommentView_HtmlMessage = "CommentView_HtmlMessage";

        //Report View
        public const string ReportView_Error = "ReportView_Error";
        /// <summary>
        /// Report keys: one error, two numbered body parts and a subject key named Betreff.
        /// </summary>
        public const string ReportView_BodyP1 = "ReportView_BodyP1";
        public const string ReportView_BodyP2 = "ReportView_BodyP2";
        public const string ReportView_Betreff = "ReportView_Betreff";

        //PrivacyNoticeView
        public const string PrivacyNoticeView_NavigationBarTitle = "PrivacyNoticeView_NavigationBarTitle";

        //SignatureView
        public const string SignatureView_NavigationBarTitle = "SignatureView_NavigationBarTitle";
        /// <summary>
        /// Signature keys for the list title, saved and delete texts and a caption line. The
        /// single-view title is declared just above.
        /// </summary>
        public const string SignatureViewList_NavigationBarTitle = "SignatureViewList_NavigationBarTitle";
        public const string SignatureView_Saved = "SignatureView_Saved";
        public const string SignatureView_Delete = "SignatureView_Delete";
        public const string SignatureView_CaptionLine = "SignatureView_CaptionLine";
    }
}
