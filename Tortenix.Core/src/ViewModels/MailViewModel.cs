/*
 * Backs a mail form for sending a stored PDF report: Prepare takes the report path, checklist
 * title and server id of a Pk, LoadData prefills recipients, subject and body from database
 * options and the current user, and SendMail posts the file as Base64 with the current user's
 * credentials through the sync service. Addresses picked in the audit-track list arrive as
 * AddMailToMessage and are appended to To, CC or BCC. The messenger subscription lives from
 * construction until OnClose.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using static Tortenix.Core.ViewModels.MailViewModel;
using static Tortenix.Core.ViewModels.ReportViewModel;

namespace Tortenix.Core.ViewModels
{
    public class MailViewModel : BaseTortenixViewModel<MailModel, MailParameters>
    {
        private string mailTo;
        public string MailTo
        {
            get => mailTo;
            set
            {
                // A null backing field always takes the value and raises; otherwise
                // PropertyChanged fires only when the text differs, so assigning the same address
                // twice notifies once. The other mail fields follow the same pattern.
                if (mailTo == null || !mailTo.Equals(value))
                {
                    mailTo = value;
                    RaisePropertyChanged(() => MailTo);
                }
            }
        }

        private string mailCC;
        public string MailCC
        {
            get => mailCC;
            set
            {
                if (mailCC == null || !mailCC.Equals(value))
                {
                    mailCC = value;
                    RaisePropertyChanged(() => MailCC);
                }
            }
        }

        private string mailBcc;
        public string MailBcc
        {
            get => mailBcc;
            set
            {
                if (mailBcc == null || !mailBcc.Equals(value))
                {
                    mailBcc = value;
                    RaisePropertyChanged(() => MailBcc);
                }
            }
        }

        private string mailSubject;
        public string MailSubject
        {
            get => mailSubject;
            set
            {
                if (mailSubject == null || !mailSubject.Equals(value))
                {
                    mailSubject = value;
                    RaisePropertyChanged(() => MailSubject);
                }
            }
        }

        private string mailBody;
        public string MailBody
        {
            get => mailBody;
            set
            {
                if (mailBody == null || !mailBody.Equals(value))
                {
                    mailBody = value;
                    RaisePropertyChanged(() => MailBody);
                }
            }
        }

        public string NavigationBarTitle => GetText("MailView_NavigationBarTitle");
        public string ToTitle => GetText("MailView_ToTitle");
        public string CcTitle => GetText("MailView_CcTitle");
        public string BccTitle => GetText("MailView_BccTitle");
        public string SubjectTitle => GetText("MailView_SubjectTitle");
        public string AttachementTitle => GetText("MailView_AttachementTitle");
        public string BodyTitle => GetText("MailView_BodyTitle");

        public string ReportLocalPath { get; private set; }
        public string ChecklistTitle { get; private set; }


        /// <summary>
        /// Both services are resolved from the MvvmCross container when the view model is created.
        /// </summary>
        private IDatabaseService DbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
        private ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Token kept so OnClose can remove the AddMailToMessage subscription.
        /// </summary>
        MvvmCross.Plugin.Messenger.MvxSubscriptionToken addAudittrackSubToken;
        public Pk myPk;

        /// <summary>
        /// Navigation payload: idPkServer selects the Pk row, pdfPath is the report file attached
        /// by SendMail, ChecklistTitle fills the subject when the state does not enable mail.
        /// </summary>
        public class MailParameters
        {
            public int idPkServer { get; set; }
            public string pdfPath { get; set; }
            public string ChecklistTitle { get; set; }
        }


        public MailViewModel(IMvxNavigationService navigationService) : base()
        {
            _navigationService = navigationService;
            addAudittrackSubToken = Subscribe<AddMailToMessage>(OnAddMailTo);
        }

        /// <summary>
        /// The path and title must be stored before LoadData, which reads both to build the
        /// subject.
        /// </summary>
        public override void Prepare(MailParameters parameter)
        {
            ReportLocalPath = parameter.pdfPath;
            ChecklistTitle = parameter.ChecklistTitle;
            LoadData(parameter.idPkServer);  
        }

        private void LoadData(int idPkServer)
        {
            myPk = DbManager.GetPkByIdServer(idPkServer);

            // Without a Pk the error is recorded in taskResult and every mail field stays unset.
            if (myPk == null)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, "", "");
                return;
            }

            // Both options are flags: WertInt 1 turns on the user as BCC and the appended
            // signature respectively.
            var userAsBccOption = DbManager.GetOptionenWebPos("PruefberichtEMailBenutzerAlsBcc", 3);
            var userSignatureOption = DbManager.GetOptionenWebPos("PruefberichtEMailSignaturAusBenutzerStamm", 3);
            
            var st = DbManager.GetStByState(myPk.Status);

            // The state row of the Pk status decides the content: with EMail set the form is
            // prefilled from the Fi address, options and user record, otherwise only a title-based
            // subject and a fixed body text are used.
            if (st.EMail)
            {
                var userAnm = DbManager.GetSyAnmById(sessionService.CurrentLocalUser.IDSyAnm);

                // MailTo is prefilled only when Zusatzinfo4 is neither null nor empty.
                if (myPk?.Fi?.Zusatzinfo4 != null)
                {
                    if (myPk?.Fi?.Zusatzinfo4 != string.Empty)
                        MailTo = myPk?.Fi?.Zusatzinfo4;
                }
                
                if(userAsBccOption.WertInt == 1 && userAnm.Email != null)
                    MailBcc = userAnm.Email;

                // For a file named X.pdf the subject is the localized prefix, a space and X.pdf.
                MailSubject = GetText("ReportView_Betreff") + " " + Path.GetFileName(ReportLocalPath);
                // The body is two localized paragraphs separated by a blank line, ending with the
                // Pk's Pruefdatum in display form and a period.
                MailBody = GetText("ReportView_BodyP1") + Environment.NewLine + Environment.NewLine + GetText("ReportView_BodyP2") + " "
                    + myPk.Pruefdatum.ToDisplayString() + ".";

                if (userSignatureOption.WertInt == 1)
                    MailBody += Environment.NewLine + Environment.NewLine + userAnm.Signatur;
            }
            else
            {
                MailSubject = ChecklistTitle;
                MailBody = GetText("ReportView_NavigationBarTitle");
            }
        }

        public async void SendMail()
        {
            // An empty recipient stops here with an alert, before the loading indicator is shown.
            if(MailTo == null || MailTo == string.Empty)
            {
                await UserDialogs.Instance.AlertAsync(GetText("MailView_ErrorNoAdress"));
                return;
            }

            UserDialogs.Instance.ShowLoading(GetText("MailView_Loading"));

            // The whole report file is read into memory and sent Base64-encoded inside the
            // request.
            var contentAsBytes = File.ReadAllBytes(ReportLocalPath);
            var attachment = Convert.ToBase64String(contentAsBytes);

            var request = new SendEMailRequest()
            {
                emailTo = MailTo,
                emailCC = MailCC,
                emailBCC = MailBcc,
                subject = MailSubject,
                body = MailBody,
                attachmentName = Path.GetFileName(ReportLocalPath),
                attachment = attachment,
                username = sessionService.CurrentLocalUser.Name,
                passwort = sessionService.CurrentLocalUser.Password
            };

            var response = await Mvx.IoCProvider.Resolve<ISyncManagerService>().SendEMail(request);
            UserDialogs.Instance.HideLoading();

            // When Success is set, a Result of "ok" shows the success text and any other Result is
            // shown as it came; an unsuccessful response shows a generic error.
            if (response.Success)
            {
                if(response.Result == "ok")
                {
                    await UserDialogs.Instance.AlertAsync(GetText("MailView_SucessTitle"));
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(response.Result);
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(GetText("MailView_Error1"));
            }
        }

        /// <summary>
        /// Opens the audit-track list carrying which field was requested; OnAddMailTo later reads
        /// the same UserReturnType from incoming AddMailToMessage messages.
        /// </summary>
        public async void OnGetMailAdress(UserReturnType returnType)
        {
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<AuditTrackListViewModel, AuditTrackListViewModel.AudittrackListParameters>(
                new AuditTrackListViewModel.AudittrackListParameters()
                {
                    _userReturnType = returnType
                });
        }

        /// <summary>
        /// Appends the address to the field named by UsrReturnType, separated by "; ": MailTo "A"
        /// plus address "B" becomes "A; B". Other return types are ignored.
        /// </summary>
        private void OnAddMailTo(AddMailToMessage message)
        {
            if (message.UsrReturnType == UserReturnType.To)
            {
                if (MailTo == null || MailTo == string.Empty)
                    MailTo = message.ItemAudittrack.Email;
                else
                    MailTo += "; " + message.ItemAudittrack.Email;
            }
            else if (message.UsrReturnType == UserReturnType.CC)
            {
                if (MailCC == null || MailCC == string.Empty)
                    MailCC = message.ItemAudittrack.Email;
                else
                    MailCC += "; " + message.ItemAudittrack.Email;
            }
            else if (message.UsrReturnType == UserReturnType.BCC)
            {
                if (MailBcc == null || MailBcc == string.Empty)
                    MailBcc = message.ItemAudittrack.Email;
                else
                    MailBcc += "; " + message.ItemAudittrack.Email;
            }
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();

            await _navigationService.Close(this);
        }  

        /// <summary>
        /// Unsubscribes before the base close so no more address messages reach this instance.
        /// </summary>
        public override void OnClose()
        {
            Unsubscribe<AddMailToMessage>(addAudittrackSubToken);
            base.OnClose();
        }
    }
}
