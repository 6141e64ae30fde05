/*
 * Holds app-wide fixed values: name strings, checklist status codes, database, spreadsheet and zip
 * file names, folder names, a supported server version, default dates and two ordered lists of
 * table names. Most members are const. IsContainerApp, IsWindowsPhone and SupportedServerVersion
 * are plain static fields, so code can reassign them at runtime. The default dates are built
 * through the ToUtc extension, which only sets the Kind tag and leaves the clock time unchanged.
 */
using System;
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Utils
{
    public static class Constants
    {
        // Static App Settings across all platforms
        public const int FormNumber = 175;
        public const string GeneralNamespace = "Tortenix";
        public const string ClientPcName = "TortenixMobile";
        public const string Masterpassword = "<MASTER_PASSWORD>";
        public const string Schluessel = "<KEY_PLACEHOLDER>";

        /// <summary>
        /// Status codes are shorts: edited is 10, not edited is 0 and history is -20. A test such
        /// as status &gt; 0 therefore matches only the edited code.
        /// </summary>
        public const short ChecklistStatusEdited = 10;
        public const short ChecklistStatusHistory = -20;
        public const short ChecklistStatusNotEdited = 0;

        /// <summary>
        /// Database file names; the backup name differs from the main one only by the _Backup
        /// suffix before .db.
        /// </summary>
        public const string TortenixDatabaseName = "TortenixMobile.db";
        public const string TortenixBackupDatabaseName = "TortenixMobile_Backup.db";
        public const string LocalUsersDatabaseName = "LocalUsers.db";

        /// <summary>
        /// The trailing dot means that appending a type name gives a full name, for example
        /// "Tortenix.Core.Database.Tables." + "Pk" gives "Tortenix.Core.Database.Tables.Pk".
        /// </summary>
        public const string DatabaseModelsNamespace = "Tortenix.Core.Database.Tables.";
        public const string CoreDllName = "Tortenix.Core";

        /// <summary>
        /// Spreadsheet names for caption text (a default one and a second variant), followed by the
        /// zip names for checklist and log sync.
        /// </summary>
        public const string DefaultCaptionXlsName = "UICaption_Defaults.xlsx";
        public const string ELVONIACaptionXlsName = "UICaption_ELVONIA.xlsx";
        public const string ChecklistSyncZipName = "Checklists.zip";
        public const string LogSyncZipName = "Logs.zip";

        /// <summary>
        /// Folder names. LogsZipDirectoryName and LoggingDirectoryName both hold "Logs", so joining
        /// either one to the same parent gives the same folder.
        /// </summary>
        public const string RootDirectoryName = "Tortenix";
        public const string ArticleDirectoryName = "Article";
        public const string UserDirectoryName = "Users";
        public const string SyncDirectoryName = "TempSyncData";
        public const string ChechklistZipDirectoryName = "Chechklists";
        public const string LogsZipDirectoryName = "Logs";
        public const string ReportDirectoryName = "Report";
        public const string DatabaseFolderName = "Database";
        public const string ImagesFolderName = "Images";
        public const string ExcelDirectoryName = "Excel";
        public const string LocalizationDirectoryName = "Text";
        public const string LoggingDirectoryName = "Logs";

        /// <summary>
        /// These two are not const, so their values can change while the app runs and any reader
        /// sees the current value.
        /// </summary>
        public static bool IsContainerApp = true;
        public static bool IsWindowsPhone = false;

        /// <summary>
        /// Held as System.Version so it can be compared with relational operators; for example new
        /// Version(5, 18, 2) &lt; SupportedServerVersion is true.
        /// </summary>
        public static Version SupportedServerVersion = new Version(5, 19, 0);

        /// <summary>
        /// All three dates are midnight on 1899-12-30 with Kind Utc. ToDisplayString turns
        /// DefaultDate into an empty string. DateTime.Equals compares ticks and ignores Kind, so a
        /// Local or Unspecified value at that same instant also counts as equal.
        /// </summary>
        public static readonly DateTime DefaultDate = new DateTime(1899, 12, 30, 0, 0, 0, 0).ToUtc();
        public static readonly DateTime DefaultAppointmentDateTime = new DateTime(1899, 12, 30, 0, 0, 0, 0).ToUtc();
        public static readonly DateTime DefaultReminderDateTime = new DateTime(1899, 12, 30, 0, 0, 0, 0).ToUtc();

        /// <summary>
        /// Define the Order of Tables which need no Dependency check
        /// Eg. Checklists rely on Filialen but Filialen do not rely on Checklists
        /// </summary>
        public readonly static List<string> LocalUsersTableOrder = new List<string> {
            "LocalUser",
            "Log"
        };

        /// <summary>
        /// Table names in a fixed order, starting at "MD". The readonly modifier only stops the
        /// field from being replaced; Add or Remove on the list still change it for every user.
        /// </summary>
        public readonly static List<string> TortenixTableOrder = new List<string> {
            "MD",
            "SK",                        // Department
            "Fr", "Fr_Bez",              // Location
            "Tb", "TB_Bez",              // Auditor
            
            "Fi",                        // EvaluationSystem
            "Bk", "BK_Bez",              // EvaluationSystemPos
            
            "Vl", "VL_Bez",              // SalesLine
            "Bl", "BL_Bez",                 // Question
            "Ab", "Ab_Bez",                 // Response
            "Lt",                        // Translation
            "Pt", "PT_Bez",                  // TestType
            "Rv",
            "Ck",                            // ChecklistState
            "Cl",                            // ChecklistQuestionState
            "St", "ST_Bez",                  // DCState
            "Pk",                            // Checklist
            "Pl",                            // ChecklistQuestion
            "PL_Prioritaet", "PL_Prioritaet_Bez",
            "SyAnm",                         // Attachment
            "SyLiz",
            "Zusatzfelder", "Zusatzfelder_Bez",
            "PKZusatzfelder",
            "CKZusatzfelder",
            "PL_TB",
            "PLAnhang",                      // ChecklistQuestionAttachment
            "PKWoErstellt",
            "APProfilFollowUp",
            "Dateien",
            "Risiko",                        // RiskMangagement
            "RisikoErgebnisKopf",            // ABCRiskAnalysis
            "RisikoErgebnis",                // ABCRiskAnalysisDetail
            "Risikowerte",                   // RiskAreas_
            "RMKonfiguration",               // RiskManagementConfiguration_
            "RMRisikowert",
            "UIElement",
            "UICaption", // Not supported in Tortenix V3
            "OptionenWeb",
            "OptionenWebPos",
            "Artikel",
            "SyProg",                        // ProgrammManagement
            "ProgrammrechtPos",
            // Sync only tables
            "Sync",
            "Dateien"
        };

        /// <summary>
        /// Holds the same sequence as TortenixTableOrder up to "ProgrammrechtPos", but without the
        /// trailing "Sync" and "Dateien" entries. Several _Bez names differ in case, for example
        /// "Tb_Bez" here against "TB_Bez" there. List.Contains compares strings case-sensitively,
        /// so those entries do not match each other across the two lists.
        /// </summary>
        public readonly static List<string> TortenixTableOrderXML = new List<string> {
            "MD",
            "SK",                        // Department
            "Fr", "Fr_Bez",              // Location
            "Tb", "Tb_Bez",              // Auditor

            "Fi",                        // EvaluationSystem
            "Bk", "Bk_Bez",              // EvaluationSystemPos

            "Vl", "Vl_Bez",              // SalesLine
            "Bl", "Bl_Bez",                 // Question
            "Ab", "Ab_Bez",                 // Response
            "Lt",                        // Translation
            "Pt", "Pt_Bez",                  // TestType
            "Rv",                        // ReviseType ?
            "Ck",                            // ChecklistState
            "Cl",                            // ChecklistQuestionState
            "St", "St_Bez",                  // DCState
            "Pk",                            // Checklist
            "Pl",                            // ChecklistQuestion
            "PL_Prioritaet", "PL_Prioritaet_Bez",
            "SyAnm",                         // Attachment
            "SyLiz",
            "Zusatzfelder", "Zusatzfelder_Bez",
            "PKZusatzfelder",
            "CKZusatzfelder",
            "PL_TB",
            "PLAnhang",                      // ChecklistQuestionAttachment
            "PKWoErstellt",
            "APProfilFollowUp",
            "Dateien",
            "Risiko",                        // RiskMangagement
            "RisikoErgebnisKopf",            // ABCRiskAnalysis
            "RisikoErgebnis",                // ABCRiskAnalysisDetail
            "Risikowerte",                   // RiskAreas_
            "RMKonfiguration",               // RiskManagementConfiguration_
            "RMRisikowert",
            "UIElement",
            "UICaption",
            "OptionenWeb",
            "OptionenWebPos",
            "Artikel",
            "SyProg",                        // ProgrammManagement       
            "ProgrammrechtPos"
        };

    }
}
