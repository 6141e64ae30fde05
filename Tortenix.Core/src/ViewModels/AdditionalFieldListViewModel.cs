/*
 * Loads the extra fields of one checklist for display and writes edits back to the local database.
 * Prepare keeps the branch and checklist IDs and starts the model task. UpdateData then hands the
 * model's field view models to the bound list. Saving runs through SaveFields, from the save
 * command (wrapped in a loading caption) or from SaveData. SaveFields compares each field's
 * Content with its stored row to decide whether to insert or update. Field writes also update the
 * checklist row and announce it through a ChecklistChangedMessage, so SaveFields needs Prepare and
 * UpdateData to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Extra fields of one checklist (Pk). Saving writes only the fields that changed and marks the
    /// Pk as edited and due for upload.
    /// </summary>
    public class AdditionalFieldListViewModel : BaseTortenixViewModel<AdditionalFieldListModel, AdditionalFieldListViewModelParameters>
    {
        /// <summary>
        /// Field view models shown in the list; set from the model in UpdateData and walked by
        /// SaveFields.
        /// </summary>
        private List<AdditionalFieldViewModel> addtionalFields;
        private MvxCommand saveFieldsCommand;
        private AdditionalFieldListViewModelParameters parameters;
        private readonly IMvxNavigationService _navigationService;

        public string NavigationBarTitle => GetText("AdditionalFieldsView_NavigationBarTitle");

        public List<AdditionalFieldViewModel> AdditionalFields
        {
            get { return this.addtionalFields; }
            set
            {
                this.addtionalFields = value;
                this.RaisePropertyChanged(() => this.AdditionalFields);
            }
        }

        public ICommand SaveFieldsCommand
        {
            get
            {
                // The command is created on first access and reused afterwards, so every binding
                // gets the same instance.
                this.saveFieldsCommand =
                    this.saveFieldsCommand ?? new MvxCommand(this.OnSaveFields);
                return this.saveFieldsCommand;
            }
        }

        public AdditionalFieldListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(AdditionalFieldListViewModelParameters parameter)
        {
            // The parameters are kept because SaveFields needs IdPk long after the model has
            // loaded.
            this.parameters = parameter;
            this.LoadingCaption = this.GetText("AdditionalFieldsView_Loading");
            this.SetCreateModelTask(this.DataService.CreateAdditionalFieldListModelAsync(parameter.IdFi, parameter.IdPk), true);
        }

        public override void UpdateData()
        {
            // The list is replaced as a whole, so the setter raises a single change notification
            // for the bound view.
            this.AdditionalFields = this.Model.Fields;
            base.UpdateData();
        }

        private void OnSaveFields()
        {
            // The save is synchronous, so the loading caption only brackets the work done within
            // this call.
            this.ShowLoading(this.GetText("AdditionalFieldsView_Saving"));
            this.SaveFields();
            this.HideLoading();
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            // The base back handling runs first, then the view model is closed through the
            // navigation service.
            await _navigationService.Close(this);
        }

        public override void SaveData()
        {
            // Callers of SaveData get the same save as the command, but without the loading
            // caption.
            this.SaveFields();
        }


        /// <summary>
        /// For each change: status 0 becomes 10, AufServerAktuell 1 becomes 2, and a
        /// ChecklistChangedMessage is sent with the Pk ID. Fields without a stored row and with
        /// blank content are skipped.
        /// </summary>
        private void SaveFields()
        {
            IDatabaseService databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // The Pk row is loaded once and changed in memory across the loop, so flags set for an
            // earlier field are already in place for later ones.
            Database.Tables.Pk pk = databaseService.GetPkById(parameters.IdPk);
       
            foreach (AdditionalFieldViewModel field in this.AdditionalFields)
            {
                // A null PkZusatzfeld means no row is stored yet for this field in this checklist.
                if (field.Model.PkZusatzfeld == null)
                {
                    if (!string.IsNullOrWhiteSpace(field.Content))
                    {
                        // The new row links the checklist ID and the field definition ID to the
                        // text. It is attached to the model, so a later save takes the update path
                        // instead of inserting again.
                        field.Model.PkZusatzfeld = new Database.Tables.PKZusatzfelder()
                        {
                            IDPK = this.parameters.IdPk, IDZusatzfelder = field.Model.Zusatzfeld.id, Inhalt = field.Content
                        };
                        databaseService.InsertEntry(field.Model.PkZusatzfeld, typeof(Database.Tables.PKZusatzfelder));
                        if (pk.Status == Constants.ChecklistStatusNotEdited) {
                            pk.Status = Constants.ChecklistStatusEdited;
                        }

                        if (pk.AufServerAktuell == 1)
                        {
                            pk.AufServerAktuell = 2;
                        }
                        // With automatic check time enabled, a time equal to the 1899-12-30 base
                        // date counts as "not set". It is then filled with the current date and
                        // with the current time placed on that base date.
                        if (DataService.GetQuestionOptionenById(pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
                        {
                            // Example: a check time of the base date at 00:00 matches; at 14:05:30
                            // local time it becomes the base date with 14:05:30, and the check
                            // date becomes today, both passed through ToUtc.
                            if (pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                            {
                                pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                                pk.Pruefuhrzeit = new DateTime(1899,12,30,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second).ToUtc();
                            }
                        }

                        // The check time and the status and upload flags are both written, since
                        // this path may have changed all of them.
                        Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkPruefuhrzeit(pk);
                        Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);
                        this.FireMessage(new ChecklistChangedMessage(this, pk.ID));
                    }
                }
                else
                {
                    //Value was already added and will be Updated
                    if (field.Model.PkZusatzfeld.Inhalt == field.Content)
                    {
                        //Inhalt did changed through Blur Actions
                        if (databaseService.GetPkZusatzfelder().Where(i => i.id == field.Model.PkZusatzfeld.id).FirstOrDefault().Inhalt != field.Content)
                        {
                            // Reached only when the stored text differs from Content. Only the
                            // state and upload flags are written below, not the check time.
                            databaseService.UpdateEntry(field.Model.PkZusatzfeld);
                            if (pk.Status == Constants.ChecklistStatusNotEdited) {
                                pk.Status = Constants.ChecklistStatusEdited;
                            }

                            if (pk.AufServerAktuell == 1) {
                                pk.AufServerAktuell = 2;
                            }

                            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);
                            this.FireMessage(new ChecklistChangedMessage(this, pk.ID));
                        }
                    }
                    else
                    {
                        // Content differs from the model row here, so the text is copied into the
                        // row before it is updated.
                        if (field.Content != field.Model.PkZusatzfeld.Inhalt)
                        {
                            field.Model.PkZusatzfeld.Inhalt = field.Content;
                            databaseService.UpdateEntry(field.Model.PkZusatzfeld);
                        }
                        else
                        {
                            if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5,0,1,19))
                                databaseService.DeleteEntry(field.Model.PkZusatzfeld);
                        }

                        // From here on, the checklist flags and check time are handled the same
                        // way as for a newly inserted field.
                        if (pk.Status == Constants.ChecklistStatusNotEdited) {
                            pk.Status = Constants.ChecklistStatusEdited;
                        }

                        if (pk.AufServerAktuell == 1) {
                            pk.AufServerAktuell = 2;
                        }
                        if (DataService.GetQuestionOptionenById(pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
                        {
                            if (pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                            {
                                pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                                pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                            }
                        }

                        Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkPruefuhrzeit(pk);
                        Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);
                        this.FireMessage(new ChecklistChangedMessage(this, pk.ID));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Identifies the branch (IdFi) and the checklist (IdPk) whose extra fields are loaded and
    /// saved.
    /// </summary>
    public class AdditionalFieldListViewModelParameters
    {
        public int IdFi { get; set; }
        public int IdPk { get; set; }
    }
}
