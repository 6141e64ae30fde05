/*
 * Backs a details screen for one record whose data lives in Model and its Model.Pk. Prepare starts
 * building the DetailsModel for the given id and decides EditFieldsAllowed. UpdateData then fills
 * every picker's text list and selects the entries whose IDs match Model.Pk. Each picker uses the
 * same parts: a title from GetText, a display string, an index property whose setter bounds-checks
 * and copies the chosen entry's ID into Model.Pk, and a list of descriptions in source order.
 * Selection commands call SaveData, which adjusts status and server-flag fields, writes Model.Pk
 * through IDatabaseService and publishes a ChecklistChangedMessage; state changes take a separate,
 * validated path through SetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Getters and setters below read Model and Model.Pk with no null check, so Model must be set
    /// before the view binds to them.
    /// </summary>
    public class DetailsViewModel : BaseTortenixViewModel<DetailsModel, DetailsParameters>
    {
        /// <summary>
        /// Display text for the inspection date. It is set from InspectionDateTimeValue or cleared
        /// by the delete command, and is never parsed back into Model.Pk.
        /// </summary>
        private string inspectionDateTime = string.Empty;
        /// <summary>
        /// Display text for the inspection time. TimeValue fills it in HH:mm form and OnDeleteTime
        /// clears it.
        /// </summary>
        private string time = "";

        public string NavigationBarTitle => GetText("DetailsView_NavigationBarTitle");

        /// <summary>
        /// Whether the view lets the user change the date. It is set only in UpdateData from the
        /// capture options record, and is false until then.
        /// </summary>
        public bool InspectionDateTimeChangeAllowed
        {
            get => inspectionDateTimeChangeAllowed;
            set
            {
                inspectionDateTimeChangeAllowed = value;
                RaisePropertyChanged(() => InspectionDateTimeChangeAllowed);
            }
        }
        private bool inspectionDateTimeChangeAllowed;

        /// <summary>
        /// Opacity for the date controls. UpdateData sets 1.0 when a change is allowed and 0.66
        /// otherwise; it stays 0 if no options record was found.
        /// </summary>
        public float InspectionDateTimeAlpha
        {
            get => inspectionDateTimeAlpha;
            set
            {
                inspectionDateTimeAlpha = value;
                RaisePropertyChanged(() => InspectionDateTimeAlpha);
            }
        }
        private float inspectionDateTimeAlpha;

        /// <summary>
        /// Each title appends a colon to the text GetText returns for its key.
        /// </summary>
        public string InspectionDateTimeTitle => GetText("DetailsView_InspectionDateTime") + ":";

        public string InspectionDateTime
        {
            get
            {
                // A null value becomes an empty string before trimming, so bindings never receive
                // null. Only the returned copy is trimmed; the field keeps any surrounding spaces.
                inspectionDateTime = inspectionDateTime ?? string.Empty;
                return inspectionDateTime.Trim();
            }
            set
            {
                inspectionDateTime = value;
                RaisePropertyChanged(() => InspectionDateTime);
            }
        }

        public DateTime InspectionDateTimeValue
        {
            get => Model.Pk.Pruefdatum;
            set
            {
                // Keeps only the calendar date. For example, a value at 14:30:15 is stored as
                // 00:00:00 of the same day, and this constructor gives it Kind Unspecified.
                Model.Pk.Pruefdatum = new DateTime(value.Year, value.Month, value.Day);
                // Either sentinel makes the date show as an empty field rather than a formatted
                // date, which is how a cleared date appears.
                if (Model.Pk.Pruefdatum.Equals(Constants.DefaultDate) || Model.Pk.Pruefdatum.Equals(DateTime.MinValue))
                    InspectionDateTime = "";
                else
                    InspectionDateTime = value.ToDisplayString();
                RaisePropertyChanged(() => InspectionDateTimeValue);
            }
        }

        public string TimeTitle => GetText("DetailsView_Time") + ":";
        public string Time
        {
            get
            {
                time = time ?? "";
                return time.Trim();
            }
            set
            {
                time = value;
                RaisePropertyChanged(() => Time);
            }
        }

        /// <summary>
        /// Time of day held in Model.Pk.Pruefuhrzeit. The setter drops the date part of the input
        /// and places the hour and minute on the date of Constants.DefaultDate.
        /// </summary>
        public DateTime TimeValue
        {
            get => Model.Pk.Pruefuhrzeit;
            set
            {
                // Hour and minute are read after ToUtc, so the stored time comes from the
                // converted value, not from the raw input.
                var utc = value.ToUtc();
                // Seconds are set to 0. An input at 09:45:30 keeps minute precision, so two picks
                // within the same minute store the same value.
                Model.Pk.Pruefuhrzeit = new DateTime(Constants.DefaultDate.Year, Constants.DefaultDate.Month, Constants.DefaultDate.Day,
                    utc.Hour, utc.Minute, 0).ToUtc();
                // The display string is built from the stored value, not from the input, so it
                // shows what will be persisted.
                Time = Model.Pk.Pruefuhrzeit.ToUtc().ToString("HH:mm");
                RaisePropertyChanged(() => InspectionDateTimeValue);
            }
        }

        public string SelectedStoreTitle => GetText("DetailsView_SelectedStore") + ":";

        /// <summary>
        /// Display text that SelectedStoreIndex sets. Assigning it directly changes only the text,
        /// not Model.Pk.IDFi.
        /// </summary>
        public string SelectedStore
        {
            get => selectedStore;
            set
            {
                selectedStore = value;
                RaisePropertyChanged(() => SelectedStore);
            }
        }
        private string selectedStore;

        /// <summary>
        /// The setter ignores indexes outside 0..FiList.Count-1. With three stores, setting 5
        /// leaves the selection, Model.Pk.IDFi and SelectedStore unchanged, but the change
        /// notification is still raised.
        /// </summary>
        public int SelectedStoreIndex
        {
            get => selectedStoreIndex;
            set
            {
                if (value >= 0 && value < Model.FiList.Count)
                {
                    selectedStoreIndex = value;
                    var selectedStore = Model.FiList[selectedStoreIndex];
                    Model.Pk.IDFi = selectedStore.ID;
                    if (AppSettings.ServerVersion < new Version("5.8.0.0"))
                    {
                        SelectedStore = $"{selectedStore.Nummer} {selectedStore.Bezeichnung} {selectedStore.Ort} {selectedStore.Strasse}";
                    }
                    else
                    {
                        SelectedStore = $"{selectedStore.NummerAlpha} {selectedStore.Bezeichnung} {selectedStore.Ort} {selectedStore.Strasse}";
                    }
                }
                RaisePropertyChanged(() => SelectedStoreIndex);
            }
        }
        private int selectedStoreIndex;

        /// <summary>
        /// Filled only by CreateDescriptionLists. Replacing the whole list raises one notification;
        /// the list is never edited in place.
        /// </summary>
        public List<string> StoreDescriptions
        {
            get => storeDescriptions;
            set
            {
                storeDescriptions = value;
                RaisePropertyChanged(() => StoreDescriptions);
            }
        }
        private List<string> storeDescriptions;

        public string SelectedDepartmentTitle => GetText("DetailsView_SelectedDepartment") + ":";

        public string SelectedDepartment
        {
            get => selectedDepartment;
            set
            {
                selectedDepartment = value;
                RaisePropertyChanged(() => SelectedDepartment);
            }
        }
        private string selectedDepartment;

        /// <summary>
        /// Same bounds rule as SelectedStoreIndex. The chosen department must have at least one
        /// Ab_Bez entry, because element 0 is read without a check.
        /// </summary>
        public int SelectedDepartmentIndex
        {
            get => selectedDepartmentIndex;
            set
            {
                if (value >= 0 && value < Model.AbList.Count)
                {
                    selectedDepartmentIndex = value;
                    var selectedDepartment = Model.AbList[selectedDepartmentIndex];
                    Model.Pk.IDAb = selectedDepartment.ID;
                    SelectedDepartment = selectedDepartment.Ab_Bez[0].Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedDepartmentIndex);
            }
        }
        private int selectedDepartmentIndex;

        public List<string> DepartmentDescriptions
        {
            get => departmentDescritpions;
            set
            {
                departmentDescritpions = value;
                RaisePropertyChanged(() => DepartmentDescriptions);
            }
        }
        private List<string> departmentDescritpions;

        public string SelectedInspectorTitle => GetText("DetailsView_SelectedInspector") + ":";

        public string SelectedInspector
        {
            get => selectedInspector;
            set
            {
                selectedInspector = value;
                RaisePropertyChanged(() => SelectedInspector);
            }
        }
        private string selectedInspector;

        /// <summary>
        /// Copies the ID and Bezeichnung of the RvList entry into Model.Pk.IDRv and
        /// SelectedInspector. An out-of-range value only raises the notification.
        /// </summary>
        public int SelectedInspectorIndex
        {
            get => selectedInspectorIndex;
            set
            {
                if (value >= 0 && value < Model.RvList.Count)
                {
                    selectedInspectorIndex = value;
                    var selectedActivity = Model.RvList[selectedInspectorIndex];
                    Model.Pk.IDRv = selectedActivity.ID;
                    SelectedInspector = selectedActivity.Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedInspectorIndex);
            }
        }
        private int selectedInspectorIndex;

        public List<string> InspectorDescriptions
        {
            get => inspectorDescriptions;
            set
            {
                inspectorDescriptions = value;
                RaisePropertyChanged(() => InspectorDescriptions);
            }
        }
        private List<string> inspectorDescriptions;

        public string SelectedAPProfilFollowUpTitle => GetText("DetailsView_SelectedAPProfilFollowUp") + ":";

        public string SelectedAPProfilFollowUp
        {
            get => selectedAPProfilFollowUp;
            set
            {
                selectedAPProfilFollowUp = value;
                RaisePropertyChanged(() => SelectedAPProfilFollowUp);
            }
        }
        private string selectedAPProfilFollowUp;

        /// <summary>
        /// Links Model.Pk.IDFUVorlage to the chosen APProfilFollowUpList entry and shows its
        /// Bezeichnung.
        /// </summary>
        public int SelectedAPProfilFollowUpIndex
        {
            get => selectedAPProfilFollowUpIndex;
            set
            {
                if (value >= 0 && value < Model.APProfilFollowUpList.Count)
                {
                    selectedAPProfilFollowUpIndex = value;
                    var selectedAPProfilFollowUp = Model.APProfilFollowUpList[selectedAPProfilFollowUpIndex];
                    Model.Pk.IDFUVorlage = selectedAPProfilFollowUp.ID;
                    SelectedAPProfilFollowUp = selectedAPProfilFollowUp.Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedAPProfilFollowUpIndex);
            }
        }
        private int selectedAPProfilFollowUpIndex;

        public List<string> APProfilFollowUpDescriptions
        {
            get => apProfilFollowUpDescriptions;
            set
            {
                apProfilFollowUpDescriptions = value;
                RaisePropertyChanged(() => APProfilFollowUpDescriptions);
            }
        }
        private List<string> apProfilFollowUpDescriptions;

        public string SelectedTestTypeTitle => GetText("DetailsView_SelectedTestType") + ":";

        public string SelectedTestType
        {
            get => slectedTestType;
            set
            {
                slectedTestType = value;
                RaisePropertyChanged(() => SelectedTestType);
            }
        }
        private string slectedTestType;

        /// <summary>
        /// Requires the chosen PtList entry to have at least one PT_Bez, because element 0 is read
        /// directly.
        /// </summary>
        public int SelectedTestTypeIndex
        {
            get => selectedTestTypeIndex;
            set
            {
                if (value >= 0 && value < Model.PtList.Count)
                {
                    selectedTestTypeIndex = value;
                    var selectedPtGroup = Model.PtList[selectedTestTypeIndex];
                    Model.Pk.IDPt = selectedPtGroup.ID;
                    SelectedTestType = selectedPtGroup.PT_Bez[0].Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedTestTypeIndex);
            }
        }
        private int selectedTestTypeIndex;

        public List<string> TestTypeDescriptions
        {
            get => testTypeDescriptions;
            set
            {
                testTypeDescriptions = value;
                RaisePropertyChanged(() => TestTypeDescriptions);
            }
        }
        private List<string> testTypeDescriptions;

        public string SelectedTestLevelTitle => GetText("DetailsView_SelectedTestLevel") + ":";

        /// <summary>
        /// Derived from Model.Pk.Ebene on every read, not from the field. Ebene 0 reads as an empty
        /// string and any other value as its digits, so 2 reads as "2".
        /// </summary>
        public string SelectedTestLevel
        {
            get
            {
                selectedTestLevel = Model.Pk.Ebene != 0 ? Model.Pk.Ebene.ToString() : "";
                return selectedTestLevel;
            }
            set
            {
                // Text that short.TryParse rejects stores 0, which the getter then shows as empty.
                // This includes empty text and values above 32767; "2" stores 2.
                if (short.TryParse(value, out var intValue))
                    Model.Pk.Ebene = intValue;
                else
                    Model.Pk.Ebene = 0;
                RaisePropertyChanged(() => SelectedTestLevel);
            }
        }
        private string selectedTestLevel;


        /// <summary>
        /// Maps the index into Model.TestLevels and writes that level to Model.Pk.Ebene and to the
        /// display text.
        /// </summary>
        public int SelectedTestLevelIndex
        {
            get => selectedTestLevelIndex;
            set
            {
                if (value >= 0 && value < Model.TestLevels.Count)
                {
                    selectedTestLevelIndex = value;
                    var testLevel = Model.TestLevels[selectedTestLevelIndex];
                    Model.Pk.Ebene = testLevel;
                    SelectedTestLevel = testLevel.ToString();
                }
                selectedTestLevelIndex = value;
                RaisePropertyChanged(() => SelectedTestLevelIndex);
            }
        }
        private int selectedTestLevelIndex;

        public List<string> TestLevelDescriptions
        {
            get => testLevelDescriptions;
            set
            {
                testLevelDescriptions = value;
                RaisePropertyChanged(() => TestLevelDescriptions);
            }
        }
        private List<string> testLevelDescriptions;

        public string SelectedStateTitle => GetText("DetailsView_SelectedState") + ":";

        /// <summary>
        /// Computed on every read. The first StList entry whose Status equals Model.Pk.Status
        /// supplies its first ST_Bez text. No match, a null ST_Bez or an empty ST_Bez all give an
        /// empty string.
        /// </summary>
        public string SelectedState
        {
            get
            {
                var selectedState = "";
                var state = Model.StList.FirstOrDefault(x => x.Status == Model.Pk.Status);
                if (state != null)
                {
                    selectedState = state.ST_Bez?.Count > 0 ? state.ST_Bez[0].Bezeichnung : "";
                }
                return selectedState;
            }
        }

        /// <summary>
        /// Stores only the position. Model.Pk.Status changes only through the SetState command.
        /// </summary>
        public int SelectedStateIndex
        {
            get => selectedStateIndex;
            set
            {
                if (value >= 0 && value < Model.StList.Count)
                {
                    selectedStateIndex = value;
                }
                RaisePropertyChanged(() => SelectedStateIndex);
            }
        }
        private int selectedStateIndex;

        public List<string> StateDescriptions
        {
            get => stateDescriptions;
            set
            {
                stateDescriptions = value;
                RaisePropertyChanged(() => StateDescriptions);
            }
        }
        private List<string> stateDescriptions;

        public string SelectedTestSystemTitle => GetText("DetailsView_SelectedTestSystem") + ":";

        public string SelectedTestSystem
        {
            get => selectedTestSystem;
            set
            {
                selectedTestSystem = value;
                RaisePropertyChanged(() => SelectedTestSystem);
            }
        }

        private string selectedTestSystem;

        /// <summary>
        /// Same pattern for BkList: writes Model.Pk.IDBk and the first BK_Bez text, which must
        /// exist.
        /// </summary>
        public int SelectedTestSystemIndex
        {
            get => selectedTestSystemIndex;
            set
            {
                if (value >= 0 && value < Model.BkList.Count)
                {
                    selectedTestSystemIndex = value;
                    var selectedBk = Model.BkList[selectedTestSystemIndex];
                    Model.Pk.IDBk = selectedBk.ID;
                    SelectedTestSystem = selectedBk.BK_Bez[0].Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedTestSystemIndex);
            }
        }

        private int selectedTestSystemIndex;

        public List<string> TestSystemDescriptions
        {
            get => testSystemDescriptions;
            set
            {
                testSystemDescriptions = value;
                RaisePropertyChanged(() => TestSystemDescriptions);
            }
        }

        private List<string> testSystemDescriptions;

        public string SelectedDistributionChannelTitle => GetText("DetailsView_SelectedDistributionChannel") + ":";

        public string SelectedDistributionChannel
        {
            get => selectedDistributionChannel;
            set
            {
                selectedDistributionChannel = value;
                RaisePropertyChanged(() => SelectedDistributionChannel);
            }
        }

        private string selectedDistributionChannel;

        /// <summary>
        /// Same pattern for VlList: writes Model.Pk.IDVl and the first VL_Bez text, which must
        /// exist.
        /// </summary>
        public int SelectedDistributionChannelIndex
        {
            get => selectedDistributionChannelIndex;
            set
            {
                if (value >= 0 && value < Model.VlList.Count)
                {
                    selectedDistributionChannelIndex = value;
                    var selectedVl = Model.VlList[selectedDistributionChannelIndex];
                    Model.Pk.IDVl = selectedVl.ID;
                    SelectedDistributionChannel = selectedVl.VL_Bez[0].Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedDistributionChannelIndex);
            }
        }

        private int selectedDistributionChannelIndex;

        public List<string> DistributionChannelDescriptions
        {
            get => distributionChannelDescriptions;
            set
            {
                distributionChannelDescriptions = value;
                RaisePropertyChanged(() => DistributionChannelDescriptions);
            }
        }

        private List<string> distributionChannelDescriptions;

        public string SelectedClientTitle => GetText("DetailsView_SelectedClient") + ":";

        public string SelectedClient
        {
            get => selectedClient;
            set
            {
                selectedClient = value;
                RaisePropertyChanged(() => SelectedClient);
            }
        }

        private string selectedClient;

        /// <summary>
        /// Uses the lower-case id member of the MDList entry for Model.Pk.IDMD.
        /// </summary>
        public int SelectedClientIndex
        {
            get => selectedClientIndex;
            set
            {
                if (value >= 0 && value < Model.MDList.Count)
                {
                    selectedClientIndex = value;
                    var selectedMD = Model.MDList[selectedClientIndex];
                    Model.Pk.IDMD = selectedMD.id;
                    SelectedClient = selectedMD.Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedClientIndex);
            }
        }

        private int selectedClientIndex;

        public List<string> ClientDescriptions
        {
            get => clientDescriptions;
            set
            {
                clientDescriptions = value;
                RaisePropertyChanged(() => ClientDescriptions);
            }
        }

        private List<string> clientDescriptions;

        public string SelectedReportOptionsTitle => GetText("DetailsView_SelectedReportOptions") + ":";

        public string SelectedReportOptions
        {
            get => selectedReportOptions;
            set
            {
                selectedReportOptions = value;
                RaisePropertyChanged(() => SelectedReportOptions);
            }
        }

        private string selectedReportOptions;

        /// <summary>
        /// ReportOptions entries supply Model.Pk.IDOptionenWebBericht.
        /// </summary>
        public int SelectedReportOptionsIndex
        {
            get => selectedReportOptionsIndex;
            set
            {
                if (value >= 0 && value < Model.ReportOptions.Count)
                {
                    selectedReportOptionsIndex = value;
                    var selectedOptionenWeb = Model.ReportOptions[selectedReportOptionsIndex];
                    Model.Pk.IDOptionenWebBericht = selectedOptionenWeb.id;
                    SelectedReportOptions = selectedOptionenWeb.Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedReportOptionsIndex);
            }
        }

        private int selectedReportOptionsIndex;

        public List<string> ReportOptionsDescriptions
        {
            get => reportOptionsDescriptions;
            set
            {
                reportOptionsDescriptions = value;
                RaisePropertyChanged(() => ReportOptionsDescriptions);
            }
        }

        private List<string> reportOptionsDescriptions;

        public string SelectedChecklistOptionsTitle => GetText("DetailsView_SelectedChecklistOptions") + ":";

        public string SelectedChecklistOptions
        {
            get => selectedChecklistOptions;
            set
            {
                selectedChecklistOptions = value;
                RaisePropertyChanged(() => SelectedChecklistOptions);
            }
        }

        private string selectedChecklistOptions;

        /// <summary>
        /// ChecklistOptions entries supply Model.Pk.IdOptionenWebErfassung. UpdateData,
        /// ChangeInspectionDateTimeAllowed, OnSetState and SaveData use that same ID to look up
        /// option records.
        /// </summary>
        public int SelectedChecklistOptionsIndex
        {
            get => selectedChecklistOptionsIndex;
            set
            {
                if (value >= 0 && value < Model.ChecklistOptions.Count)
                {
                    selectedChecklistOptionsIndex = value;
                    var selectedOptionenWeb = Model.ChecklistOptions[selectedChecklistOptionsIndex];
                    Model.Pk.IdOptionenWebErfassung = selectedOptionenWeb.id;
                    SelectedChecklistOptions = selectedOptionenWeb.Bezeichnung;
                }
                RaisePropertyChanged(() => SelectedChecklistOptionsIndex);
            }
        }

        private int selectedChecklistOptionsIndex;

        public List<string> ChecklistOptionsDescriptions
        {
            get => checklistOptionsDescriptions;
            set
            {
                checklistOptionsDescriptions = value;
                RaisePropertyChanged(() => ChecklistOptionsDescriptions);
            }
        }

        private List<string> checklistOptionsDescriptions;

        public string NumberTitle => GetText("DetailsView_Number") + ":";

        /// <summary>
        /// These read-only values are computed from Model on each get, and this class raises no
        /// notification for them, so the view sees new values only when it reads them again.
        /// </summary>
        public string Number => Model.Pk.IdServer.ToString() ?? "";

        public string LastRecordTitle => GetText("DetailsView_LastRecord") + ":";
        public string LastRecord => Model.Pk.AeDat.ToDisplayString();

        public string LastUserTitle => GetText("DetailsView_LastUser") + ":";
        public string LastUser => Model.Pk.AeNam;


        public string NumberMainTestTitle => GetText("DetailsView_NumberMainTest") + ":";

        public string NumberMainTest => Model.Pk.IDPK.ToString() ?? "";

        public string ChecklistTemplateTitle => GetText("DetailsView_ChecklistTemplate") + ":";

        public string ChecklistTemplate => Model.Pk.CKBezeichnung ?? "";

        public string TestNumberTitle => GetText("DetailsView_TestNumber") + ":";

        public string TestNumber => Model.Pk.IDPKMaster.ToString() ?? "";

        public string NumAppendixTitle => GetText("DetailsView_NumAppendix") + ":";

        /// <summary>
        /// The count is taken from Model, not from Model.Pk.
        /// </summary>
        public string NumAppendix => Model.NumPkAnhnang.ToString() ?? "";

        public string ImportNotebookTitle => GetText("DetailsView_ImportNotebook") + ":";

        /// <summary>
        /// Returns an empty string when the import date, after ToUtc, equals DateTime.MinValue or
        /// Constants.DefaultDate, treating both as unset. Otherwise it returns the ToDisplayString
        /// form.
        /// </summary>
        public string ImportNotebook
        {
            get
            {
                var displayString = Model.Pk.DatumImport.ToDisplayString();
                if (Model.Pk.DatumImport.ToUtc().Equals(DateTime.MinValue) || Model.Pk.DatumImport.ToUtc().Equals(Constants.DefaultDate))
                {
                    displayString = "";
                }
                return displayString;
            }
        }

        public string ExportNotebookTitle => GetText("DetailsView_ExportNotebook") + ":";
        /// <summary>
        /// Same unset rule as ImportNotebook, applied to DatumExport.
        /// </summary>
        public string ExportNotebook
        {
            get
            {
                var displayString = Model.Pk.DatumExport.ToDisplayString();
                if (Model.Pk.DatumExport.ToUtc().Equals(DateTime.MinValue) || Model.Pk.DatumExport.ToUtc().Equals(Constants.DefaultDate))
                {
                    displayString = "";
                }
                return displayString;
            }
        }

        public string LastReportDateTitle => GetText("DetailsView_LastReportDate") + ":";
        /// <summary>
        /// Same unset rule as ImportNotebook, applied to DatumLetzterBericht.
        /// </summary>
        public string LastReportDate
        {
            get
            {
                var displayString = Model.Pk.DatumLetzterBericht.ToDisplayString();
                if (Model.Pk.DatumLetzterBericht.ToUtc().Equals(DateTime.MinValue) || Model.Pk.DatumLetzterBericht.ToUtc().Equals(Constants.DefaultDate))
                {
                    displayString = "";
                }
                return displayString;
            }
        }

        public string LastReportCreatorTitle => GetText("DetailsView_LastReportCreator") + ":";

        public string LastReportCreator => Model.Pk.NameLetzterBericht ?? "";

        /// <summary>
        /// Each command is created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand DeleteInspectionDateTimeCommand
        {
            get
            {
                deleteInspectionDateTimeCommand = deleteInspectionDateTimeCommand ?? new MvxCommand(OnDeleteInsectionDateTime);
                return deleteInspectionDateTimeCommand;
            }
        }

        private MvxCommand deleteInspectionDateTimeCommand;

        /// <summary>
        /// Receives the date picked in the view and passes it to
        /// OnInpsectionDateTimeSelectedCommand.
        /// </summary>
        public ICommand InpsectionDateTimeSelectedCommand
        {
            get
            {
                inpsectionDateTimeSelectedCommand = inpsectionDateTimeSelectedCommand ??  new MvxCommand<DateTime>(OnInpsectionDateTimeSelectedCommand);
                return inpsectionDateTimeSelectedCommand;
            }
        }
        private MvxCommand<DateTime> inpsectionDateTimeSelectedCommand;

        public ICommand TimeSelectedCommand {
            get
            {
                timeSelectedCommand = timeSelectedCommand ?? new MvxCommand<DateTime>(OnTimeSelected);
                return timeSelectedCommand;
            }
        }

        private MvxCommand<DateTime> timeSelectedCommand;

        public ICommand DeleteTimeCommand
        {
            get
            {
                deleteTimeCommand = deleteTimeCommand ?? new MvxCommand(OnDeleteTime);
                return deleteTimeCommand;
            }
        }

        private MvxCommand deleteTimeCommand;

        /// <summary>
        /// Set once in Prepare from the user's rights. As a plain auto property, later changes
        /// raise no notification.
        /// </summary>
        public bool EditFieldsAllowed { get; set; }

        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// The navigation service is kept only for closing this view model in OnBackPressed.
        /// </summary>
        public DetailsViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Starts loading the model for parameter.idPk and, in the same call, checks edit rights.
        /// Nothing here reads Model.
        /// </summary>
        public override void Prepare(DetailsParameters parameter)
        {
            LoadingCaption = GetText("DetailsView_Loading");
            SetCreateModelTask(DataService.CreateDetailsModelAsync(parameter.idPk), true);
            // Looks up the signed-in user's SyAnm record through services resolved from the
            // MvvmCross container. Its IDProgrammrecht, together with the fixed value 165, decides
            // EditFieldsAllowed.
            var syAnm = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            EditFieldsAllowed = DataService.CheckEditDetailsViewModelAllowed(syAnm.IDProgrammrecht, 165);
        }

        /// <summary>
        /// Order matters here. CreateDescriptionLists first selects the picker entries that match
        /// Model.Pk's IDs. Then the time and date setters rebuild their display strings from
        /// Model.Pk, and the options lookup sets the date lock. base.UpdateData runs last.
        /// </summary>
        public override void UpdateData()
        {
            CreateDescriptionLists();
            // Passing the stored value back through the setter moves it onto the default date and
            // fills Time. Any seconds already stored are dropped at this point.
            TimeValue = Model.Pk.Pruefuhrzeit;
            InspectionDateTimeValue = Model.Pk.Pruefdatum;
            var questionOption = DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung);
            // When no options record exists, the lock flag and alpha keep their previous values.
            if (questionOption != null)
            {
                InspectionDateTimeChangeAllowed = !questionOption.PruefdatumNichtAenderbar;
                InspectionDateTimeAlpha = inspectionDateTimeChangeAllowed ? 1.0f : 0.66F;
            }

            base.UpdateData();
        }

        /// <summary>
        /// Recomputes the date-lock rule from the options record on every call. It reads
        /// PruefdatumNichtAenderbar without a null check, so an options record must exist for
        /// Model.Pk.IdOptionenWebErfassung.
        /// </summary>
        public bool ChangeInspectionDateTimeAllowed()
        {
            return (!DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung).PruefdatumNichtAenderbar);
        }


        /// <summary>
        /// Builds each picker's text list in the same order as its source list. While scanning, any
        /// entry whose ID matches Model.Pk is selected through the index setter. With duplicate IDs
        /// the last match wins. With no match, the index keeps its previous value (0 at first) and
        /// the display string stays unset.
        /// </summary>
        private void CreateDescriptionLists()
        {
            var storeDescriptions = new List<string>();
            int counter;

            for (counter = 0; counter < Model.FiList.Count; counter++)
            {
                var store = Model.FiList[counter];
                if (store.ID == Model.Pk.IDFi)
                {
                    // Setting the index also rewrites Model.Pk.IDFi with the same ID and fills
                    // SelectedStore.
                    SelectedStoreIndex = counter;
                }
                // Descriptions carry number, Bezeichnung and Ort, but not Strasse. The number
                // field follows the same server-version rule as SelectedStoreIndex.
                if(AppSettings.ServerVersion < new Version("5.8.0.0"))
                {
                    storeDescriptions.Add($"{store.Nummer} {store.Bezeichnung} {store.Ort}");
                }
                else
                {
                    storeDescriptions.Add($"{store.NummerAlpha} {store.Bezeichnung} {store.Ort}");
                }
            }
            StoreDescriptions = storeDescriptions;

            var departmentDescriptions = new List<string>();
            for (counter = 0; counter < Model.AbList.Count; counter++)
            {
                var department = Model.AbList[counter];
                if (department.ID == Model.Pk.IDAb)
                {
                    SelectedDepartmentIndex = counter;
                }
                // Ab_Bez[0] is read without a check, so every department needs at least one
                // description.
                departmentDescriptions.Add(department.Ab_Bez[0].Bezeichnung);
            }
            DepartmentDescriptions = departmentDescriptions;

            var inspectorDescription = new List<string>();
            for (counter = 0; counter < Model.RvList.Count; counter++)
            {
                var inspector = Model.RvList[counter];
                if (inspector.ID == Model.Pk.IDRv)
                {
                    SelectedInspectorIndex = counter;
                }
                inspectorDescription.Add(inspector.Bezeichnung);
            }
            InspectorDescriptions = inspectorDescription;

            var testTypeDescription = new List<string>();
            for (counter = 0; counter < Model.PtList.Count; counter++)
            {
                var testType = Model.PtList[counter];
                if (testType.ID == Model.Pk.IDPt)
                {
                    SelectedTestTypeIndex = counter;
                }
                // Entries without PT_Bez add no text. In that case TestTypeDescriptions is shorter
                // than PtList, and the positions after the skipped entry differ from PtList
                // indexes.
                if (testType.PT_Bez != null && testType.PT_Bez.Count > 0)
                {
                    testTypeDescription.Add(testType.PT_Bez[0].Bezeichnung);
                }
            }
            TestTypeDescriptions = testTypeDescription;

            var stateDescriptions = new List<string>();
            for (counter = 0; counter < Model.StList.Count; counter++)
            {
                var state = Model.StList[counter];
                if (state.Status == Model.Pk.Status)
                {
                    SelectedStateIndex = counter;
                }
                // States without ST_Bez are skipped the same way, so StateDescriptions can be
                // shorter than StList.
                if (state.ST_Bez != null && state.ST_Bez.Count > 0)
                {
                    stateDescriptions.Add(state.ST_Bez[0].Bezeichnung);
                }
            }
            StateDescriptions = stateDescriptions;

            var testSystemDescriptions = new List<string>();
            for (counter = 0; counter < Model.BkList.Count; counter++)
            {
                var bk = Model.BkList[counter];
                if (bk.ID == Model.Pk.IDBk)
                {
                    SelectedTestSystemIndex = counter;
                }

                testSystemDescriptions.Add(bk.BK_Bez[0].Bezeichnung);
            }

            TestSystemDescriptions = testSystemDescriptions;

            var distributionChannelDescriptions = new List<string>();
            for (counter = 0; counter < Model.VlList.Count; counter++)
            {
                var vl = Model.VlList[counter];
                if (vl.ID == Model.Pk.IDVl)
                {
                    SelectedDistributionChannelIndex = counter;
                }

                distributionChannelDescriptions.Add(vl.VL_Bez[0].Bezeichnung);
            }

            DistributionChannelDescriptions = distributionChannelDescriptions;

            var clientDescriptions = new List<string>();
            for (counter = 0; counter < Model.MDList.Count; counter++)
            {
                var md = Model.MDList[counter];
                if (md.id == Model.Pk.IDMD)
                {
                    SelectedClientIndex = counter;
                }

                clientDescriptions.Add(md.Bezeichnung);
            }

            ClientDescriptions = clientDescriptions;

            var reportOptionsDescriptions = new List<string>();
            for (counter = 0; counter < Model.ReportOptions.Count; counter++)
            {
                var reportOption = Model.ReportOptions[counter];
                if (reportOption.id == Model.Pk.IDOptionenWebBericht)
                {
                    SelectedReportOptionsIndex = counter;
                }

                reportOptionsDescriptions.Add(reportOption.Bezeichnung);
            }

            ReportOptionsDescriptions = reportOptionsDescriptions;

            var checklistOptionsDescriptions = new List<string>();
            for (counter = 0; counter < Model.ChecklistOptions.Count; counter++)
            {
                var checklistOption = Model.ChecklistOptions[counter];
                if (checklistOption.id == Model.Pk.IdOptionenWebErfassung)
                {
                    SelectedChecklistOptionsIndex = counter;
                }

                checklistOptionsDescriptions.Add(checklistOption.Bezeichnung);
            }

            ChecklistOptionsDescriptions = checklistOptionsDescriptions;

            var apProfilFollowUpDescriptions = new List<string>();
            for (counter = 0; counter < Model.APProfilFollowUpList.Count; counter++)
            {
                var apProfilFollowUp = Model.APProfilFollowUpList[counter];
                if (apProfilFollowUp.ID == Model.Pk.IDFUVorlage)
                {
                    SelectedAPProfilFollowUpIndex = counter;
                }

                apProfilFollowUpDescriptions.Add(apProfilFollowUp.Bezeichnung);
            }

            APProfilFollowUpDescriptions = apProfilFollowUpDescriptions;

            var testLevelDescriptions = new List<string>();
            // The level texts are fixed to "1", "2" and "3" and are not read from
            // Model.TestLevels, which is what SelectedTestLevelIndex indexes.
            for (counter = 1; counter <= 3; counter++)
            {
                testLevelDescriptions.Add(counter.ToString() ?? "");
            }
            TestLevelDescriptions = testLevelDescriptions;
        }

        MvxCommand<int> setState;
        /// <summary>
        /// Bound to the state picker. Unlike the other selection commands, it validates the choice
        /// before saving.
        /// </summary>
        public ICommand SetState => setState ?? (setState = new MvxCommand<int>(OnSetState));
        MvxCommand<int> storeSelectedCommand;

        public ICommand StoreSelectedCommand => storeSelectedCommand ?? (storeSelectedCommand = new MvxCommand<int>(OnStoreSelected));

        /// <summary>
        /// Persists Model.Pk as it stands through SaveData.
        /// </summary>
        private void OnStoreSelected(int selectedStoreIndex)
        {
            SaveData();
        }

        MvxCommand<int> departmentSelectedCommand;

        public ICommand DepartmentSelectedCommand => departmentSelectedCommand ?? (departmentSelectedCommand = new MvxCommand<int>(OnDepartmentSelected));

        /// <summary>
        /// Writes only the backing field, which skips the property setter's bounds check, Model.Pk
        /// update and notification. It then persists Model.Pk with whatever department ID it
        /// already holds.
        /// </summary>
        private void OnDepartmentSelected(int selectedDepartmentIndex)
        {
            this.selectedDepartmentIndex = selectedDepartmentIndex;
            SaveData();
        }

        MvxCommand<int> inspectorSelectedCommand;

        public ICommand InspectorSelectedCommand => inspectorSelectedCommand ?? (inspectorSelectedCommand = new MvxCommand<int>(OnInspectorSelected));

        /// <summary>
        /// Same pattern as OnDepartmentSelected, for the inspector index.
        /// </summary>
        private void OnInspectorSelected(int selectedInspectorIndex)
        {
            this.selectedInspectorIndex = selectedInspectorIndex;
            SaveData();
        }

        MvxCommand<int> testTypeSelectedCommand;

        public ICommand TestTypeSelectedCommand => testTypeSelectedCommand ?? (testTypeSelectedCommand = new MvxCommand<int>(OnTestTypeSelected));

        /// <summary>
        /// Same pattern as OnDepartmentSelected, for the test type index.
        /// </summary>
        private void OnTestTypeSelected(int selectedTestTypeIndex)
        {
            this.selectedTestTypeIndex = selectedTestTypeIndex;
            SaveData();
        }

        MvxCommand<int> statusSelectedCommand;

        public ICommand StatusSelectedCommand => statusSelectedCommand ?? (statusSelectedCommand = new MvxCommand<int>(OnStatusSelected));

        private void OnStatusSelected(int selectedStateIndex)
        {
            //  When the users selects a new state, the chosen state is interpreted as being immediately effective without pressing the "Save" button. (-> OnSetState)
        }

        /// <summary>
        /// Applies a new state by its position in StList. A target flagged KomplettErfasst must
        /// pass two checks first; if either fails, an alert names the target state and nothing is
        /// changed or saved. The index is used without a check, so it must lie within StList.
        /// </summary>
        private void OnSetState(int index)
        {
            if (Model.StList[index].KomplettErfasst)
            {
                var ps = Mvx.IoCProvider.Resolve<IDatabaseService>();
                // A positive count from checkPkKomplettErfasst for this record blocks the change.
                if (ps.checkPkKomplettErfasst(Model.Pk.ID) > 0)
                {
                    UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + Environment.NewLine + (Model.StList[index].ST_Bez?.Count > 0 ? Model.StList[index].ST_Bez[0].Bezeichnung : ""),
                        GetText("Error_Fehler"), "OK");
                    return;
                }

                // Second check: when the capture options set FeststellungAlsPflichtfeldWennNichtOk
                // to 1, any question returned by getQuestionIdsWithMissingFeststellung blocks the
                // change. A missing options row counts as not set because of the null-conditional.
                var optionenWebPos =
                    ps.GetOptionenWebPosByIdOptionenWebAndBez(Model.Pk.IdOptionenWebErfassung,
                        "FeststellungAlsPflichtfeldWennNichtOk");
                if (optionenWebPos?.WertInt == 1 &&
                    Mvx.IoCProvider.Resolve<IDatabaseService>().getQuestionIdsWithMissingFeststellung(Model.Pk.ID).Count != 0)
                {
                    UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + Environment.NewLine + (Model.StList[index].ST_Bez?.Count > 0 ? Model.StList[index].ST_Bez[0].Bezeichnung : ""),
                        GetText("Error_Fehler"), "OK");
                    return;
                }
            }
            Model.Pk.Status = Model.StList[index].Status;
            if (Model.Pk.AufServerAktuell == 1)
            {
                // mark the entry as changed (only necessary once, if it has already been marked as changed (=2), it is left as it is)
                Model.Pk.AufServerAktuell = 2;
                Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkAufServerAktuell(Model.Pk);
            }
            // The notification makes the view read the computed SelectedState text again.
            RaisePropertyChanged(() => SelectedState);
            // The state is written through UpdatePkState and then again with the whole record in
            // SaveData. SaveData also turns ChecklistStatusNotEdited into ChecklistStatusEdited,
            // so choosing that state is stored as edited.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkState(Model.Pk);
            SaveData();
        }

        MvxCommand<int> testSystemCommand;

        public ICommand TestSystemSelectedCommand => testSystemCommand ?? (testSystemCommand = new MvxCommand<int>(OnTestSystemSelected));

        /// <summary>
        /// Same backing-field-then-save pattern, for the test system index.
        /// </summary>
        private void OnTestSystemSelected(int selectedTestSystemIndex)
        {
            this.selectedTestSystemIndex = selectedTestSystemIndex;
            SaveData();
        }

        MvxCommand<int> distributionChanelSelectedCommand;

        public ICommand DistributionChanelSelectedCommand => distributionChanelSelectedCommand ?? (distributionChanelSelectedCommand = new MvxCommand<int>(OnDistributionChanelSelected));

        /// <summary>
        /// Same backing-field-then-save pattern, for the distribution channel index.
        /// </summary>
        private void OnDistributionChanelSelected(int selectedDistributionChannelIndex)
        {
            this.selectedDistributionChannelIndex = selectedDistributionChannelIndex;
            SaveData();
        }

        MvxCommand<int> reportOptionsSelectedCommand;

        public ICommand ReportOptionsSelectedCommand => reportOptionsSelectedCommand ?? (reportOptionsSelectedCommand = new MvxCommand<int>(OnReportActionSelected));

        /// <summary>
        /// Same backing-field-then-save pattern, for the report options index.
        /// </summary>
        private void OnReportActionSelected(int selectedReportOptionsIndex)
        {
            this.selectedReportOptionsIndex = selectedReportOptionsIndex;
            SaveData();
        }

        MvxCommand<int> clientSelectedCommand;

        public ICommand ClientSelectedCommand => clientSelectedCommand ?? (clientSelectedCommand = new MvxCommand<int>(OnClientSelectedCommand));

        private void OnClientSelectedCommand(int selectedClientIndex)
        {
            this.selectedClientIndex = selectedClientIndex;
            SaveData();
        }

        MvxCommand<int> checklistOptionsSelectedCommand;

        public ICommand ChecklistOptionsSelectedCommand => checklistOptionsSelectedCommand ?? (checklistOptionsSelectedCommand = new MvxCommand<int>(OnChecklistOptionsSelected));

        /// <summary>
        /// Same backing-field-then-save pattern, for the checklist options index.
        /// </summary>
        private void OnChecklistOptionsSelected(int selectedChecklistOptionsIndex)
        {
            this.selectedChecklistOptionsIndex = selectedChecklistOptionsIndex;
            SaveData();
        }

        private MvxCommand<int> testLevelSelectedCommand;

        public ICommand TestLevelSelectedCommand => testLevelSelectedCommand ?? (testLevelSelectedCommand = new MvxCommand<int>(OnTestLevelSelected));

        /// <summary>
        /// Same backing-field-then-save pattern, for the test level index.
        /// </summary>
        private void OnTestLevelSelected(int selectedTestLevelIndex)
        {
            this.selectedTestLevelIndex = selectedTestLevelIndex;
            SaveData();
        }

        private MvxCommand<int> apProfilFollowUpSelectedCommand;

        public ICommand APProfilFollowUpSelectedCommand =>
            apProfilFollowUpSelectedCommand ?? (apProfilFollowUpSelectedCommand =
                new MvxCommand<int>(OnAPProfilFollowUpSelected));

        private void OnAPProfilFollowUpSelected(int selectedAPProfilFollowUpIndex)
        {
            this.selectedAPProfilFollowUpIndex = selectedAPProfilFollowUpIndex;
            SaveData();
        }

        /// <summary>
        /// Writes Constants.DefaultDate straight into Model.Pk and bypasses
        /// InspectionDateTimeValue, so that property raises no notification; the text is cleared
        /// separately.
        /// </summary>
        private void OnDeleteInsectionDateTime()
        {
            InspectionDateTime = "";
            Model.Pk.Pruefdatum = Constants.DefaultDate;
            SaveData();
        }

        /// <summary>
        /// The setter reduces the ToUtc result to its date and updates the display text before the
        /// save.
        /// </summary>
        private void OnInpsectionDateTimeSelectedCommand(DateTime date)
        {
            InspectionDateTimeValue = date.ToUtc();
            SaveData();
        }

        /// <summary>
        /// The setter keeps only hour and minute; SaveData then persists the result.
        /// </summary>
        private void OnTimeSelected(DateTime time)
        {
            TimeValue = time.ToUtc();
            SaveData();
        }

        /// <summary>
        /// Counterpart of OnDeleteInsectionDateTime for the time: resets Pruefuhrzeit to
        /// Constants.DefaultDate and clears the text before saving.
        /// </summary>
        private void OnDeleteTime()
        {
            Time = "";
            Model.Pk.Pruefuhrzeit = Constants.DefaultDate;
            SaveData();
        }

        /// <summary>
        /// Runs after every edit on this screen. It may fill in an automatic time, raises the
        /// status and server flag, writes the record and publishes Model.Pk.ID to message
        /// subscribers. The options record for IdOptionenWebErfassung is read without a null check,
        /// so it must exist.
        /// </summary>
        public override void SaveData()
        {
            if (DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
            {
                // When the options ask for an automatic time and the stored time equals midnight
                // of 1899-12-30 after ToUtc, both date and time are taken from the current local
                // clock. The time keeps its seconds, on 1899-12-30, before conversion.
                if (Model.Pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                {
                    Model.Pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                    Model.Pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                }
            }
            // A record still at ChecklistStatusNotEdited becomes ChecklistStatusEdited on any
            // save; every other status is kept.
            if (Model.Pk.Status == Constants.ChecklistStatusNotEdited)
            {
                Model.Pk.Status = Constants.ChecklistStatusEdited;
            }
            // Flag 1 becomes 2, as in OnSetState; a value of 2 or any other value stays as it is.
            if (Model.Pk.AufServerAktuell == 1)
            {
                Model.Pk.AufServerAktuell = 2;
            }
            // The full record is written first, then the flag, and only after both is
            // ChecklistChangedMessage published.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdateEntry(Model.Pk);
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkAufServerAktuell(Model.Pk);
            FireMessage(new ChecklistChangedMessage(this, Model.Pk.ID));
        }
        /// <summary>
        /// Closes this view model through the injected navigation service after the base handling.
        /// Because the method is async void, callers cannot await the close.
        /// </summary>
        protected async override void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }
}
