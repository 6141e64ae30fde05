/*
 * Turns one stored question result into caption and value strings for display, each caption looked
 * up with GetText and each value read from Model.Pl or its Pk. All value getters read Model on
 * each call, so the model must be loaded before a view binds them.
 */
using Tortenix.Core.Models;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using System;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Shows one past result; QuestionType must be set by the caller to pick the result format.
    /// </summary>
    public class HistoryViewModel : BaseTortenixViewModel<HistoryModel, object>
    {
        public string TestDateTitle => GetText("DetailsView_InspectionDateTime");

        public string TestDate => Utils.Extensions.ToDisplayString(Model.Pl.Pk.Pruefdatum);

        public string EvaluationResultTitle => GetText("HistoryView_EvaluationResult");

        public string EvaluationResult
        {
            get
            {
                string evaluationResult = string.Empty;
                // Comment questions have no score, so their result stays empty.
                if (QuestionType != FragenTyp.Kommentar)
                {
                    // Every non-comment type starts from the plain score; only count questions
                    // overwrite it below.
                    evaluationResult = Model.Pl.Bewertung.ToString();

                    if (QuestionType == FragenTyp.Zaehlung)
                    {
                        // Count questions show three counts joined by dashes in place of the
                        // score, for example 12-3-1.
                        evaluationResult = Model.Pl.Pruefungen.ToString() + "-" + Model.Pl.Marktfehler.ToString() + "-" + Model.Pl.Sonstige.ToString();
                    }
                }

                return evaluationResult;
            }
        }

        public string DiagnosisTitle => GetText("Question_Diagonsis01");

        public string Diagnosis => Model.Pl.Beanstandungen;

        public string ActionTitle => GetText("Question_Action01");

        public string Action => Model.Pl.Massnahme;

        public string AppointmentTitle => GetText("Question_Appointment");

        /// <summary>
        /// Formatted the same way as TestDate.
        /// </summary>
        public string Appointment => Utils.Extensions.ToDisplayString(Model.Pl.Termin);

        public string InspectorTitle => GetText("DetailsView_SelectedInspector");

        /// <summary>
        /// Reads through Pl, Pk and Rv, so a null link anywhere throws instead of giving an empty
        /// name.
        /// </summary>
        public string Inspector => Model.Pl.Pk.Rv.Bezeichnung;

        public string ResponsibleTitle => GetText("Question_Responsible");

        public string Responsible => Model.Pl.Verantwortlich;

        public string ChecklistNumberTitle => GetText("HistoryView_ChecklistNumber");

        public string ChecklistNumber => Model.Pl.Pk.IdServer.ToString();

        /// <summary>
        /// A plain auto-property without change notification, so setting it after binding does not
        /// refresh EvaluationResult.
        /// </summary>
        public FragenTyp QuestionType { get; set; }
    }
}
