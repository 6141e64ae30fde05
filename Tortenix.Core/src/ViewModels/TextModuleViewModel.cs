/*
 * Wraps one text module for a list row. IsSelected holds the tick state that the list's back
 * handler collects. The display texts read the model's rating and the first entry of TB_Bez.
 */
using MvvmCross.Commands;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using System;

namespace Tortenix.Core.ViewModels
{
    public class TextModuleViewModel : BaseTortenixViewModel<TextModuleModel, object>
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public string Evaluation => Model.Tb.Bewertung.ToString();

        /// <summary>
        /// Reading index 0 needs at least one TB_Bez entry, unlike QuestionTitle in the list, which
        /// checks Count first.
        /// </summary>
        public string Diagonis => Model.Tb.TB_Bez[0].StFeststellung;

        /// <summary>
        /// Has the same need for a first TB_Bez entry as Diagonis.
        /// </summary>
        public string Action => Model.Tb.TB_Bez[0].StMassnahme;

        private bool isCheckboxVisible;
        public bool IsCheckboxVisible
        {
            // Reads the inverse of the close-after-pick flag from the model; the setter only raises a
            // notification.
            get { return !Model.TextbausteineNachAuswahlSchliessen; }
            set
            {
                if (isCheckboxVisible != value)
                {
                    isCheckboxVisible = value;
                    RaisePropertyChanged(() => IsCheckboxVisible);
                }
            }
        }
    }
}
