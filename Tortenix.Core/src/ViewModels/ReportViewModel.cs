/*
 * Holds the parameters of a generated report, the web URL, local PDF path, checklist title and
 * server id, and exposes localized texts for its view; OpenMail forwards the path, title and id to
 * MailViewModel, which prefills and sends the mail.
 */
using System;
using MvvmCross.ViewModels;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using static Tortenix.Core.ViewModels.MailViewModel;
using static Tortenix.Core.ViewModels.ReportViewModel;

namespace Tortenix.Core.ViewModels
{
    public class ReportViewModel : BaseTortenixViewModel<ReportModel, ReportViewModelParameters>
    {
        public string NavigationBarTitle => GetText("ReportView_NavigationBarTitle");
        public string ReportViewBodyP1 => GetText("ReportView_BodyP1");
        public string ReportViewBodyP2 => GetText("ReportView_BodyP2");
        public string ReportViewErrorText => GetText("ReportView_Error");
        public string BetreffText => GetText("ReportView_Betreff");

        public string ReportWebUrl { get; private set; }
        public string ReportLocalPath { get; private set; }
        public string ChecklistTitle { get; private set; }
        public int IdServer { get; private set; }

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;
        public ReportViewModel(MvvmCross.Navigation.IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            // The loading caption is set in the constructor, before Prepare runs.
            LoadingCaption = GetText("ReportVIew_Loading");
        }

        public override void Prepare(ReportViewModelParameters parameter)
        {
            ReportWebUrl = parameter.ReportWebUrl;
            ReportLocalPath = parameter.ReportLocalPath;
            ChecklistTitle = parameter.ChecklistTitle;
            IdServer = parameter.IdServer;
        }

        /// <summary>
        /// IdServer becomes idPkServer, the key MailViewModel uses to look up the Pk.
        /// </summary>
        public async void OpenMail()
        {
             await _navigationService.Navigate<MailViewModel, MailParameters>(new MailParameters()
            {
                 idPkServer = IdServer,
                 pdfPath = ReportLocalPath,
                 ChecklistTitle = ChecklistTitle
            });
        }

        /// <summary>
        /// Runs the base handling, then closes this view model through the injected navigation
        /// service.
        /// </summary>
        protected override async void OnBackPressed()
        {
            base.OnBackPressed();

            await _navigationService.Close(this);
        }  
    }

    /// <summary>
    /// Navigation payload filled by the caller and copied field by field in Prepare.
    /// </summary>
    public class ReportViewModelParameters
    {
        public string ReportWebUrl { get; set; }
        public string ReportLocalPath { get; set; }
        public string ChecklistTitle { get; set; }
        public int IdServer { get; set; }
    }
}
