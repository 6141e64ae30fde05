// Resource ids of Resources/, numbered as aapt would.
namespace Tortenix.Droid
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int AP_Profil_Followup_Options = 0x7f010000;
            public const int checklist_options = 0x7f010001;
            public const int client_array = 0x7f010002;
            public const int dep_array = 0x7f010003;
            public const int dis_chan_array = 0x7f010004;
            public const int insp_array = 0x7f010005;
            public const int report_options = 0x7f010006;
            public const int status_array = 0x7f010007;
            public const int store_array = 0x7f010008;
            public const int test_level = 0x7f010009;
            public const int test_system_array = 0x7f01000a;
            public const int test_type_array = 0x7f01000b;
        }

        public partial class Drawable
        {
            public const int RatingEmoticonBlank = 0x7f020000;
            public const int RatingEmoticonSadBlack = 0x7f020001;
            public const int budicon = 0x7f020002;
            public const int off_line_ico = 0x7f020003;
            public const int on_line_ico = 0x7f020004;
            public const int ratingemoticonhappyblack = 0x7f020005;
            public const int reloadbudicon = 0x7f020006;
            public const int sign_select_icon = 0x7f020007;
        }

        public partial class Id
        {
            public const int ApTextView = 0x7f030000;
            public const int ChecklistOptionTextView = 0x7f030001;
            public const int ClientTextView = 0x7f030002;
            public const int DateTime = 0x7f030003;
            public const int DepartmentTextView = 0x7f030004;
            public const int DistributionChanelTextView = 0x7f030005;
            public const int InspectorTextView = 0x7f030006;
            public const int ReportOptionsTextView = 0x7f030007;
            public const int StatusTextView = 0x7f030008;
            public const int StoreTextView = 0x7f030009;
            public const int TestLevelTextView = 0x7f03000a;
            public const int TestSystemTextView = 0x7f03000b;
            public const int TestTypeTextView = 0x7f03000c;
            public const int TextTime = 0x7f03000d;
            public const int Toolbar = 0x7f03000e;
            public const int actionSearch = 0x7f03000f;
            public const int action_create = 0x7f030010;
            public const int action_delete = 0x7f030011;
            public const int action_save = 0x7f030012;
            public const int action_share = 0x7f030013;
            public const int action_mail = 0x7f030064;
            public const int additionalFieldsContainer = 0x7f030014;
            public const int articleFieldContainer = 0x7f030015;
            public const int btn_Cancel = 0x7f030016;
            public const int buttonAuditList = 0x7f030017;
            public const int buttonSync = 0x7f030018;
            public const int changeAdditional = 0x7f030019;
            public const int changeStatus = 0x7f03001a;
            public const int commentLayout = 0x7f03001b;
            public const int confirmBtn = 0x7f03001c;
            public const int deleteChecklist = 0x7f03001d;
            public const int descriptionChecklist = 0x7f03001e;
            public const int downloadDialogFrameLayout = 0x7f03001f;
            public const int drawer_layout = 0x7f030020;
            public const int getReport = 0x7f030021;
            public const int infoAppName = 0x7f03010c;
            public const int infoAppVersion = 0x7f03010d;
            public const int infoCreateErrorButton = 0x7f030112;
            public const int infoErrorLogDirectory = 0x7f03010f;
            public const int infoPrivacyNoticeButton = 0x7f030110;
            public const int infoSendErrorLogsButton = 0x7f030111;
            public const int infoServerVersion = 0x7f03010e;
            public const int loginButton = 0x7f030022;
            public const int loginPasswordEdit = 0x7f030023;
            public const int loginPrivacyNoticeButton = 0x7f030103;
            public const int loginResetPasswordButton = 0x7f030102;
            public const int loginSendErrorLogsButton = 0x7f030104;
            public const int loginServerUrlEdit = 0x7f030100;
            public const int loginUserNameEdit = 0x7f030101;
            public const int mainFrame = 0x7f030024;
            public const int main_toolbar = 0x7f030025;
            public const int popUpCancelBtn = 0x7f030026;
            public const int privacyNoticeText = 0x7f03010b;
            public const int progressBarSync = 0x7f030027;
            public const int progressState = 0x7f030028;
            public const int refresh = 0x7f030029;
            public const int resetPasswordButton = 0x7f030106;
            public const int resetPasswordCancelButton = 0x7f030107;
            public const int resetPasswordToolbar = 0x7f03002a;
            public const int resetPasswordUserNameEdit = 0x7f030105;
            public const int rootToolbar = 0x7f03002b;
            public const int scan_barcode = 0x7f03002c;
            public const int search = 0x7f03002d;
            public const int setNewPasswordAcceptButton = 0x7f03010a;
            public const int setNewPasswordNewEdit = 0x7f030109;
            public const int setNewPasswordOldEdit = 0x7f030108;
            public const int setNewPasswordToolbar = 0x7f03002e;
            public const int settingsBiometricSwitch = 0x7f030113;
            public const int settings_text_view_language = 0x7f03002f;
            public const int settings_text_view_theme = 0x7f030030;
            public const int sign = 0x7f030031;
            public const int signature_clear_button = 0x7f030032;
            public const int signature_pad = 0x7f030033;
            public const int simpleProgressBar = 0x7f030034;
            public const int sortList = 0x7f030035;
            public const int syncButton = 0x7f030036;
            public const int syncStatus = 0x7f030037;
            public const int sync_layout = 0x7f030038;
            public const int textLogin = 0x7f030039;
            public const int textTortenix = 0x7f03003a;
            public const int toggleHistory = 0x7f03003b;
            public const int toggleHistoryType = 0x7f03003c;
            public const int toolbar = 0x7f03003d;
            public const int toolbar_signature = 0x7f03003e;
            public const int web_view_container = 0x7f03003f;
            public const int listContainer = 0x7f030050;
            public const int erfasstButton = 0x7f030051;
            public const int questionFrame = 0x7f030052;
            public const int questionCell = 0x7f030053;
            public const int decisionGroup = 0x7f030054;
            public const int previousButton = 0x7f030055;
            public const int nextButton = 0x7f030056;
            public const int textModuleButton = 0x7f030057;
            public const int historyButton = 0x7f030058;
            public const int cameraButton = 0x7f030059;
            public const int barcodeButton = 0x7f03005a;
            public const int takePictureButton = 0x7f03005b;
            public const int chosePictureButton = 0x7f03005c;
            public const int deleteButton = 0x7f03005d;
            public const int toButton = 0x7f03005e;
            public const int ccButton = 0x7f03005f;
            public const int bccButton = 0x7f030060;
            public const int action_send = 0x7f030061;
            public const int syncOfflineCheckBox = 0x7f030062;
            public const int auditTrackButton = 0x7f030063;
            public const int mainMenuList = 0x7f030140;
            public const int menuUserName = 0x7f030141;
            public const int menuUserMail = 0x7f030142;
            public const int inspectorPicker = 0x7f030180;
            public const int hundredPercentCheckBox = 0x7f030181;
            public const int pictureImageView = 0x7f030182;
            public const int diagnosisEditText = 0x7f030183;
            public const int diagnosis2EditText = 0x7f030184;
            public const int actionEditText = 0x7f030185;
            public const int action2EditText = 0x7f030186;
            public const int riskEditText = 0x7f030187;
            public const int responsibleEditText = 0x7f030188;
            public const int inspectionEffortEditText = 0x7f030189;
            public const int riskFactorEditText = 0x7f03018a;
            public const int priorityEditText = 0x7f03018b;
            public const int actionsCompatibleCheckBox = 0x7f03018c;
            public const int actionsImplementedCheckBox = 0x7f03018d;
            public const int useRiskFactorKOCheckBox = 0x7f03018e;
            public const int importantCheckBox = 0x7f03018f;
            public const int flag1CheckBox = 0x7f030190;
            public const int flag2CheckBox = 0x7f030191;
            public const int notTestableCheckBox = 0x7f030192;
            public const int foreignErrorCheckBox = 0x7f030193;
            public const int appointmentTextView = 0x7f030194;
            public const int deleteAppointmentButton = 0x7f030195;
            public const int reminderTextView = 0x7f030196;
            public const int deleteReminderButton = 0x7f030197;
            public const int auditTrackAgentTextView = 0x7f030198;
            public const int lastAuditTrackerButton = 0x7f030199;
            public const int deleteAuditTrackerButton = 0x7f03019a;
            public const int evaluationEditText = 0x7f0301c0;
            public const int syncServerUrlEdit = 0x7f0301c1;
            public const int lastSyncTextView = 0x7f0301c2;
        }

        public partial class Layout
        {
            public const int AuditTrackList = 0x7f040000;
            public const int CellContainer_Evaluation = 0x7f040001;
            public const int CellContainer_Numeric = 0x7f040002;
            public const int CellContainer_Text = 0x7f040003;
            public const int CellContainer_TouchTable = 0x7f040004;
            public const int CellContainer_YesNo = 0x7f040005;
            public const int Comment = 0x7f040006;
            public const int Login = 0x7f040007;
            public const int NumberpickerDialog = 0x7f040008;
            public const int PrivacyNotice = 0x7f040009;
            public const int QACell_Evaluation = 0x7f04000a;
            public const int QACell_Numeric = 0x7f04000b;
            public const int QACell_Text = 0x7f04000c;
            public const int QACell_TouchTable = 0x7f04000d;
            public const int QACell_YesNo = 0x7f04000e;
            public const int ResetPasswordView = 0x7f04000f;
            public const int RootView = 0x7f040010;
            public const int SetNewPasswordView = 0x7f040011;
            public const int SignatureListView = 0x7f040012;
            public const int SignatureView = 0x7f040013;
            public const int SyncPopUp = 0x7f040014;
            public const int V_ArticleList = 0x7f040015;
            public const int V_CameraDetail = 0x7f040016;
            public const int activity_article = 0x7f040017;
            public const int details_view = 0x7f040018;
            public const int fragment_dialog_picker_data_languages = 0x7f040161;
            public const int fragment_dialog_picker_languages = 0x7f040160;
            public const int fragment_dialog_picker_sort = 0x7f040019;
            public const int fragment_dialog_picker_statuses = 0x7f04001a;
            public const int history_list = 0x7f04001b;
            public const int item_field = 0x7f04001c;
            public const int list_field_article = 0x7f04001d;
            public const int popup_sync = 0x7f04001e;
            public const int report_view = 0x7f04001f;
            public const int settings_view = 0x7f040020;
            public const int textmodules_list = 0x7f040021;
            public const int view_additional_fields = 0x7f040022;
            public const int view_info = 0x7f040023;
            public const int view_scroll = 0x7f040024;
            public const int view_list = 0x7f040050;
            public const int question_list = 0x7f040051;
            public const int create_checklist = 0x7f040052;
            public const int question_detail = 0x7f040053;
            public const int camera_view = 0x7f040054;
            public const int mail_view = 0x7f040055;
            public const int item_store = 0x7f040056;
            public const int item_template = 0x7f040057;
            public const int item_checklist = 0x7f040058;
            public const int item_question = 0x7f040059;
            public const int item_picture = 0x7f04005a;
            public const int item_decision = 0x7f04005b;
            public const int item_audittrack = 0x7f04005c;
            public const int item_signature = 0x7f04005d;
            public const int item_textmodule = 0x7f04005e;
            public const int item_history = 0x7f04005f;
            public const int item_article = 0x7f040060;
            public const int SplashScreen = 0x7f040040;
            public const int fragment_dialog_picker_stores = 0x7f040070;
            public const int fragment_dialog_picker_departments = 0x7f040071;
            public const int fragment_dialog_picker_inspectors = 0x7f040072;
            public const int fragment_dialog_picker_test_types = 0x7f040073;
            public const int fragment_dialog_picker_test_systems = 0x7f040074;
            public const int fragment_dialog_picker_distribution_channels = 0x7f040075;
            public const int fragment_dialog_picker_clients = 0x7f040076;
            public const int fragment_dialog_picker_report_options = 0x7f040077;
            public const int fragment_dialog_picker_checklist_options = 0x7f040078;
            public const int fragment_dialog_picker_test_levels = 0x7f040079;
            public const int fragment_dialog_picker_ap_profiles = 0x7f04007a;
            public const int item_menu = 0x7f040100;
            public const int question_fields = 0x7f040140;
        }

        public partial class Menu
        {
            public const int Settings = 0x7f050000;
            public const int actionbar_menu = 0x7f050001;
            public const int comment_menu = 0x7f050002;
            public const int empty = 0x7f050003;
            public const int menu_save = 0x7f050004;
            public const int menu_saveadddel = 0x7f050005;
            public const int report_menu = 0x7f050006;
            public const int search_menu = 0x7f050007;
            public const int template_menu = 0x7f050008;
            public const int toolbar_scanner = 0x7f050009;
            public const int menu_send = 0x7f050050;
        }

        public partial class String
        {
            public const int close_drawer = 0x7f060000;
            public const int open_drawer = 0x7f060001;
        }

        public partial class Style
        {
            public const int Theme_NoActionBar = 0x7f070000;
        }

        public partial class Xml
        {
            public const int file_paths = 0x7f080000;
        }
    }
}
