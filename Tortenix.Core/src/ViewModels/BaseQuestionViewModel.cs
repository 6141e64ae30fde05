/*
 * Serves as the shared view-model base for one checklist question row. Its bindable properties
 * read and write the wrapped QuestionModel's Pl record and the first entry of Pl.Fr.Fr_Bez, and
 * most setters raise a change notification only when the value really differs. Many setters, the
 * date and audit-tracker commands and AddTextModules finish in SaveDataToDb. That method stamps
 * editing data on Model.Pk, reloads image and attachment fields from the database, writes Pk and
 * Pl back and broadcasts a ChecklistChangedMessage. UpdateData must run after Model and Type are
 * set: it copies the options, fills the audit-tracker names and pushes the stored dates through
 * the date properties. Subclasses supply onNotTestable and may override the date handlers,
 * OnUpdate and OnTryLeaveQuestion.
 */
using System;
using MvvmCross;
using System.Collections.Generic;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Abstract because each derived question kind must define onNotTestable; every other member
    /// has a working default here.
    /// </summary>
    public abstract class BaseQuestionViewModel : BaseListItemViewModel<QuestionModel>
    {
        /// <summary>
        /// Label texts like these are fetched through GetText on each read rather than cached in
        /// fields.
        /// </summary>
        public string AuditTrackerConfirmButtonText => GetText("Button_Confirm");
        public string AuditTrackerDialogTitle => GetText("Question_AudiTracker");
        public string PrioritaetTitle => GetText("Question_Prioritaet_Title");

        private bool hasFocus;
        /// <summary>
        /// Notifies only on a real change, so setting the same focus state twice raises nothing.
        /// </summary>
        public bool HasFocus
        {
            get => hasFocus;
            set
            {
                if (hasFocus != value)
                {
                    hasFocus = value;
                    RaisePropertyChanged(() => HasFocus);
                }
            }
        }

        /// <summary>
        /// Joins the question number and the short text of the first description. When Fr_Bez is
        /// empty, it logs through IExceptionHandler and returns the number followed by one space,
        /// so number 12 gives "12 ".
        /// </summary>
        public string Header
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Nummer + " " + Model.Pl.Fr.Fr_Bez[0].Kurztext;
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.Header Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.Header Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return Model.Pl.Fr.Nummer + " ";
                }
            }
        }

        /// <summary>
        /// Used together with Description to build the search key in GetSearchKey.
        /// </summary>
        public string Number => Model.Pl.Fr.Nummer.ToString() ?? "";

        /// <summary>
        /// Unlike Header, the fallback for an empty Fr_Bez is a placeholder text containing the
        /// number. This value also becomes QuestionName in OnHistory and part of the search key.
        /// </summary>
        public string Description
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Fr_Bez[0].Kurztext;
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.Description Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.Description Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return "Question Kurztext missing: " + Model.Pl.Fr.Nummer;
                }
            }
        }

        /// <summary>
        /// Set by the owner of the row; UpdateData reads it to decide foreign-error visibility, and
        /// OnHistory passes it on.
        /// </summary>
        public FragenTyp Type { get; set; }

        public bool HasImage => Model.Pl.BildVorhanden;

        public int ListItemIndex { get; set; }

        private bool _fehler;
        /// <summary>
        /// Plain flag: it raises no change notification, unlike most other properties here.
        /// </summary>
        public bool Fehler
        {
            get => _fehler;
            set => _fehler = value;
        }

        private QuestionOptions options;
        /// <summary>
        /// Notifies on every assignment, even of the same instance. UpdateData sets it from
        /// Model.Options, and AddTextModules reads the second-language ID from it.
        /// </summary>
        public QuestionOptions Options
        {
            get => options;
            set
            {
                options =  value;
                RaisePropertyChanged(() => Options);
            }
        }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                // The null test comes first because Equals is called on the stored value; when the
                // stored title is null, any assignment, null included, raises a notification.
                if (title == null || !title.Equals(value))
                {
                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string QuestionGroupTitle => GetText("Question_QuestionGroup") + ":";
        /// <summary>
        /// Reads and writes Model.Pl.FragenGruppe directly. The getter maps null to "", while the
        /// setter treats a stored null as different from any value, so the first assignment always
        /// notifies. The text properties below follow the same pattern.
        /// </summary>
        public string QuestionGroup
        {
            get => Model.Pl.FragenGruppe ?? "";
            set
            {
                if (Model.Pl.FragenGruppe == null || !Model.Pl.FragenGruppe.Equals(value))
                {
                    Model.Pl.FragenGruppe = value;
                    RaisePropertyChanged(() => QuestionGroup);
                }
            }
        }

        public string DiaognosisTitle => GetText("Question_Diagonsis01") + ":";
        /// <summary>
        /// AddTextModules appends to this with +=, so each appended module text passes through this
        /// setter and raises its own notification.
        /// </summary>
        public string Diaognosis
        {
            get => Model.Pl.Beanstandungen ?? "";
            set
            {
                if (Model.Pl.Beanstandungen == null || !Model.Pl.Beanstandungen.Equals(value))
                {
                    Model.Pl.Beanstandungen = value;
                    RaisePropertyChanged(() => Diaognosis);
                }
            }
        }

        public string DiaognosisTitle2 => GetText("Question_Diagonsis02") + ":";
        /// <summary>
        /// Second-language counterpart of Diaognosis; AddTextModules fills it from translated
        /// module texts, or from the modules' own text when TextbausteineInFeststellung2Speichern
        /// is set.
        /// </summary>
        public string Diaognosis2
        {
            get => Model.Pl.BeanstandungenSprache2 ?? "";
            set
            {
                if (Model.Pl.BeanstandungenSprache2 == null || !Model.Pl.BeanstandungenSprache2.Equals(value))
                {
                    Model.Pl.BeanstandungenSprache2 = value;
                    RaisePropertyChanged(() => Diaognosis2);
                }
            }
        }

        public string ActionTitle => GetText("Question_Action01") + ":";
        /// <summary>
        /// Filled by AddTextModules in the same way as Diaognosis, from each module's Action text.
        /// </summary>
        public string Action
        {
            get => Model.Pl.Massnahme ?? "";
            set
            {
                if (Model.Pl.Massnahme == null || !Model.Pl.Massnahme.Equals(value))
                {
                    Model.Pl.Massnahme = value;
                    RaisePropertyChanged(() => Action);
                }
            }
        }

        public string ActionTitle2 => GetText("Question_Action02") + ":";
        /// <summary>
        /// Second-language counterpart of Action, filled alongside Diaognosis2 by AddTextModules.
        /// </summary>
        public string Action2
        {
            get => Model.Pl.MassnahmeSprache2 ?? "";
            set
            {
                if (Model.Pl.MassnahmeSprache2 == null || !Model.Pl.MassnahmeSprache2.Equals(value))
                {
                    Model.Pl.MassnahmeSprache2 = value;
                    RaisePropertyChanged(() => Action2);
                }
            }
        }

        public string RiskTitle => GetText("Question_Risk") + ":";
        /// <summary>
        /// Maps to Pl.Argumentation, which is a different field from the one behind Argument below
        /// (Fr_Bez[0].Argumentation).
        /// </summary>
        public string Risk
        {
            get => Model.Pl.Argumentation ?? "";
            set
            {
                if (Model.Pl.Argumentation == null || !Model.Pl.Argumentation.Equals(value))
                {
                    Model.Pl.Argumentation = value;
                    RaisePropertyChanged(() => Risk);
                }
            }
        }

        public string QuestionLongTitle => GetText("Question_QuestionLong") + ":";
        /// <summary>
        /// The getter guards against an empty Fr_Bez by logging and returning a placeholder. The
        /// setter has no such guard and needs Fr_Bez to hold at least one entry.
        /// </summary>
        public string QuestionLong
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Fr_Bez[0].Langtext ?? "";
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.QuestionLong Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.QuestionLong Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return "Question Langtext missing: " + Model.Pl.Fr.Nummer;
                }
            }
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].Langtext == null || !Model.Pl.Fr.Fr_Bez[0].Langtext.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].Langtext = value;
                    RaisePropertyChanged(() => QuestionLong);
                }
            }
        }

        public string InspectionTipTitle => GetText("Question_InspectionTip") + ":";
        /// <summary>
        /// Same shape as QuestionLong, backed by the Hinweis field of the first description; the
        /// setter likewise needs a first entry.
        /// </summary>
        public string InspectionTip
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Fr_Bez[0].Hinweis ?? "";
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.InspectionTip Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.InspectionTip Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return "Question Hinweis missing: " + Model.Pl.Fr.Nummer;
                }
            }
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].Hinweis == null || !Model.Pl.Fr.Fr_Bez[0].Hinweis.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].Hinweis = value;
                    RaisePropertyChanged(() => InspectionTip);
                }
            }
        }

        public string RuleTitle => GetText("Question_Rule") + ":";
        /// <summary>
        /// Same shape as QuestionLong, backed by Vorschrift of the first description.
        /// </summary>
        public string Rule
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Fr_Bez[0].Vorschrift ?? "";
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.Rule Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.Rule Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return "Question Vorschrift missing: " + Model.Pl.Fr.Nummer;
                }
            }
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].Vorschrift == null || !Model.Pl.Fr.Fr_Bez[0].Vorschrift.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].Vorschrift = value;
                    RaisePropertyChanged(() => Rule);
                }
            }
        }

        public string PositionTitle => GetText("Question_Position") + ":";
        /// <summary>
        /// Same shape as QuestionLong, backed by PositionFR of the first description.
        /// </summary>
        public string Position
        {
            get
            {
                if (Model.Pl.Fr.Fr_Bez.Count > 0)
                {
                    return Model.Pl.Fr.Fr_Bez[0].PositionFR ?? "";
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("BaseQuestionViewModel.Position Model.Pl.Fr.Fr_Bez[0] fehlt. Model.Pl.Fr.Nummer: " + Model.Pl.Fr.Nummer, "BaseQuestionViewModel.Position Model.Pl.Fr.Fr_Bez[0] fehlt.");
                    return "Question PositionFR missing: " + Model.Pl.Fr.Nummer;
                }
            }
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].PositionFR == null || !Model.Pl.Fr.Fr_Bez[0].PositionFR.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].PositionFR = value;
                    RaisePropertyChanged(() => Position);
                }
            }
        }

        public string RuleTextTitle => GetText("Question_RuleText") + ":";
        /// <summary>
        /// Like the properties above, these read the first description only when one exists.
        /// </summary>
        public string RuleText
        {
            // Unlike Rule and its neighbours, an empty Fr_Bez yields an empty string here, and
            // nothing is logged.
            get => Model.Pl.Fr.Fr_Bez.Count > 0 ? (Model.Pl.Fr.Fr_Bez[0].Vorschrifttext ?? "") : "";
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].Vorschrifttext == null || !Model.Pl.Fr.Fr_Bez[0].Vorschrifttext.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].Vorschrifttext = value;
                    RaisePropertyChanged(() => RuleText);
                }
            }
        }

        public string ArgumentTitle => GetText("Question_Argument") + ":";
        public string Argument
        {
            // Backed by the first description's Argumentation, not by Pl.Argumentation, which Risk
            // uses.
            get => Model.Pl.Fr.Fr_Bez.Count > 0 ? (Model.Pl.Fr.Fr_Bez[0].Argumentation ?? "") : "";
            set
            {
                if (Model.Pl.Fr.Fr_Bez[0].Argumentation == null || !Model.Pl.Fr.Fr_Bez[0].Argumentation.Equals(value))
                {
                    Model.Pl.Fr.Fr_Bez[0].Argumentation = value;
                    RaisePropertyChanged(() => Argument);
                }
            }
        }

        public string ResponsibleTitle => GetText("Question_Responsible") + ":";
        /// <summary>
        /// Backed directly by Pl.Verantwortlich, with the same null handling as QuestionGroup.
        /// </summary>
        public string Responsible
        {
            get => Model.Pl.Verantwortlich ?? "";
            set
            {
                if (Model.Pl.Verantwortlich == null || !Model.Pl.Verantwortlich.Equals(value))
                {
                    Model.Pl.Verantwortlich = value;
                    RaisePropertyChanged(() => Responsible);
                }
            }
        }

        public string AudiTrackAgentTitle => GetText("Question_AudiTracker") + ":";
        private List<string> auditTrackers;
        /// <summary>
        /// Names shown for selection. UpdateData replaces the whole list, and a plain List raises
        /// no events of its own, so only replacing it notifies bindings.
        /// </summary>
        public List<string> AuditTrackers
        {
            get => auditTrackers;
            set
            {
                auditTrackers = value;
                RaisePropertyChanged(() => AuditTrackers);
            }
        }

        private string selectedAuditTrackAgent = "";
        public string SelectedAuditTrackAgent
        {
            // The getter writes "" back into the field when it finds null, so readers never
            // receive null.
            get { return selectedAuditTrackAgent = selectedAuditTrackAgent ?? ""; }
            set
            {
                if (selectedAuditTrackAgent == null || !selectedAuditTrackAgent.Equals(value))
                {
                    selectedAuditTrackAgent = value;
                    RaisePropertyChanged(() => SelectedAuditTrackAgent);
                }
            }
        }

        public string AppointmentTitle => GetText("Question_Appointment") + ":";
        /// <summary>
        /// Cached display text for the appointment; it stays empty while the stored date is the
        /// default or DateTime.MinValue.
        /// </summary>
        private string appointment = "";
        public string Appointment
        {
            get
            {
                // Filled lazily. An empty cache is rebuilt from Model.Pl.Termin unless
                // AppointmentValue equals the default appointment date or DateTime.MinValue; in
                // that case it stays empty and is checked again on the next read.
                if (string.IsNullOrEmpty(appointment))
                    appointment = !AppointmentValue.Equals(Constants.DefaultAppointmentDateTime) && !AppointmentValue.Equals(DateTime.MinValue) ? Model.Pl.Termin.ToDisplayString() : string.Empty;
                // Trimmed on each read; the stored text itself keeps any surrounding spaces.
                return appointment.Trim();
            }
            set
            {
                if (appointment == null || !appointment.Equals(value))
                {
                    appointment = value;
                    RaisePropertyChanged(() => Appointment);
                }
            }
        }

        /// <summary>
        /// Reads Model.Pl.Termin through ToUtc. The setter acts only when the value differs from
        /// Termin: it writes the model, rebuilds the Appointment text, saves and then notifies.
        /// </summary>
        public DateTime AppointmentValue
        {
            get => Model.Pl.Termin.ToUtc();
            set
            {
                if (DateTime.Compare(Model.Pl.Termin, value) != 0)
                {
                    Model.Pl.Termin = value;
                    // This reads AppointmentValue back after the write, so the empty-date test
                    // runs on the ToUtc result of the new value.
                    if (AppointmentValue.Equals(Constants.DefaultAppointmentDateTime) || AppointmentValue.Equals(DateTime.MinValue))
                        Appointment = "";
                    else
                        Appointment = Model.Pl.Termin.ToDisplayString();
                    // UpdateData assigns Model.Pl.Termin itself here, so Compare returns 0 and
                    // loading does not trigger a save.
                    SaveDataToDb();
                    RaisePropertyChanged(() => AppointmentValue);
                }
            }
        }

        public string ReminderTitle => GetText("Question_Reminder") + ":";
        private string reminder = "";
        public string Reminder
        {
            // Normalises null to "" in the field and returns a trimmed copy.
            get { return (reminder = reminder ?? "").Trim(); }
            set
            {
                if (reminder == null || !reminder.Equals(value))
                {
                    reminder = value;
                    RaisePropertyChanged(() => Reminder);
                }
            }
        }

        /// <summary>
        /// Unlike AppointmentValue, the setter has no equality check and no save. Every assignment,
        /// including the one in UpdateData, rewrites Erinnerungstermin and the Reminder text and
        /// notifies. Callers save on their own, as OnReminderDateSelected does.
        /// </summary>
        public DateTime ReminderValue
        {
            get => Model.Pl.Erinnerungstermin.ToUtc();
            set
            {
                Model.Pl.Erinnerungstermin = value;
                if (ReminderValue.Equals(Constants.DefaultReminderDateTime) || ReminderValue.Equals(DateTime.MinValue))
                    Reminder = "";
                else
                    Reminder = Model.Pl.Erinnerungstermin.ToDisplayString();
                RaisePropertyChanged(() => ReminderValue);
            }
        }

        public string InspectionEffortTitle => GetText("Question_InspectionEffort") + ":";
        /// <summary>
        /// A change is compared exactly as a float, and any difference is saved at once.
        /// </summary>
        public float InspectionEffort
        {
            get => Model.Pl.Pruefdauer;
            set
            {
                if (Model.Pl.Pruefdauer != value)
                {
                    Model.Pl.Pruefdauer = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => InspectionEffort);
                }
            }
        }

        public string RiskFactorTitle => GetText("Question_RiskFactor") + ":";
        /// <summary>
        /// Changes are not saved here. UseRiskFactorKO also rewrites Risikofaktor and raises this
        /// property's notification itself.
        /// </summary>
        public int RiskFactor
        {
            get => Model.Pl.Risikofaktor;
            set
            {
                if(Model.Pl.Risikofaktor != value)
                {
                    Model.Pl.Risikofaktor = value;
                    RaisePropertyChanged(() => RiskFactor);
                }
            }
        }

        public string ActionsCompatibleTitle => GetText("Question_ActionsCompatible");
        /// <summary>
        /// Like the boolean switches that follow, a real change is saved before the notification,
        /// so the database already holds the new value when listeners react.
        /// </summary>
        public bool ActionsCompatible
        {
            get => Model.Pl.MassnahmeVereinbart;
            set
            {
                if (Model.Pl.MassnahmeVereinbart != value)
                {
                    Model.Pl.MassnahmeVereinbart = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => ActionsCompatible);
                }
            }
        }

        public string ActionsImplementedTitle => GetText("Question_ActionsImplemented");
        public bool ActionsImplemented
        {
            get => Model.Pl.LetzteMassnahmeUmgesetzt;
            set
            {
                if (Model.Pl.LetzteMassnahmeUmgesetzt != value)
                {
                    Model.Pl.LetzteMassnahmeUmgesetzt = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => ActionsImplemented);
                }
            }
        }

        public string UseRiskFactorKOTitle => GetText("Question_UseRiskFactorKO");
        public bool UseRiskFactorKO
        {
            get => Model.Pl.KoKriterium;
            set
            {
                if (Model.Pl.KoKriterium != value)
                {
                    Model.Pl.KoKriterium = value;
                    // Turning KO on keeps the current factor in RisikofaktorTemp and replaces it
                    // with Fr.RisikofaktorKO; turning it off restores the kept one. For example,
                    // factor 3 with RisikofaktorKO 10 gives 10 with Temp 3 when on, and 3 again
                    // when off.
                    if (Model.Pl.KoKriterium)
                    {
                        Model.Pl.RisikofaktorTemp = Model.Pl.Risikofaktor;
                        Model.Pl.Risikofaktor = Model.Pl.Fr.RisikofaktorKO;
                    }
                    else
                    {
                        Model.Pl.Risikofaktor = Model.Pl.RisikofaktorTemp;
                    }
                    // The save comes before the RiskFactor notification. Since the model already
                    // holds the new value, the notification is raised directly.
                    SaveDataToDb();
                    RaisePropertyChanged(() => RiskFactor);
                    RaisePropertyChanged(() => UseRiskFactorKO);
                }
            }
        }

        public string ImportantTitle => GetText("Question_Important");
        /// <summary>
        /// Saved on change and then notified, like the other switches.
        /// </summary>
        public bool Important
        {
            get => Model.Pl.Wichtig;
            set
            {
                if (Model.Pl.Wichtig != value)
                {
                    Model.Pl.Wichtig = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => Important);
                }
            }
        }

        public string Flag1Title => GetText("Question_Flag1");
        /// <summary>
        /// Backed by Pl.KZ1; saved on change.
        /// </summary>
        public bool Flag1
        {
            get => Model.Pl.KZ1;
            set
            {
                if (Model.Pl.KZ1 != value)
                {
                    Model.Pl.KZ1 = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => Flag1);
                }
            }
        }

        public string Flag2Title => GetText("Question_Flag2");
        /// <summary>
        /// Backed by Pl.KZ2; saved on change.
        /// </summary>
        public bool Flag2
        {
            get => Model.Pl.KZ2;
            set
            {
                if (Model.Pl.KZ2 != value)
                {
                    Model.Pl.KZ2 = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => Flag2);
                }
            }
        }

        public string NotTestableTitle => GetText("Question_NotTestable");

        public bool NotTestable
        {
            get => Model.Pl.Entfaellt;
            set
            {
                if (Model.Pl.Entfaellt != value)
                {
                    Model.Pl.Entfaellt = value;
                    // Saved before the hook runs, so onNotTestable and onTestable work on an
                    // already stored state; the notification comes last.
                    SaveDataToDb();
                    if (value)
                        onNotTestable();
                    else
                        onTestable();
                    RaisePropertyChanged(() => NotTestable);
                }
            }
        }

        /// <summary>
        /// Each derived question defines its reaction to being marked not testable; it runs from
        /// the NotTestable setter after the save.
        /// </summary>
        public abstract void onNotTestable();
        /// <summary>
        /// Counterpart for switching back to testable; empty by default.
        /// </summary>
        public virtual void onTestable() { }

        public string ForeignErrorTitle => GetText("Question_ForeignError");
        /// <summary>
        /// Set only in UpdateData and raises no notification of its own.
        /// </summary>
        public bool ForeignErrorVisibility { get; set; }
        public bool ForeignError
        {
            get => Model.Pl.FremdFehler;
            set
            {
                if (Model.Pl.FremdFehler != value)
                {
                    Model.Pl.FremdFehler = value;
                    SaveDataToDb();
                    RaisePropertyChanged(() => ForeignError);
                }
            }
        }

        /// <summary>
        /// No equality check and no save: each assignment writes the model and notifies.
        /// </summary>
        public int Prioritaet
        {
            get => Model.Pl.Prioritaet;
            set
            {
                Model.Pl.Prioritaet = value;
                RaisePropertyChanged(() => Prioritaet);

            }
        }


        private MvxCommand update;
        /// <summary>
        /// Commands are created on first read and then reused, so every binding to one of them gets
        /// the same instance. The command properties below follow the same pattern.
        /// </summary>
        public ICommand Update => update = update ?? new MvxCommand(OnUpdate);

        private MvxCommand keyboardNextClicked;
        /// <summary>
        /// Only forwards to the KeyBoardNextClicked event.
        /// </summary>
        public ICommand KeyBoardNextClickedCommand => keyboardNextClicked = keyboardNextClicked ?? new MvxCommand(OnKeyBoardNextClicked);

        private MvxCommand<DateTime> appointmentDateSelectedCommand;
        /// <summary>
        /// Receives the picked date as its parameter; see OnAppointmentDateSelected.
        /// </summary>
        public ICommand AppointmentDateSelectedCommand => appointmentDateSelectedCommand = appointmentDateSelectedCommand ?? new MvxCommand<DateTime>(OnAppointmentDateSelected);

        private MvxCommand deleteAppointmentCommand;
        public ICommand DeleteAppointmentCommand => deleteAppointmentCommand = deleteAppointmentCommand ?? new MvxCommand(OnDeleteAppointment);

        private MvxCommand<DateTime> reminderDateSelectedCommand;
        public ICommand ReminderDateSelectedCommand => reminderDateSelectedCommand = reminderDateSelectedCommand ?? new MvxCommand<DateTime>(OnReminderDateSelected);

        private MvxCommand deleteReminderCommand;
        public ICommand DeleteReminderCommand => deleteReminderCommand = deleteReminderCommand ?? new MvxCommand(OnDeleteReminder);

        private MvxCommand deleteAuditTrackerCommand;
        public ICommand DeleteAuditTrackerCommand => deleteAuditTrackerCommand = deleteAuditTrackerCommand ?? new MvxCommand(OnDeleteAuditTrackerCommand);

        private MvxCommand lastAuditTrackerCommand;
        /// <summary>
        /// Applies the standard audit tracker and the standard appointment offset in one step.
        /// </summary>
        public ICommand LastAuditTrackerCommand => lastAuditTrackerCommand = lastAuditTrackerCommand ?? new MvxCommand(OnLastAuditTrackerCommand);

        /// <summary>
        /// Raised by KeyBoardNextClickedCommand with this view-model as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler KeyBoardNextClicked;

        private MvxCommand textModuleCommand;
        public ICommand TextModuleCommand => textModuleCommand = textModuleCommand ?? new MvxCommand(OnTextModule);

        private MvxCommand historyCommand;
        public ICommand HistoryCommand => historyCommand = historyCommand ?? new MvxCommand(OnHistory);

        /// <summary>
        /// Resolved once in the constructor; the final writes in SaveDataToDb and the lookups in
        /// AddTextModules go through it.
        /// </summary>
        protected readonly IDatabaseService DataBase;

        /// <summary>
        /// The constructor touches no model data, so Model may still be unset at this point.
        /// </summary>
        public BaseQuestionViewModel()
        {
            IsSelected = false;
            DataBase = Mvx.IoCProvider.Resolve<IDatabaseService>();
        }

        /// <summary>
        /// Copies model state into the view-model and must run after Model and Type are assigned,
        /// since both are read here.
        /// </summary>
        public override void UpdateData()
        {
            Options = Model.Options;
            // The foreign-error option can be shown only for Entscheidung and Fehler questions,
            // and then only if ChkFremdFehler is set in the options.
            if ((Type == FragenTyp.Entscheidung) || (Type == FragenTyp.Fehler))
            {
                ForeignErrorVisibility = Options.ChkFremdFehler;
            }
            else
            {
                ForeignErrorVisibility = false;
            }
            // A fresh list on each call keeps repeated updates from piling up names.
            AuditTrackers = new List<string>();
            if (Model.AuditTrackers != null)
            {
                if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.38"))
                {
                    for (int i = 0; i < Model.AuditTrackers.Count; i++)
                    {
                        var item = (SyProg)Model.AuditTrackers[i];
                        AuditTrackers.Add(item.Bezeichnung);
                    }
                }
                else
                {
                    for (int i = 0; i < Model.AuditTrackers.Count; i++)
                    {
                        var item = (SyAnm) Model.AuditTrackers[i];
                        AuditTrackers.Add(item.Aname);
                    }
                    // The second pass picks the entry whose ID equals IDAuditTrackBearbeiter and
                    // writes its Anrede straight to the field, so no notification is raised. If
                    // several entries match, the last one wins; if none matches, the previous
                    // selection stays.
                    foreach (SyAnm tracker in Model.AuditTrackers)
                    {
                        if (tracker.ID == Model.Pl.IDAuditTrackBearbeiter)
                        {
                            selectedAuditTrackAgent = tracker.Anrede;
                        }
                    }
                }

            }
            // Passing the stored dates back through the properties rebuilds the Appointment and
            // Reminder texts. AppointmentValue does nothing when unchanged, while ReminderValue
            // always rewrites.
            AppointmentValue = Model.Pl.Termin;
            ReminderValue = Model.Pl.Erinnerungstermin;
            base.UpdateData();
        }

        /// <summary>
        /// Opens the text-module list for this question, passing Pl.IDFr and the
        /// TextbausteineNachAuswahlSchliessen option.
        /// </summary>
        async void OnTextModule()
        {
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TextModuleListViewModel, TextModuleParameters>(new TextModuleParameters { IdFr = Model.Pl.IDFr, bTextbausteineNachAuswahlSchliessen = Model.Options.TextbausteineNachAuswahlSchliessen });
        }

        /// <summary>
        /// Opens the audit-track list in Audittrack return mode; no command in this class calls it.
        /// </summary>
        public async void OnAudittrack()
        {
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<AuditTrackListViewModel, AuditTrackListViewModel.AudittrackListParameters>(new AuditTrackListViewModel.AudittrackListParameters { _userReturnType = UserReturnType.Audittrack });
        }

        /// <summary>
        /// Clears the shown name and sets the tracker ID to 0, then saves.
        /// </summary>
        void OnDeleteAuditTrackerCommand()
        {
            SelectedAuditTrackAgent = "";
            Model.Pl.IDAuditTrackBearbeiter = 0;
            SaveDataToDb();
        }

        void OnLastAuditTrackerCommand()
        {
            // The null check in the loop condition skips the search when there is no list, and the
            // type pattern passes over entries that are not SyAnm.
            for (int i = 0; Model.AuditTrackers != null && i < Model.AuditTrackers.Count; i++)
            {
                if (Model.AuditTrackers[i] is SyAnm item && item.ID == Model.Pl.StandardIDATBearbeiter)
                {
                    Model.Pl.IDAuditTrackBearbeiter = item.ID;
                    SelectedAuditTrackAgent = item.Anrede;
                }
            }
            // The ID is set to the standard one whether or not a matching entry was found; without
            // a match, the shown name keeps its previous value.
            Model.Pl.IDAuditTrackBearbeiter = Model.Pl.StandardIDATBearbeiter;
            DateTime now = DateTime.Now;
            // The appointment is set StandardATTage days after the current local time, so 14 puts
            // it two weeks ahead. The text shows only the date part. Termin is written directly,
            // not through AppointmentValue, so no AppointmentValue notification is raised.
            Model.Pl.Termin = now.AddDays(Model.Pl.StandardATTage);
            Appointment = Model.Pl.Termin.Date.ToDisplayString();
            SaveDataToDb();
        }

        /// <summary>
        /// The base handling runs first, then the view moves to the question detail container.
        /// </summary>
        protected override async void OnNextClicked()
        {
            base.OnNextClicked();
#pragma warning disable CA2007 // Do not directly await a Task
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<QuestionDetailContainerViewModel>();
#pragma warning restore CA2007 // Do not directly await a Task
        }

        /// <summary>
        /// Saves only when a model is present; subclasses may extend this.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if (Model != null)
                SaveDataToDb();
        }

        void OnKeyBoardNextClicked()
        {
            KeyBoardNextClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The AppointmentValue setter already saves when the converted date differs from Termin.
        /// The next two lines then store the date as passed in and save again.
        /// </summary>
        protected virtual void OnAppointmentDateSelected(DateTime date)
        {
            AppointmentValue = date.ToUtc();
            Model.Pl.Termin = date;
            SaveDataToDb();
        }

        /// <summary>
        /// Writes the default date straight into the model and clears the text. The Appointment
        /// getter keeps it empty because the default date is excluded there.
        /// </summary>
        protected virtual void OnDeleteAppointment()
        {
            Model.Pl.Termin = Constants.DefaultAppointmentDateTime;
            Appointment = "";
            SaveDataToDb();
        }

        /// <summary>
        /// The ReminderValue setter converts the date and rebuilds the text but does not save. The
        /// converted value is written back and saved here.
        /// </summary>
        protected virtual void OnReminderDateSelected(DateTime date)
        {
            ReminderValue = date.ToUtc();
            Model.Pl.Erinnerungstermin = ReminderValue;
            SaveDataToDb();
        }

        /// <summary>
        /// Clears the text first, then stores the default reminder date and saves.
        /// </summary>
        protected virtual void OnDeleteReminder()
        {
            Reminder = "";
            Model.Pl.Erinnerungstermin = Constants.DefaultReminderDateTime;
            SaveDataToDb();
        }

        /// <summary>
        /// Collects the IDs of this question, its checklist and its Fi, plus Description as the
        /// name, and opens the history list.
        /// </summary>
        void OnHistory()
        {
            var parameters = new HistoryListParameters
            {
                QuestionType = Type,
                IdPl = Model.Pl.ID,
                IdPk = Model.Pk.ID,
                IdFr = Model.Pl.IDFr,
                IdFi = Model.Pk.IDFi,
                QuestionName = Description,
                ChecklistNumber = Model.Pk.IdServer,
            };

            if (AppSettings.ServerVersion < new Version("5.8.0.0"))
            {
                parameters.StoreDescription = Model.Pk.Fi.Nummer + " " + Model.Pk.Fi.Bezeichnung + " " + Model.Pk.Fi.Ort + " " + Model.Pk.Fi.Strasse;
            }
            else
            {
                parameters.StoreDescription = Model.Pk.Fi.NummerAlpha + " " + Model.Pk.Fi.Bezeichnung + " " + Model.Pk.Fi.Ort + " " + Model.Pk.Fi.Strasse;
            }
            // The navigation task is not awaited, so OnHistory returns before navigation
            // completes.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<HistoryListViewModel, HistoryListParameters>(parameters);
        }

        protected void SaveDataToDb()
        {
            // Does nothing unless Model, Pk and Pl are all present.
            if (Model == null || Model.Pk == null || Model.Pl == null)
                return;
            // Records the current local user's name and the current time on Pk for every save.
            Model.Pk.AeNam = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name;
            Model.Pk.AeDat = DateTime.Now.ToUtc();
            // Any Pk with IdServer 0 or above gets AufServerAktuell set to 2.
            if (Model.Pk.IdServer >= 0)
            {
                Model.Pk.AufServerAktuell = 2;
            }
            // The first save of a checklist still marked as not edited switches it to edited and
            // writes that state at once through UpdatePkStateAndAe.
            if (Model.Pk.Status == Constants.ChecklistStatusNotEdited)
            {
                Model.Pk.Status = Constants.ChecklistStatusEdited;
                Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(Model.Pk);
            }
            // When the options for this checklist request an automatic inspection time and
            // Pruefuhrzeit still equals midnight of 1899-12-30 after ToUtc, date and time are
            // filled from the current moment. The time keeps that fixed day with the current hour,
            // minute and second.
            if (DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch == true && Model.Pk.Pruefuhrzeit == new DateTime(1899, 12, 30, 0, 0, 0).Date.ToUtc())
            {
                Model.Pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                Model.Pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
            }
            // Bugfix für BildName-Geschichte: Hier ist das Pl ohne den ensprechenden BildName
            var pl = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSimplePlById(Model.Pl.ID);
            // Copying these fields from the stored row means the following UpdateEntry writes back
            // what the database already holds for image and attachment.
            if (pl != null)
            {
                Model.Pl.BildVorhanden = pl.BildVorhanden;
                Model.Pl.BildName = pl.BildName;
                Model.Pl.Anhang = pl.Anhang;
                Model.Pl.AnhangName = pl.AnhangName;
            }
            // An edited checklist gets IDPKWoErstellt set to 3.
            if (Model.Pk.Status == Constants.ChecklistStatusEdited)
            {
                Model.Pk.IDPKWoErstellt = 3;
            }
            // Pk is written before Pl, and only then is the change message sent with the checklist
            // ID.
            DataBase.UpdatePkQuestions(Model.Pk);
            DataBase.UpdateEntry(Model.Pl);
            FireMessage(new ChecklistChangedMessage(this, Model.Pk.ID));
        }

        /// <summary>
        /// Merges the texts of the selected modules into the diagnosis and action fields, saves
        /// once at the end and records a link to the first module.
        /// </summary>
        public virtual void AddTextModules(List<TextModuleViewModel> textModules)
        {
            var i = 0;
            foreach (var item in textModules)
            {
                // Without TextbausteineInFeststellung2Speichern, module texts go into Diaognosis
                // and Action, and translations may go into the second-language fields.
                if (!Model.Options.TextbausteineInFeststellung2Speichern)
                {
                    if (!string.IsNullOrEmpty(item.Diagonis))
                    {
                        // In Kommentarfeld mode the first module replaces existing text and later
                        // ones are appended on new lines; in other modes every module appends.
                        // With existing "A" and modules "B" and "C", Kommentarfeld gives "B\nC",
                        // other modes "A\nB\nC". The counter i counts every module, so a first
                        // module with no diagnosis replaces nothing.
                        if (Model.Options.TextbausteineNichtAenderbar == (int)PruefabteilungWebErfTbControl.Kommentarfeld)
                        {
                            if (i == 0)
                                Diaognosis = item.Diagonis;
                            else
                            {
                                if (!string.IsNullOrEmpty(Diaognosis))
                                    Diaognosis += "\n";
                                Diaognosis += item.Diagonis;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Diaognosis))
                                Diaognosis += "\n";
                            Diaognosis += item.Diagonis;
                        }
                    }
                    if (!string.IsNullOrEmpty(item.Action))
                    {
                        if (Model.Options.TextbausteineNichtAenderbar == (int)PruefabteilungWebErfTbControl.Kommentarfeld)
                        {
                            if (i == 0)
                                Action = item.Action;
                            else
                            {
                                if (!string.IsNullOrEmpty(Action))
                                    Action += "\n";
                                Action += item.Action;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Action))
                                Action += "\n";
                            Action += item.Action;
                        }
                    }

                    // Second-language texts come from the TB_Bez looked up by module ID and the
                    // language ID in the options field set by UpdateData; empty parts are skipped.
                    if (Model.Options.TextbausteineSprache2Fuellen)
                    {
                        var textbausteinBez = new TB_Bez();
                        textbausteinBez = DataBase.GetTbBezByIdTbSk(item.Model.Tb.ID, options.TextbausteineSprache2IdSk);
                        if (!string.IsNullOrEmpty(textbausteinBez.StFeststellung))
                        {
                            if (!string.IsNullOrEmpty(Diaognosis2))
                                Diaognosis2 += "\n";
                            Diaognosis2 += textbausteinBez.StFeststellung;
                        }
                        if (!string.IsNullOrEmpty(textbausteinBez.StMassnahme))
                        {
                            if (!string.IsNullOrEmpty(Action2))
                                Action2 += "\n";
                            Action2 += textbausteinBez.StMassnahme;
                        }
                    }
                }
                else
                {
                    // With TextbausteineInFeststellung2Speichern, only Diaognosis2 and Action2 are
                    // filled. They take the modules' own texts when TextbausteineSprache2Fuellen
                    // is off and the looked-up translation when it is on; Diaognosis and Action
                    // stay untouched.
                    var textbausteinBez = new TB_Bez();
                    if (Model.Options.TextbausteineSprache2Fuellen)
                        textbausteinBez = DataBase.GetTbBezByIdTbSk(item.Model.Tb.ID, options.TextbausteineSprache2IdSk);
                    if (!Model.Options.TextbausteineSprache2Fuellen)
                    {
                        if (!string.IsNullOrEmpty(item.Diagonis))
                        {
                            if (!string.IsNullOrEmpty(Diaognosis2))
                                Diaognosis2 += "\n";
                            Diaognosis2 += item.Diagonis;
                        }
                    }
                    else if (!string.IsNullOrEmpty(textbausteinBez.StFeststellung))
                    {
                        if (!string.IsNullOrEmpty(Diaognosis2))
                            Diaognosis2 += "\n";
                        Diaognosis2 += textbausteinBez.StFeststellung;
                    }
                    if (!Model.Options.TextbausteineSprache2Fuellen)
                    {
                        if (!string.IsNullOrEmpty(item.Action))
                        {
                            if (!string.IsNullOrEmpty(Action2))
                                Action2 += "\n";
                            Action2 += item.Action;
                        }
                    }
                    else if (!string.IsNullOrEmpty(textbausteinBez.StMassnahme))
                    {
                        if (!string.IsNullOrEmpty(Action2))
                            Action2 += "\n";
                        Action2 += textbausteinBez.StMassnahme;
                    }
                }
                i++;
            }
            // One save covers all modules; each += above has already raised its notification.
            SaveDataToDb();
            // Only the first module is linked to the question, and reading textModules[0] requires
            // the list to hold at least one entry.
            DataBase.InsertPlTB(new PL_TB { IDPL = Model.Pl.ID, IDTB = textModules[0].Model.Tb.ID });


        }

        /// <summary>
        /// Entries with an empty Anrede are ignored, and choosing the tracker already assigned
        /// returns without saving.
        /// </summary>
        public virtual void AddAudittrack(AuditTrackViewModel itemAudittrack)
        {
            // Vorhandenen Auditt-Track ersetzen
            if (!string.IsNullOrEmpty(itemAudittrack.Anrede))
            {
                if (Model.Pl.IDAuditTrackBearbeiter == itemAudittrack.Id)
                {
                    return;
                }
                SelectedAuditTrackAgent = itemAudittrack.Anrede;
                Model.Pl.IDAuditTrackBearbeiter = itemAudittrack.Id;
                SaveDataToDb();
            }
        }

        /// <summary>
        /// Replaces the whole Pl record. An empty property name in RaisePropertyChanged signals
        /// that all properties changed, so bindings re-read everything. Nothing is saved here.
        /// </summary>
        public void UpdatePl(Pl pl)
        {
            Model.Pl = pl;
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Description may be the placeholder text when Fr_Bez is empty, so such questions are
        /// found by that text and their number.
        /// </summary>
        public override string GetSearchKey()
        {
            return SearchService.CreateSearchKey(new string[] { Description.Trim(), (Number.Trim() ?? "") }, false);
        }

        /// <summary>
        /// By default leaving is always allowed; subclasses can return false to keep the user on
        /// the question.
        /// </summary>
        public virtual bool OnTryLeaveQuestion() => true;
    }
}
