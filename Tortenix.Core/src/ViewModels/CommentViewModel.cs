/*
 * Lets the user edit the free-text comment of one checklist record (Pk), which is loaded by ID.
 * Prepare decides once whether the stored comment is HTML and starts model creation. UpdateData
 * then either keeps the stored text or replaces it in the model with a localized message. Going
 * back saves only in the plain-text case, so that message never reaches the database. SaveData
 * writes only when the text differs from the stored record, and then announces the change by
 * record ID.
 */
using System;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;

namespace Tortenix.Core.ViewModels
{
    public class CommentViewModel : BaseTortenixViewModel<CommentModel, CommentViewModel.CommentParameters>
    {
        public class CommentParameters
        {
            public int idPk { get; set; }
        }

        /// <summary>
        /// Set in Prepare as the negation of the HTML check, and read by UpdateData and
        /// OnBackPressed. True means the comment may be edited and saved.
        /// </summary>
        private bool _isKlartext_HtmlKommentar;
        private readonly IMvxNavigationService _navigationService;

        public string NavigationBarTitle => GetText("CommentView_NavigationBarTitle");

        public string CommentViewErrorText => GetText("CommentView_HtmlMessage");

        public string HtmlKommentar
        {
            get
            {
                return this.Model.Pk.HtmlKommentar ?? "";
            }
            set
            {
                // A null stored comment always counts as changed, so assigning any value to it
                // writes that value and raises the notification.
                if (this.Model.Pk.HtmlKommentar == null || !this.Model.Pk.HtmlKommentar.Equals(value))
                {
                    this.Model.Pk.HtmlKommentar = value;
                    this.RaisePropertyChanged(() => this.HtmlKommentar);
                }
            }
        }

        public bool IsKlartext_HtmlKommentar
        {
            get { return _isKlartext_HtmlKommentar; }
            set { _isKlartext_HtmlKommentar = value; }
        }


        public CommentViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(CommentParameters parameter)
        {
            // Computed from the record ID alone, before the model creation task is started.
            IsKlartext_HtmlKommentar = !DataService.CheckIsHtml_HtmlKommentar(parameter.idPk);
            SetCreateModelTask(DataService.CreateCommentModelAsync(parameter.idPk), true);
        }

        public override void UpdateData()
        {
            if (IsKlartext_HtmlKommentar) {
                HtmlKommentar = Model.Pk.HtmlKommentar;
            }
            else {
                // The model's comment is overwritten with the message text. This is why
                // OnBackPressed skips SaveData in the HTML case.
                HtmlKommentar = CommentViewErrorText;
            }

            base.UpdateData();
        }

        protected override async void OnBackPressed()
        {
            if (IsKlartext_HtmlKommentar)
                SaveData();
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        public override void SaveData()
        {
            Pk DBpk = Mvx.IoCProvider.Resolve<IDatabaseService>().GetPkById(Model.Pk.ID);
            // The comparison happens before normalization. A text that differs from the database
            // only by spaces before line breaks or at its ends is therefore still saved, in
            // trimmed form.
            if (Model.Pk.HtmlKommentar == DBpk.HtmlKommentar)
                return;
            // Drops one space directly before each line break and trims both ends. For example,
            // "Leak \nfixed " becomes "Leak\nfixed".
            Model.Pk.HtmlKommentar = Model.Pk.HtmlKommentar.Replace(" \n", "\n").Trim();

            if (Model.Pk.Status == Constants.ChecklistStatusNotEdited) {
                Model.Pk.Status = Constants.ChecklistStatusEdited;
            }

            // Only the value 1 is moved to 2; any other value is left unchanged.
            if (Model.Pk.AufServerAktuell == 1)
            {
                Model.Pk.AufServerAktuell = 2;
            }
            
            if (DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
            {
                // When the stored time still equals the fixed base date at midnight after ToUtc,
                // both fields are stamped. The date gets today, and the time gets the current
                // hour, minute and second on that same base date.
                if (Model.Pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                {
                    Model.Pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                    Model.Pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                }
            }
            // Both the write and the message happen only when the text changed, because the early
            // return above skips them.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdateEntry(Model.Pk);
            this.FireMessage(new ChecklistChangedMessage(this, this.Model.Pk.ID));
        }
    }
}
