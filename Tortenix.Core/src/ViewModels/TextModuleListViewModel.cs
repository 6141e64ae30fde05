/*
 * Shows the text modules for one question and sends the chosen ones back by message. Prepare
 * starts the model load by question id and keeps the close-after-pick flag. UpdateData sorts the
 * modules by Bewertung, then by PositionTB. When the flag is set, a tap sends that one module and
 * closes the page. Otherwise the user ticks modules, and the back press sends all ticked modules
 * in one message.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Tortenix.Core.ViewModels
{
    public class TextModuleListViewModel : BaseTortenixViewModel<TextModuleListModel, TextModuleParameters>
    {
        private MvxCommand<TextModuleViewModel> itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                // Created on first read, so every binding read gets the same instance.
                itemClicked = itemClicked ?? new MvxCommand<TextModuleViewModel>(OnItemClicked);
                return itemClicked;
            }
        }

        public string NavigationBarTitle => GetText("TextModulesView_NavigationBarTitle");
        /// <summary>
        /// Uses the first entry of the question's text list; a question without one has no title.
        /// </summary>
        public string QuestionTitle => Model.Fr.Fr_Bez?.Count > 0 ? Model.Fr.Fr_Bez[0].Langtext : "";
        public List<TextModuleViewModel> TextModules { get; set; }

        /// <summary>
        /// Set in Prepare from the parameter. It decides between single-tap pick and multi-select.
        /// </summary>
        private bool _TextbausteineNachAuswahlSchliessen;

        public bool IsCheckboxVisible
        {
            get
            {
                // The getter returns the inverse of the close-after-pick flag from the parameter,
                // not the field the setter writes.
                return !_TextbausteineNachAuswahlSchliessen;
            }
            set
            {
                if (isCheckboxVisible != value)
                {
                    isCheckboxVisible = value;
                    RaisePropertyChanged(() => IsCheckboxVisible);
                }

            }
        }

        private bool isCheckboxVisible; 

        private readonly IMvxNavigationService _navigationService;

        public TextModuleListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(TextModuleParameters parameter)
        {
            LoadingCaption = GetText("TextModulesView_Loading");
            // The flag is passed to the model load as well as stored locally, so the rows can read
            // it from their own model.
            SetCreateModelTask(DataService.CreateTextModuleListModelAsync(parameter.IdFr, parameter.bTextbausteineNachAuswahlSchliessen), true);
            _TextbausteineNachAuswahlSchliessen = parameter.bTextbausteineNachAuswahlSchliessen;
        }
        public override void UpdateData()
        {
            // Bewertung 1 with PositionTB 5 comes before Bewertung 2 with PositionTB 1. Equal
            // Bewertung values are ordered by PositionTB.
            TextModules = Model.TextModules.OrderBy(textModule => textModule.Model.Tb.Bewertung).ThenBy(textModule => textModule.Model.Tb.PositionTB).ToList();
            base.UpdateData();
        }

        protected override async void OnBackPressed()
        {
            List<TextModuleViewModel> list = new List<TextModuleViewModel>();
            // Depends on UpdateData having set TextModules; it is still null before that.
            foreach (TextModuleViewModel viewModelCheck in TextModules)
            {
                if (viewModelCheck.IsSelected)
                {
                    list.Add(viewModelCheck);
                }
            }

            // With nothing ticked, no message is sent and the page just closes.
            if (list.Count > 0)
            {
                FireMessage(new AddTextModuleMessage(this, list));
            }

            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        private async void OnItemClicked(TextModuleViewModel vmTextModel)
        {
            // In multi-select mode a tap does nothing here; the choice is collected through
            // IsSelected on back press.
            if (_TextbausteineNachAuswahlSchliessen)
            {
                List<TextModuleViewModel> list = new List<TextModuleViewModel>();

                list.Add(vmTextModel);

                if (list.Count > 0)
                {
                    // The message carries only the tapped module.
                    FireMessage(new AddTextModuleMessage(this, list));
                }

                base.OnBackPressed();
                await _navigationService.Close(this);
            }
        }
    }
}
