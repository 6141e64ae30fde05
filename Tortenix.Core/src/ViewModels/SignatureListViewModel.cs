/*
 * Shows the signature entries of one record and writes edited texts back to the database. Prepare
 * stores the two ids and starts an asynchronous model load, and UpdateData copies the loaded items
 * into the bound ItemsSource. Saving compares each item's Content with the stored field. For each
 * changed field it updates that field, moves the record's Status and AufServerAktuell on, and
 * sends a ChecklistChangedMessage. The constructor subscribes to UpdateSignatureMessage, whose
 * handler applies the same record update and reloads the list. The subscription is dropped on
 * close and on back navigation.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Services.Interfaces;
using static Tortenix.Core.Utils.Enums;
using System;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// <para>ViewModel für die scrollbare Übersicht der Unterschriften.</para>
    /// </summary>
    public class SignatureListViewModel : BaseTortenixViewModel<SignatureListModel, SignatureListParameter>
    {

        /// <summary>
        /// Used only to close this view model on back navigation.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;

        private ObservableCollection<SignatureViewModel> itemsSource;
        private MvxCommand saveFieldsCommand;        
        /// <summary>
        /// Token from the constructor's subscription, needed to unsubscribe in OnClose and
        /// OnBackPressed.
        /// </summary>
        private MvxSubscriptionToken mvxUpdateSignatureToken;

        /// <summary>
        /// <para>NavigationBarTitle</para>
        /// </summary>
        public string NavigationBarTitle
        {
            get
            {
                return GetText("SignatureViewList_NavigationBarTitle");
            }
        }

        public ObservableCollection<SignatureViewModel> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                // Raised on every assignment, even when the same collection is set again.
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        /// <summary>
        /// <para>Command, that saves signature texts.</para>
        /// </summary>
        public ICommand SaveFieldsCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                saveFieldsCommand = saveFieldsCommand ?? new MvxCommand(OnSaveFields);
                return saveFieldsCommand;
            }
        }

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="navigationService"></param>
        public SignatureListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;

            // Messages are handled from construction on, but the handler reads parameter, so it
            // needs Prepare to have run first.
            mvxUpdateSignatureToken = this.Subscribe<UpdateSignatureMessage>(OnUpdateSignature);

        }

        public SignatureListParameter parameter { get; set; }

        /// <summary>
        /// <para>Erstellt das Model.</para>
        /// </summary>
        /// <param name="Parameter">Primary Key von PK und Formular-ID</param>
        public override void Prepare(SignatureListParameter Parameter)
        {
            // Kept for reloadModel, OnUpdateSignature and SaveDataToDb, which read IdPk or IdFi
            // from it.
            parameter = Parameter;

            SetCreateModelTask(DataService.CreateSignatureListModelAsync(parameter.IdPk, parameter.IdFi), true);
        }

        /// <summary>
        /// Repeats Prepare's load with the stored ids, so it needs Prepare to have set parameter.
        /// </summary>
        public void reloadModel(){
			SetCreateModelTask(DataService.CreateSignatureListModelAsync(parameter.IdPk, parameter.IdFi), true);
        }

        /// <summary>
        /// <para>Aktualisiert den Status und lädt das Model erneut.</para>
        /// </summary>
        /// <param name="message"></param>
        private void OnUpdateSignature(UpdateSignatureMessage message)
        {

            try
            {
                var service = Mvx.IoCProvider.Resolve<IDatabaseService>();
                var pk = service.GetPkById(parameter.IdPk);
                // Status 0 becomes 10 and AufServerAktuell 1 becomes 2, while other values are
                // kept. For example, Status 20 with AufServerAktuell 0 is written back unchanged.
                if (pk.Status == 0)
                {
					pk.Status = 10;
                }

                if (pk.AufServerAktuell == 1)
                {
					pk.AufServerAktuell = 2;
                }
				// The record is persisted first, then ChecklistChangedMessage is sent, then the
				// list is reloaded, in that order.
				Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);
				FireMessage(new ChecklistChangedMessage(this, pk.ID));
				reloadModel();
            }
            catch (Exception ex)
            {
                // Errors are stored in taskResult and reported through TaskResultHandling instead
                // of being rethrown to the messenger.
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex.Message);
                TaskResultHandling();
            }

        }

        /// <summary>
        /// <para>Saves the signatures. Only saves the data, if the text differs from the original text.</para>
        /// </summary>
        protected virtual void OnSaveFields()
        {
            // Without a loaded Model there are no items to compare, so the command does nothing.
            if (Model != null)
            {
                SaveDataToDb();
            }
        }

        /// <summary>
        /// <para>Saves the Data with the DatabaseService.</para>
        /// </summary>
		private void SaveDataToDb()
		{
			// The indicator is hidden after the try/catch, so it is also hidden when a step inside
			// the try throws and the error is handled.
			UserDialogs.Instance.ShowLoading();
			var service = Mvx.IoCProvider.Resolve<IDatabaseService>();

            // The record is read once before the loop, and this same object is updated for every
            // changed field.
            Pk pk = service.GetPkById(parameter.IdPk);


			try
            {
                //Und jetzt Saven.
                foreach (SignatureViewModel item in Model.ItemsSource)
                {
                    // Finds the stored copy of this field by id among all fields, so its Inhalt
                    // can be compared with the edited Content.
                    PKZusatzfelder storedField = service.GetPkZusatzfelder().Where((PKZusatzfelder i) => i.id == item.Model.pkZusatzfeld.id).FirstOrDefault();

                    // Only changed fields are written. For example, with two items where only one
                    // Content differs, there is one UpdateEntry, one record update and one
                    // message.
                    if (storedField.Inhalt != item.Content)
                    {
					    item.Model.pkZusatzfeld.Inhalt = item.Content;
                        service.UpdateEntry(item.Model.pkZusatzfeld);

						// Because pk is shared across the loop, the 0 to 10 and 1 to 2 steps
						// happen at most once. Later changed fields write the record back with the
						// same values.
						if (pk.Status == 0)
						{
							pk.Status = 10;
						}

						if (pk.AufServerAktuell == 1)
						{
							pk.AufServerAktuell = 2;
						}
						Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);

						// Sent once per changed field, not once per save.
						FireMessage(new ChecklistChangedMessage(this, pk.ID));


					}

				}
			}
			catch (Exception ex)
			{
				taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
				TaskResultHandling();
			}
			UserDialogs.Instance.HideLoading();
		}

        /// <summary>
        /// <para>Setzt die neuen Werte der Liste.</para>
        /// </summary>
        public override void UpdateData()
        {
            base.UpdateData();
            if (ItemsSource != null)
            {
                // The old collection is emptied before a new one replaces it, so views still bound
                // to the old instance see it cleared.
                ItemsSource.Clear();
            }
			// Needs Model to be loaded. The setter raises the change notification for ItemsSource.
			ItemsSource = new ObservableCollection<SignatureViewModel>(Model.ItemsSource);
        }

        /// <summary>
        /// <para>Unsubscrubed das MvxMessage.</para>
        /// </summary>
        public override void OnClose()
        {
            // Stops this closing view model from reacting to later signature messages.
            this.Unsubscribe<UpdateSignatureMessage>(mvxUpdateSignatureToken);
            base.OnClose();
        }

        protected override async void OnBackPressed()
        {
            // Unsubscribed before the view closes, as in OnClose.
            this.Unsubscribe<UpdateSignatureMessage>(mvxUpdateSignatureToken);
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }

    /// <summary>
    /// <para>Die Parameterklasse. Benötigt für die Inizialisierung des Views.</para>
    /// </summary>
    public class SignatureListParameter
    {

        /// <summary>
        /// <para>ID von PK aus Datenbank</para>
        /// </summary>
        public int IdPk { get; set; }

        /// <summary>
        /// <para>Die ID des Formulars</para>
        /// </summary>
        public int IdFi { get; set; }

     }
}
