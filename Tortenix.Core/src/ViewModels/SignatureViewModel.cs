/*
 * Edits one signature entry through the bound properties Label, Content and Blob, which read from
 * and write to the Model. Prepare takes the model from a SignatureParameter. Pressing the
 * signature button opens another instance of this view model with the same model reference. Saving
 * writes the model's pkZusatzfeld to the database and sends an UpdateSignatureMessage, which the
 * list view model handles by updating the record state and reloading.
 */
using MvvmCross.ViewModels;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Tortenix.Core.ViewModels
{
	/// <summary>
	/// <para>ViewModel für den FreehandDrawView.</para>
	/// </summary>
	public class SignatureViewModel : BaseTortenixViewModel <SignatureModel, SignatureParameter>
	{
        /// <summary>
        /// Each getter overwrites its backing field with the Model's current value, so a setter
        /// compares against the last value read or written.
        /// </summary>
        private string label;
        private string content;
        private byte[] blob;

		private MvxCommand signatureButtonPressed;
		private MvxCommand saveSignature;
       
        /// <summary>
        /// <para>NavigationBarTitle</para>
        /// </summary>
        public string NavigationBarTitle
        {
            get
            {
                return GetText("SignatureView_NavigationBarTitle");
            }
        }

        /// <summary>
        /// <para>SaveDialogTitle</para>
        /// </summary>
        public string SaveDialogTitle
        {
            get
            {
                return GetText("SignatureView_Saved");
            }
        }

      /// <summary>
      /// CaptionText
      /// </summary>
      public string CaptionText
      {
          get
          {
              return GetText("SignatureView_CaptionLine");
          }
      }

		public string ClearLabelText
		{
			get
			{
				return GetText("SignatureView_Delete");
			}
		}

        //Binding Propertys

        public string Label
        {
            get
            {
                // Read from Model on every access, and empty when no Model is set.
                label = "";
                if (Model != null)
                {
	                label = Model.Label;
                }
                return label;
            }

            set
            {
				// No notification is raised for an unchanged value. A null backing field always
				// counts as a change.
				if (label == null || !label.Equals(value))
				{
					label = value;
					if (Model != null)
					{
						Model.Label = label;
					}
					RaisePropertyChanged(() => Label);
				}

            }
        }

        public string Content
        {
            get
            {
                // Empty when no Model is set; otherwise the Model's value replaces the field on
                // every read.
                content = "";
                if (Model != null)
                {
	                content = Model.Content;
                }

                return content;
            }

            set
            {
				if (content == null || !content.Equals(value))
				{
					content = value;
					if (Model != null)
					{
						Model.Content = content;
					}
					RaisePropertyChanged(() => Content);
				}
            }
        }

        public byte[] Blob
        {
            get
            {
                // null when no Model is set.
                blob = null;
                if (Model != null)
                {
	                blob = Model.Blob;
                }
                return blob;
            }

            set
            {
				// Equals on byte[] compares references, so a different array instance counts as a
				// change even with identical bytes, while the same instance raises nothing.
				if (blob == null || !blob.Equals(value))
				{
					blob = value;
					if (Model != null)
					{
						Model.Blob = blob;
					}
					RaisePropertyChanged(() => Blob);
				}
            }
        }

        /// <summary>
        /// <para> Command to open signature view </para>
        /// </summary>
        public ICommand SignatureButtonPressed
        {
            get
            {
                // Created once and reused for later bindings.
                signatureButtonPressed = signatureButtonPressed ?? new MvxCommand(OnSignatureButtonPressed);
                return signatureButtonPressed;
            }
        }

		/// <summary>
		/// <para> Command to save the signature </para>
		/// </summary>
		public ICommand SaveSignature
		{
			get
			{
				saveSignature = saveSignature ?? new MvxCommand(OnSaveSignature);
				return saveSignature;
			}
		}

		/// <summary>
		/// <para>Constructor for creating SignatureViewModel.</para>
		/// </summary>
		public SignatureViewModel(){}


		/// <summary>
		/// <para>Creates data.</para>
		/// </summary>
		/// <param name="parameter"> Parameter holding the selected model</param>
		public override void Prepare (SignatureParameter parameter)
		{
			// A null parameter leaves Model unset, so the properties return empty or null values.
			if (parameter != null)
			{
				Model = parameter.SelectedModel;
			}
		}

		/// <summary>
		/// <para>Navigates to the signature view.</para>
		/// </summary>
		private void OnSignatureButtonPressed()
		{
            // The new instance receives this Model reference in its SignatureParameter, and its
            // Prepare assigns it as its own Model.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<SignatureViewModel, SignatureParameter>(new SignatureParameter { SelectedModel = Model}); 
		}

		/// <summary>
		/// <para>Saves the signature and fires the message to finish the action.</para>
		/// </summary>
		private void OnSaveSignature()
		{
			try
			{
				// Only pkZusatzfeld is written. If UpdateEntry throws, no message is sent and the
				// error goes to taskResult.
				Mvx.IoCProvider.Resolve<Tortenix.Core.Services.Interfaces.IDatabaseService>().UpdateEntry(Model.pkZusatzfeld);
				// SignatureListViewModel handles this message by updating its record's state and
				// reloading its items.
				FireMessage(new UpdateSignatureMessage(this, this));
			}
			catch (System.Exception ex)
			{
				taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
				TaskResultHandling();
			}
		}

		/// <summary>
		/// <para>Setzt die aktuellen Werte.</para>
		/// </summary>
		public override void UpdateData()
		{
			// Needs Model to be set. Assigning the Model's own values through the setters raises
			// change notifications where the backing fields differ, for example when they are
			// still null on first load.
			Label = Model.Label;
			Content = Model.Content;
			Blob = Model.Blob; 
			base.UpdateData();
		}

		/// <summary>
		/// <para>Schließt die Ansicht.</para>
		/// </summary>
		protected override async void OnBackPressed()
		{
			// This view model holds no subscription, so back navigation only closes the view.
			base.OnBackPressed();
			await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
		}
}

	/// <summary>
	/// <para>Die Parameterklasse. Benötigt für die Inizialisierung des Views.</para>
	/// </summary>
	public class SignatureParameter
	{

        public SignatureParameter() {
        }

        public SignatureParameter(SignatureModel selectedModel, int listIndex, int idPkZusatzfeld) {
            SelectedModel = selectedModel;
            IdPkZusatzfeld = idPkZusatzfeld;
        }

        /// <summary>
        /// Assigned as Model in Prepare when the parameter is not null.
        /// </summary>
        public SignatureModel SelectedModel { get; set; }

        /// <summary>
        /// <para>id des pk zusatzfeldes.</para>
        /// </summary>
        public int IdPkZusatzfeld { get; set; }
	}


}
