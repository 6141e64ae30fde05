/*
 * Turns the number typed for an evaluation question into a stored score. The input is looked up in
 * the question's rating system (Model.Pk.Bk.Bl), and the result sets Pl.Bewertung, the dynamic
 * risk factor and a display text such as "score% = label". SetEvaluationInput works the other way
 * when data loads: it turns the stored score back into input text. On next, update, text-module
 * insertion and leaving, StandardATBearbeiterUndPrüfterminZuordnen runs before
 * SetEvaluationResult. It compares the new score with the Pl.Bewertung still stored, and from that
 * it assigns or clears the default audit-track agent and due date. A missing rating system is
 * reported through the task result that each computation opens with GenerateNewTaskResult and
 * closes with TaskResultHandling.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using MvvmCross;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Auswerfung = Eingabeanforderung + Bewertung
    /// z.B.: &lt; 5 (Eingabeanforderung) = 0.1% (Bewertung) 
    /// </summary>
    public class EvaluationQuestionViewModel : BaseQuestionViewModel
    {
        /// <summary>
        /// Raw text the user entered; it is the lookup key into the rating list, not the score
        /// itself.
        /// </summary>
        private string evaluationInput;
        /// <summary>
        /// Display text built by SetEvaluationResult: the score, a percent sign and, when the
        /// matched entry has one, its first label.
        /// </summary>
        private string evaluationResult;

        public string EvaluationInput
        {
            get
            {
                return evaluationInput;
            }

            // Any value other than the empty string, including null, clears NotTestable; clearing
            // the input never sets it back.
            set
            {
                if ((this.evaluationInput == null || !this.evaluationInput.Equals(value)))
                {
                    this.evaluationInput = value;
                    RaisePropertyChanged(() => EvaluationInput);

                    if (value != "")
                    {
                        this.NotTestable = false;
                    }
                }
            }
        }

        public string EvaluationResult
        {
            get
            {
                return evaluationResult;
            }

            set
            {
                if ((this.evaluationResult == null || !this.evaluationResult.Equals(value)))
                {
                    this.evaluationResult = value;
                    RaisePropertyChanged(() => EvaluationResult);
                }
            }
        }

        /// <summary>
        /// Caption from the text resources with ": " appended, so the view can place the result
        /// directly after it.
        /// </summary>
        public string EvaluationTitle
        {
            get
            {
                return GetText("Question_Evaluation") + ": ";
            }
        }

        /// <summary>
        /// Resets Pl to not performed with score 0 and no findings and clears the display.
        /// UpdateData then derives an empty input, because Durchgefuehrt is now false, and the row
        /// is persisted.
        /// </summary>
        public override void onNotTestable()
        {
            this.Model.Pl.Durchgefuehrt = false;
            this.Model.Pl.Bewertung = 0;
            this.Model.Pl.Beanstandungen = "";
            this.SetEvaluationResult(string.Empty);
            this.UpdateData();
            this.SaveDataToDb();
        }

        /// <summary>
        /// Load direction: the input is first rebuilt from the stored score, and then the result is
        /// recomputed from that input so both texts agree with Pl.
        /// </summary>
        public override void UpdateData()
        {
            this.SetEvaluationInput();
            this.SetEvaluationResult(evaluationInput);
            base.UpdateData();
        }

        /// <summary>
        /// The audit-track step must run before SetEvaluationResult, because it decides by
        /// comparing against the not yet overwritten Pl.Bewertung.
        /// </summary>
        protected override void OnNextClicked()
        {
            this.StandardATBearbeiterUndPrüfterminZuordnen();
            this.SetEvaluationResult(this.evaluationInput);
            base.OnNextClicked();
        }

        /// <summary>
        /// Same ordering as OnNextClicked; nothing happens while no model is attached.
        /// </summary>
        protected override void OnUpdate()
        {
            if (this.Model != null)
            {
                this.StandardATBearbeiterUndPrüfterminZuordnen();
                this.SetEvaluationResult(this.evaluationInput);
                base.OnUpdate();
            }
        }

        /// <summary>
        /// Maps the input to a score. Empty means not performed with score 0. A number is first
        /// matched on Bl.Bewertung, then on Bl.Note1, and otherwise stored as the score itself.
        /// Example: for input "5" and an entry with Bewertung 5 and Note1 0.1, Bewertung becomes
        /// 0.1 and the result reads "0.1%" plus the label.
        /// </summary>
        private void SetEvaluationResult(string input)
        {
            float evaluation;
            // Opens the task result that the SetError call below writes to and that
            // TaskResultHandling at the end processes.
            this.GenerateNewTaskResult<bool>();
            string bezeichnung = "";
            // A null input does not match here; it takes the else branch, fails float.TryParse and
            // ends with an empty result.
            if (input == "" || input == string.Empty)
            {
                this.Model.Pl.Durchgefuehrt = false;
                this.Model.Pl.Bewertung = 0;
                this.EvaluationResult = "";
            }
            else
            {
                if (float.TryParse(input, out evaluation))
                {
                    if (this.Model.Pk.Bk == null)
                    {
                        // The error is raised on the main thread; the score stays unchanged and
                        // only the display is cleared.
                        this.InvokeOnMainThread(() =>
                        {
                            this.taskResult.SetError(ErrorCode.OTHER_ERROR, CaptionsManager.Instance.GetErrorMessage(ErrorCode.BEWERTUNGSYSTEM_NULL), string.Empty);
                        });
                        this.EvaluationResult = "";
                    }
                    else
                    {
                        // Exact float comparison; Find returns the first entry whose input key
                        // equals the parsed number.
                        Bl item = this.Model.Pk.Bk.Bl.Find((Bl entry) => entry.Bewertung == evaluation);

                        if (item != null)
                        {
                            this.Model.Pl.Bewertung = item.Note1;
                            this.Model.Pl.DynamischerRisikofaktor = item.DynamischerRisikofaktor;
                            if (item.BL_Bez != null && item.BL_Bez.Count > 0)
                            {
                                bezeichnung = " = " + item.BL_Bez[0].Bezeichnung;
                            }
                        }
                        else
                        {
                            // Second try treats the input as a score already, so typing a Note1
                            // value directly still finds its entry and label.
                            item = this.Model.Pk.Bk.Bl.Find((Bl entry) => entry.Note1 == evaluation);

                            if (item != null)
                            {
                                this.Model.Pl.Bewertung = item.Note1;
                                this.Model.Pl.DynamischerRisikofaktor = item.DynamischerRisikofaktor;
                                if (item.BL_Bez != null && item.BL_Bez.Count > 0)
                                {
                                    bezeichnung = " = " + item.BL_Bez[0].Bezeichnung;
                                }
                            }
                            else
                            {
                                // No entry matches: the raw number becomes the score, while the
                                // risk factor and the label are left as they were.
                                this.Model.Pl.Bewertung = evaluation;
                            }

                        }

                        // Formatted with the current culture, so the decimal separator follows the
                        // device settings.
                        this.EvaluationResult = this.Model.Pl.Bewertung.ToString() + "%" + bezeichnung;
                    }
                }
                else
                {
                    this.EvaluationResult = "";
                }

                // Any non-empty input marks the item performed, even one that did not parse,
                // unless the item is marked Entfaellt.
                if (!this.Model.Pl.Entfaellt)
                {
                    this.Model.Pl.Durchgefuehrt = true;
                }
            }

            this.TaskResultHandling();
        }

        /// <summary>
        /// StandardAT von Kategorie wird Audittracker zugewiesen, wenn Frage beantwortet und Bewertung unter Kateogire AutomATUnterErfüllung ist ...
        /// </summary>
        private void StandardATBearbeiterUndPrüfterminZuordnen()
        {
            float evaluation;

            // Nothing to assign or clear while the question is both empty and not performed.
            if (evaluationInput == "" && !this.Model.Pl.Durchgefuehrt)
            {
                return;
            }

            Bl blResult = null;

            // Input was emptied on a performed item: when the licence and options allow it and the
            // category has a threshold, the agent and due date are reset to their defaults.
            if (evaluationInput == "")
            {
                // Audit-track assignment needs the licence flag ZModul17JN and both
                // Options.PlTermin and Options.AuditTrack; if any one is off, nothing changes.
                if (!Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyLizByProgramm("Tortenix 4").ZModul17JN || !Options.PlTermin || !Options.AuditTrack)
                {
                    return;
                }

                Ck ck = Mvx.IoCProvider.Resolve<IDatabaseService>().getCkbyBezeichnung(this.Model.Pk.CKBezeichnung);

                if (ck == null)
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("CK = null EvaluationQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen()", "CK = null EvaluationQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen() CKBezeichnung " + this.Model.Pk.CKBezeichnung);
                    return;
                }

                if (ck.AutomATUnterErfuellung == null)
                {
                    return;
                }

                this.Model.Pl.IDAuditTrackBearbeiter = 0;
                this.SelectedAuditTrackAgent = "";
                this.AppointmentValue = Constants.DefaultAppointmentDateTime;
                this.Model.Pl.Termin = Constants.DefaultAppointmentDateTime;
                this.Appointment = "";

                return;
            }

            // Without a rating system or with non-numeric input the method leaves everything
            // unchanged. The input is mapped through Bewertung to Note1; unlike
            // SetEvaluationResult there is no Note1 fallback, so an unmatched number is compared
            // as it is.
            if (this.Model.Pk.Bk != null && float.TryParse(this.evaluationInput, out evaluation))
            {
                blResult = this.Model.Pk.Bk.Bl.Find((Bl entry) => entry.Bewertung == evaluation);

                if (blResult != null)
                {
                    evaluation = blResult.Note1;
                }
            }
            else
            {
                return;
            }

            // Acts only when the score would change. The second clause covers a first entry of
            // "0": the stored score is already 0, but the display does not yet start with "0", so
            // the assignment still runs.
            if (evaluation != this.Model.Pl.Bewertung || (evaluationInput == "0" && evaluation == 0 && this.Model.Pl.Bewertung == 0 && !this.evaluationResult.StartsWith("0")))
            {
                if (!Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyLizByProgramm("Tortenix 4").ZModul17JN || !Options.PlTermin || !Options.AuditTrack)
                {
                    return;
                }

                Ck ck = Mvx.IoCProvider.Resolve<IDatabaseService>().getCkbyBezeichnung(this.Model.Pk.CKBezeichnung);

                if (ck == null)
                {
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("CK = null EvaluationQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen()", "CK = null EvaluationQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen() CKBezeichnung " + this.Model.Pk.CKBezeichnung);
                    return;
                }

                if (ck.AutomATUnterErfuellung == null)
                {
                    return;
                }

                //StandardatBearbeiter wird nur gesetzt wenn die bewertung untern der Setettingvorgabe ist
                if (ck.AutomATUnterErfuellung.Value > Convert.ToDecimal(evaluation))
                {
                    // Takes the Anrede of the SyAnm whose ID equals the default agent id; the loop
                    // does not break, so the last match wins.
                    for (int index = 0; this.Model.AuditTrackers != null && index < this.Model.AuditTrackers.Count; index++)
                    {
                        if (this.Model.AuditTrackers[index] is SyAnm item && item.ID == this.Model.Pl.StandardIDATBearbeiter)
                        {
                            this.SelectedAuditTrackAgent = item.Anrede;
                        }
                    }

                    // Example: with threshold 80 and score 50 the default agent is assigned and
                    // the due date is today plus StandardATTage days; with score 90 the else
                    // branch clears both.
                    this.Model.Pl.IDAuditTrackBearbeiter = this.Model.Pl.StandardIDATBearbeiter;
                    var now = DateTime.Now;
                    this.Model.Pl.Termin = now.AddDays(this.Model.Pl.StandardATTage);
                    this.Appointment = this.Model.Pl.Termin.Date.ToDisplayString();
                }
                else
                {
                    this.Model.Pl.IDAuditTrackBearbeiter = 0;
                    this.SelectedAuditTrackAgent = "";
                    this.AppointmentValue = Constants.DefaultAppointmentDateTime;
                    this.Model.Pl.Termin = Constants.DefaultAppointmentDateTime;
                    this.Appointment = "";
                }
            }
        }

        private void SetEvaluationInput()
        {
            // Pairs with TaskResultHandling at the end, like SetEvaluationResult.
            this.GenerateNewTaskResult<bool>();

            // Not performed shows an empty field; with no rating system the error is reported and
            // the input is left as it was.
            if (!this.Model.Pl.Durchgefuehrt)
            {
                this.EvaluationInput = "";
            }
            else if (this.Model.Pk.Bk == null)
            {
                this.InvokeOnMainThread(() =>
                {
                    this.taskResult.SetError(ErrorCode.OTHER_ERROR, CaptionsManager.Instance.GetErrorMessage(ErrorCode.BEWERTUNGSYSTEM_NULL), string.Empty);
                });
                this.EvaluationResult = "";
            }
            else
            {
                // Reverse lookup: finds the entry whose Note1 equals the stored score and shows
                // that entry's input key; without a match the score itself is shown.
                Bl item = this.Model.Pk.Bk.Bl.Find((Bl entry) => entry.Note1 == this.Model.Pl.Bewertung);

                if (item != null)
                {
                    this.EvaluationInput = item.Bewertung.ToString() ?? "";
                }
                else
                {
                    this.EvaluationInput = this.Model.Pl.Bewertung.ToString() ?? "";
                }
            }

            this.TaskResultHandling();
        }

        /// <summary>
        /// The first text module's Evaluation fills the input only when the field is still empty,
        /// and marks the item performed. It then runs the usual audit-track and result steps and
        /// calls base.OnUpdate directly, so the override does not repeat them. A null or empty list
        /// does nothing.
        /// </summary>
        public override void AddTextModules(List<TextModuleViewModel> textModules)
        {
            if (textModules != null)
            {
                if (textModules.Count > 0)
                {
                    if (string.IsNullOrEmpty(this.EvaluationInput))
                    {
                        this.EvaluationInput = textModules[0].Evaluation;
                        Model.Pl.Durchgefuehrt = true;
                        this.StandardATBearbeiterUndPrüfterminZuordnen();
                        this.SetEvaluationResult(EvaluationInput);
                        base.OnUpdate();
                    }

                    base.AddTextModules(textModules);
                }
            }
        }

        /// <summary>
        /// Reads the capture options with the named Bezeichnung, then recomputes the score so the
        /// check below sees the current value.
        /// </summary>
        public override bool OnTryLeaveQuestion()
        {
            var OptionenWebPos = Mvx.IoCProvider.Resolve<IDatabaseService>().GetOptionenWebPosByOptionenWebId(Model.Pk.IdOptionenWebErfassung).FindAll(b => b.Bezeichnung == "FeststellungAlsPflichtfeldWennNichtOk");

            this.StandardATBearbeiterUndPrüfterminZuordnen();
            this.SetEvaluationResult(this.evaluationInput);

            // Leaving is blocked with an alert only when exactly one such option exists with
            // WertInt 1, an input is present, the score is not 100 and no findings were entered.
            if (OptionenWebPos.Count == 1 && OptionenWebPos[0].WertInt == 1 && this.evaluationInput != string.Empty && this.Model.Pl.Bewertung != 100 && string.IsNullOrEmpty(this.Model.Pl.Beanstandungen))
            {
                UserDialogs.Instance.Alert(GetText("Dialog_Diagnosis_missing"));
                return false;
            }

            return true;
        }
    }
}
