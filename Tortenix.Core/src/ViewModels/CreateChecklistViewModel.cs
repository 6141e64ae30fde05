/*
 * Lets the user pick an inspector, a report profile and an option profile, then turns each
 * selected checklist template into a new record with one position per question. UpdateData fills
 * the picker lists and preselects entries, and CheckOptionenWeb reads two stored options for
 * automatic answering. The check command runs CreateChecklists on a background task: it inserts
 * one Pk per template, Pl rows through CreateChecklistsCl and extra fields, hands the reloaded
 * records to the data service, then returns to the root view. A lock-guarded flag keeps runs from
 * overlapping and blocks back meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Presenter;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI.Captions;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
	public class CreateChecklistViewModel : BaseTortenixViewModel<Models.CreateChecklistModel, object>
	{
		private string selectedInspector;
		private int selectedInspectorIndex;
		private List<string> inspectorDescriptions;
        private string selectedReportOptions;
        private int selectedReportOptionsIndex;
		private List<string> reportOptionsDescriptions;
        private string selectedChecklistOptions;
        private int selectedChecklistOptionsIndex;
		private List<string> checklistOptionsDescriptions;

        private bool advancedSettingsEnabled;
		private bool setHundredPercent;

        /// <summary>
        /// Set under createChecklistsLock when a run starts and cleared only after its navigation;
        /// both the overlap check and OnBackPressed read it.
        /// </summary>
        private bool isCreatingChecklists = false;
        private readonly object createChecklistsLock = new object();
        private MvxCommand checkPressed;
        /// <summary>
        /// Holds whichever option row CheckOptionenWeb read last; both lookups reuse it.
        /// </summary>
        private OptionenWebPos webPos;
        private IDatabaseService dbManager;

        private readonly IMvxNavigationService _navigationService;

        public string CheckBoxTitle { get { return GetText("CreateChecklistView_CheckBoxLabel"); } }
        public string InspectorTitle { get { return GetText("CreateChecklistView_InspectorLabel"); } }
		public string SelectedInspector
		{
			get 
			{
				return selectedInspector;
			}
			set
			{
				if (selectedInspector == null || !selectedInspector.Equals(value))
				{
					selectedInspector = value;
					RaisePropertyChanged(() => SelectedInspector);
				}
			}
		}

		/// <summary>
		/// Only an index inside Model.Inspectors is stored, and storing it also copies that
		/// inspector's Bezeichnung into SelectedInspector. An out-of-range value is dropped but a
		/// change is still raised, so a bound picker reads back the old index. Assigning the index
		/// already held does nothing.
		/// </summary>
		public int SelectedInspectorIndex
		{
			get 
			{
				return selectedInspectorIndex;
			}
			set
			{
				if (selectedInspectorIndex != value)
				{
					if (value >= 0 && value < Model.Inspectors.Count)
					{
						selectedInspectorIndex = value;
						Rv inspector = Model.Inspectors[selectedInspectorIndex];
						SelectedInspector = inspector.Bezeichnung;
					}
					RaisePropertyChanged(() => SelectedInspectorIndex);
				}
			}
		}

		public List<string> InspectorDescriptions
		{
			get { return inspectorDescriptions; }
			set
			{
				inspectorDescriptions = value;
				RaisePropertyChanged(() => InspectorDescriptions);
			}
		}

        public string ProfileTitle { get { return GetText("CreateChecklistView_ProfileLabel"); } }
		public string SelectedReportOptions
		{
            get
            {
                return selectedReportOptions;
            }
            set
			{
                if (selectedReportOptions == null ||
                    !selectedReportOptions.Equals(value))
				{
                    selectedReportOptions = value;
                    RaisePropertyChanged(() => SelectedReportOptions);
				}
			}
		}

		/// <summary>
		/// Works like SelectedInspectorIndex against Model.Profiles: with three profiles, 2 is
		/// stored and selects the third profile's name, while 5 keeps the old index.
		/// </summary>
		public int SelectedReportOptionsIndex
		{
			get
			{
                return selectedReportOptionsIndex;
			}
			set
			{
                if (selectedReportOptionsIndex != value)
				{
                    if (value >= 0 && value < Model.Profiles.Count)
					{
                        selectedReportOptionsIndex = value;
                        OptionenWeb option = Model.Profiles[selectedReportOptionsIndex];
                        SelectedReportOptions = option.Bezeichnung;
					}
                    RaisePropertyChanged(() => SelectedReportOptionsIndex);
				}
			}
		}

		public List<string> ReportOptionsDescriptions
		{
			get { return reportOptionsDescriptions; }
			set
			{
				reportOptionsDescriptions = value;
				RaisePropertyChanged(() => ReportOptionsDescriptions);
			}
		}

        public string OptionsTitle { get { return GetText("CreateChecklistView_OptionProfileLabel"); } }
		public string SelectedChecklistOptions { 
            get
            {
                return selectedChecklistOptions;
            }
            set
            {
                if (selectedChecklistOptions == null ||
                    !selectedChecklistOptions.Equals(value))
                {
                    selectedChecklistOptions = value;
                    RaisePropertyChanged(() => SelectedChecklistOptions);
                }
            } 
		}

		/// <summary>
		/// Works like SelectedInspectorIndex against Model.OptionProfiles; CreateChecklists uses
		/// this index for templates that have no capture profile of their own.
		/// </summary>
		public int SelectedChecklistOptionsIndex
		{
            get
            {
                return selectedChecklistOptionsIndex;
            }
            set
            {
                if (selectedChecklistOptionsIndex != value)
                {
                    if (value >= 0 && value < Model.OptionProfiles.Count)
                    {
                        selectedChecklistOptionsIndex = value;
                        OptionenWeb option = Model.OptionProfiles[selectedChecklistOptionsIndex];
                        SelectedChecklistOptions = option.Bezeichnung;
                    }
                    RaisePropertyChanged(() => SelectedChecklistOptionsIndex);
                }
            }
		}

		public List<string> ChecklistOptionsDescriptions
		{
			get {
                return checklistOptionsDescriptions;
            }
			set
			{
                checklistOptionsDescriptions = value;
                RaisePropertyChanged(() => ChecklistOptionsDescriptions);
			}
		}

        public string NavigationBarTitle { get { return GetText(ViewCaptions.CreateChecklistView_NavigationBarTitleLoading); } }
		/// <summary>
		/// Set by CheckOptionenWeb from a stored option; CreateChecklists does not read it.
		/// </summary>
		public bool AdvancedSettingsEnabled {
            get
            {
                return advancedSettingsEnabled;
            }
            set
            {
                if (advancedSettingsEnabled != value)
                {
                    advancedSettingsEnabled = value;
                    RaisePropertyChanged(() => AdvancedSettingsEnabled);
                }
            }
		}

		/// <summary>
		/// Read by CreateChecklistsCl for every question; its starting value comes from a stored
		/// default in CheckOptionenWeb.
		/// </summary>
		public bool SetHundredPercent
		{
            get
            {
                return setHundredPercent;
            }
            set
            {
                if (setHundredPercent != value)
                {
                    setHundredPercent = value;
                    RaisePropertyChanged(() => SetHundredPercent);
                }
            }
		}

        public bool IsCreatingChecklists
        {
            get
            {
                return isCreatingChecklists;
            }

            set
            {
                if (isCreatingChecklists != value)
                {
                    isCreatingChecklists = value;
                    RaisePropertyChanged(() => IsCreatingChecklists);
                }
            }
        }


        /// <summary>
        /// The command is created on first read and reused afterwards; executing it starts
        /// OnCheckPressed.
        /// </summary>
        public ICommand CheckPressed
        {
            get
            {
                checkPressed = checkPressed ?? new MvxCommand(OnCheckPressed);
                return checkPressed;
            }
        }

        /// <summary>
        /// Resolves the database service and hands the model-building task to the base class.
        /// </summary>
        public CreateChecklistViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            LoadingCaption = GetText("CreateChecklistView_Loading");
            dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            SetCreateModelTask(DataService.CreateCreateChecklistModelAsync(true), true);
        }

        /// <summary>
        /// Rebuilds the three picker lists from Model, moves the report and option pickers to their
        /// first entry and preselects an inspector.
        /// </summary>
        public override void UpdateData()
        {
            base.UpdateData();
                                                   
            int count = 0;

            // Each list is assigned once it is filled: the picker copies it when it is assigned.
            var reportOptionsDescriptions = new List<string>();
            for (count = 0; count < Model.Profiles.Count; count++)
            {
                reportOptionsDescriptions.Add(Model.Profiles[count].Bezeichnung);
            }
            ReportOptionsDescriptions = reportOptionsDescriptions;

            SelectedReportOptionsIndex = 0;

            var checklistOptionsDescriptions = new List<string>();
            for (count = 0; count < Model.OptionProfiles.Count; count++)
            {
                checklistOptionsDescriptions.Add(Model.OptionProfiles[count].Bezeichnung);
            }
            ChecklistOptionsDescriptions = checklistOptionsDescriptions;

            SelectedChecklistOptionsIndex = 0;

            var inspectorDescriptions = new List<string>();

            for (count = 0; count < Model.Inspectors.Count; count++)
            {
                inspectorDescriptions.Add(Model.Inspectors[count].Bezeichnung);
            }
            InspectorDescriptions = inspectorDescriptions;

            // The current local user's SyAnm row sets the default: the inspector whose ID equals
            // its RestrictSHDetektiv is chosen, otherwise the first one.
            SyAnm user = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            var sel = Model.Inspectors.FirstOrDefault(x => x.ID == user.RestrictSHDetektiv);

            if (sel != null)
            {
                SelectedInspectorIndex = Model.Inspectors.IndexOf(sel);
            }
            else
            {
                SelectedInspectorIndex = 0;
            }

            CheckOptionenWeb();
        }

        private async void OnCheckPressed() {
            await CreateChecklistsAsync();
        }

		/// <summary>
		/// Each option counts as on only when its row exists and WertInt is 1; a missing row or any
		/// other value switches the matching flag off.
		/// </summary>
		private void CheckOptionenWeb()
		{
            webPos = dbManager.GetOptionenWebPos("ChecklisteErstellenAutomatischesBeantwortenZulassen", 3);
			if (webPos != null && webPos.WertInt == 1)
			{
                AdvancedSettingsEnabled = true;
			}
			else
			{
                AdvancedSettingsEnabled = false;
			}

            webPos = dbManager.GetOptionenWebPos("ChecklisteErstellenAutomatischesBeantwortenVoreinstellung", 3);
            if (webPos != null && webPos.WertInt == 1)
			{
                SetHundredPercent = true;
			}
			else
			{
                SetHundredPercent = false;
			}
		}

		/// <summary>
		/// Runs the whole creation on a thread-pool thread, so database work and navigation happen
		/// off the caller's thread.
		/// </summary>
		public Task CreateChecklistsAsync()
		{
            return Task.Run(() =>
            {
                CreateChecklists();
            });
		}

        /// <summary>
        /// ShowLoading and the IDRv assignment come before the overlap check, so a second press
        /// during a run still runs those two steps before it is skipped.
        /// </summary>
        private void CreateChecklists() 
		{
            ShowLoading();
            IDataService dataService = Mvx.IoCProvider.Resolve<IDataService>();
            // An empty inspector list leaves the checklist without an inspector (IDRv 0).
            dataService.CreateChecklistData.NewPk.IDRv = Model.Inspectors.Count > 0 ? Model.Inspectors[SelectedInspectorIndex].ID : 0;
			 
            // Guards against a second concurrent run. When a run is skipped, nothing below
            // happens.
            bool startRun;
            lock (createChecklistsLock)
            {
                startRun = !IsCreatingChecklists;
                if (startRun)
                {
                    IsCreatingChecklists = true;
                }
            }
            if (startRun)
            {
                List<Pk> insertedPK = new List<Pk>();
                // Each template whose ChecklistHeader has a Status other than 1 yields one Pk;
                // templates with Status 1 are passed over.
                for (int index = 0; index < dataService.CreateChecklistData.Templates.Count; index++)
                {
                    Ck selectedChecklist = dataService.CreateChecklistData.Templates[index].ChecklistHeader;

                    if (selectedChecklist.Status != 1)
                    {
                        List<Cl> clList = dbManager.GetClByIdCk(selectedChecklist.ID);
                        selectedChecklist.Cl = clList;
                        // The same NewPk object from the data service is filled and inserted for
                        // every template, so fields not set here, such as IDRv and IDFi, carry
                        // over from one insert to the next.
                        Pk newPk = dataService.CreateChecklistData.NewPk;
                        // A template's own profile IDs take priority and 0 means it has none, in
                        // which case the picker selection is used. For example,
                        // IdOptionenWebErfassung 0 with option index 1 takes
                        // Model.OptionProfiles[1].id.
                        newPk.IdOptionenWebErfassung = selectedChecklist.IdOptionenWebErfassung == 0 ? Model.OptionProfiles[SelectedChecklistOptionsIndex].id : selectedChecklist.IdOptionenWebErfassung;
                        newPk.IDOptionenWebBericht = selectedChecklist.IDOptionenWebBericht == 0 ? Model.Profiles[SelectedReportOptionsIndex].id : selectedChecklist.IDOptionenWebBericht;
                        newPk.Ebene = (short)selectedChecklist.Ebene;
                        newPk.Datum = DateTime.Now.ToUtc();
                        newPk.IDPt = selectedChecklist.IDPt;
                        newPk.IDLt = selectedChecklist.IDLt;
                        newPk.IDAb = selectedChecklist.IDAb;
                        newPk.Pruefdatum = DateTime.Now.Date.ToUtc();
                        newPk.IDVl = selectedChecklist.IDVl;
                        newPk.Status = Constants.ChecklistStatusNotEdited;
                        newPk.Fusszeile = selectedChecklist.Fusszeile;
                        newPk.IDBk = selectedChecklist.IDBk;
                        newPk.Pruefuhrzeit = new DateTime(1899, 12, 30).Date.ToUtc();
                        newPk.AeDat = new DateTime(1899, 12, 30).Date.ToUtc();
                        newPk.IDPKMaster = 0;
                        newPk.CKBezeichnung = selectedChecklist.Bezeichnung;
                        newPk.Zusatzinfos = selectedChecklist.Zusatzinfos;
                        newPk.IDATVorlage = selectedChecklist.IDATVorlage;
                        newPk.IDPKWoErstellt = 3;
                        newPk.AufServerAktuell = 0;
                        newPk.IDFUVorlage = selectedChecklist.IDFUVorlage;
                        newPk.ClGuid = Guid.NewGuid();

                        MD templateMd = dbManager.GetMDByNumber(0);

                        SyAnm currentUser = null;
                        if (templateMd != null && currentUser != null && selectedChecklist.IDMD == templateMd.id)
                        {
                            newPk.IDMD = currentUser.IDHauptmandant;
                        }
                        else
                        {
                            newPk.IDMD = selectedChecklist.IDMD;
                        }

                        // When a license row for the program exists and its Firma1, uppercased,
                        // equals a fixed name, the branch's Zusatzinfo2 is copied; a branch that
                        // is not found gives null.
                        SyLiz license = dbManager.GetSyLizByProgramm("Tortenix 4");
                        if (license != null && license.Firma1.ToUpper() == "EXAMPLEMARKET")
                        {
                            Fi branch = dbManager.GetFiById(newPk.IDFi);
                            newPk.Zusatzinfo = branch?.Zusatzinfo2;
                        }

                        // The returned ID is used at the end to reload the stored record, while
                        // the question positions below are linked through newPk.ID.
                        int newPk_ID = dbManager.InsertPk(newPk);

                        for (int clIndex = 0; clIndex < clList.Count; clIndex++)
                        {
                            Cl currentCl = clList[clIndex];
                            CreateChecklistsCl(selectedChecklist, currentCl, newPk.ID);
                        }

                        // Extra fields are created outside container apps, and inside them only
                        // when the server version is above the fixed one. Each extra field tied to
                        // this template gets an empty PKZusatzfelder entry for the new Pk.
                        if (!Constants.IsContainerApp || AppSettings.ServerVersion > new Version("5.0.1.19"))
                        {
                            newPk.PKZusatzfelder = dbManager.GetZusatzfelder(false, true, new Dictionary<string, int>(
                            )
                            {
                                {"IDCK", selectedChecklist.ID}
                            }
                            ).Select(r => new PKZusatzfelder
                            {
                                IDPK = newPk.ID,
                                IDZusatzfelder = r.id,
                                Inhalt = "",
                            }).ToList();
                            foreach (PKZusatzfelder additionalField in newPk.PKZusatzfelder)
                            {
                                dbManager.InsertEntry(additionalField, typeof(PKZusatzfelder));
                            }
                        }

                        // The record is reloaded from the database, so the list handed on holds
                        // stored rows rather than the shared NewPk object.
                        newPk = dbManager.GetPkById(newPk_ID);
                        insertedPK.Add(newPk);
                    }
                }

                // All new records are passed to the data service together, once the loop is done.
                DataService.AddChecklistToDesriptionListModel(insertedPK);
            }

            // A skipped run ends here and leaves the flag and the navigation to the run already in
            // progress.
            if (!startRun)
            {
                return;
            }

            // History is cleared and this view closed before the root view is opened. The flag is
            // cleared only after that, so back stays blocked until the navigation has been issued.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().ChangePresentation(new ClearHistoryPresentationHint());
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
            _navigationService.Navigate<RootViewModel>();

            IsCreatingChecklists = false;
        }

        /// <summary>
        /// Adds one position (Pl) for a template question, but only when the question has an Fr
        /// with at least one Fr_Bez; otherwise nothing is inserted. Argumentation is taken from the
        /// first Fr_Bez.
        /// </summary>
        private void CreateChecklistsCl(Ck selectedChecklist, Cl currentCl, int plPkId) 
		{
            if (currentCl.Fr != null && currentCl.Fr.Fr_Bez?.Count > 0)
            {
                Pl newPl = new Pl();
                newPl.IDPk = plPkId;
                newPl.IDFr = currentCl.IDFr;
                newPl.Risikofaktor = currentCl.Risikofaktor;
                newPl.Beanstandungen = "";
                newPl.Massnahme = "";
                newPl.Art = currentCl.Art;
                newPl.Termin = Constants.DefaultAppointmentDateTime.ToUtc();
                newPl.Erinnerungstermin = Constants.DefaultReminderDateTime.ToUtc();
                newPl.Pruefdauer = 0;
                newPl.Erledigt = false;
                newPl.AnhangName = currentCl.Fr.AnhangName;
                newPl.Argumentation = currentCl.Fr.Fr_Bez[0].Argumentation;
                newPl.AnhangFeld = currentCl.Fr.AnhangFeld;
                newPl.ExcelBenDefDrucken = currentCl.Fr.ExcelBenDefDrucken;
                newPl.TerminExportKalender = currentCl.Fr.TerminExportKalender;
                newPl.FragenGruppe = currentCl.FragenGruppe;

                newPl.Durchgefuehrt = false;
                newPl.Bewertung = 0;
                newPl.DynamischerRisikofaktor = 1;
                newPl.StandardATTage = currentCl.StandardATTage;
                newPl.StandardIDATBearbeiter = currentCl.StandardIDATBearbeiter;
                // ExcelAnhangArt is 1 when the question has an attachment object, else 0; the
                // attachment itself is copied further down only when AnhangName is non-empty.
                if (currentCl.Fr.Anhang == null)
                    newPl.ExcelAnhangArt = 0;
                else
                    newPl.ExcelAnhangArt = 1;
                // The last character of Art names the question kind, so Art must be non-empty.
                string controlIdentifier = newPl.Art.Substring(newPl.Art.Length - 1);
                if (SetHundredPercent)
                {
                    // With the box ticked on screen, only question kinds "E" and "B" start as done
                    // with a score of 100.
                    if (controlIdentifier == "E" || controlIdentifier == "B")
                    {
                        newPl.Bewertung = 100;
                        newPl.Durchgefuehrt = true;
                    }
                }

                newPl.Wichtig = currentCl.Fr.Wichtig;
				// IDLt decides how Sollkontrollen is counted; IDLt values other than 1, 2 and 3
				// leave Sollkontrollen and Sonstige unset.
				int controlPreTag = 0;
				switch (selectedChecklist.IDLt)
				{
					// Kinds B, E and Z expect one check, with Vorgabe as the test count, and Z
					// also takes the question's Sollvorgabe; kind K expects none.
					case 1:
						switch (controlIdentifier)
						{
							case "B":
							case "E":
							case "Z":
								newPl.Sollkontrollen = 1;
								newPl.Pruefungen = currentCl.Vorgabe;
								if (controlIdentifier == "Z")
								{
									newPl.Sollvorgabe = currentCl.Fr.Sollvorgabe;
								}
								break;
							case "K":
								newPl.Sollkontrollen = 0;
								break;
						}
						break;
					case 2:
					case 3:
						// The first character of Art must be a digit here, or Convert.ToInt32
						// throws. For example, "3T" gives 3 * 24 = 72, "2W" gives 8 for IDLt 2 and
						// 24 for IDLt 3, and "2M" gives 6; other kinds leave Sollkontrollen unset.
						controlPreTag = Convert.ToInt32(currentCl.Art.Substring(0, 1));
						switch (controlIdentifier)
						{
							case "T":
								newPl.Sollkontrollen = controlPreTag * 24;
								break;
							case "W":
								if (selectedChecklist.IDLt == 2)
								{
									newPl.Sollkontrollen = controlPreTag * 4;
									break;
								}
								else
								{
									newPl.Sollkontrollen = controlPreTag * 12;
									break;
								}
							case "M":
								newPl.Sollkontrollen = controlPreTag * 3;
								break;
						}
						newPl.Sonstige = currentCl.Vorgabe;
						break;
				}
				if (!String.IsNullOrEmpty(newPl.AnhangName))
				{
					newPl.Anhang = currentCl.Fr.Anhang;
				}
                dbManager.InsertPl(newPl);
            }
            
		}

        /// <summary>
        /// Back is ignored while a creation run is in progress.
        /// </summary>
        protected override void OnBackPressed() 
		{
            if (!IsCreatingChecklists)
			{
                base.OnBackPressed();
			}
        }
	}
}
