/*
 * Edits a count question with three figures: tests, subjective errors (Marktfehler) and foreign
 * errors (Sonstige). They are held as strings for binding and stored as decimals on Model.Pl.
 * UpdateData runs LoadEntries to turn the stored decimals into the strings. OnUpdate runs
 * SaveEntries to parse them back and decide Durchgefuehrt. The row counts as performed only when
 * all three fields are non-empty and it is not Entfaellt. GetVorgabe reads a configured default
 * test count from the database, and both testability toggles use it to refill Pruefungen.
 */
using System.Linq;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils;
using Tortenix.Core.Services.Interfaces;
using MvvmCross;

namespace Tortenix.Core.ViewModels
{
    public class CountQuestionViewModel : BaseQuestionViewModel
    {
        private string numTests;

        private string numSubjectiveErrors;

        private string numForeignErrors;

        public string NumTestsLabel => GetText("Question_NumTests") + ": ";

        public bool NumTestsFieldEnabled => !Model.Options.AnzahlPruefungenNichtAenderbar;

        public string NumTests
        {
            get
            {
                return numTests;
            }
            set
            {
                // A change is raised only when the value differs, and the first assignment always
                // goes through because the backing field starts as null.
                if (numTests == null || !numTests.Equals(value))
                {
                    numTests = value;
                    RaisePropertyChanged(() => NumTests);
                }
            }
        }

        public string NumSubjectiveErrors
        {
            get
            {
                return numSubjectiveErrors;
            }
            set
            {
                if (numSubjectiveErrors == null || !numSubjectiveErrors.Equals(value))
                {
                    // Any non-empty entry, "0" included, marks the question testable. LoadEntries
                    // shows a zero as "" on rows not yet performed, so loading alone does not
                    // trigger this.
                    if (value != "")
                    {
                        NotTestable = false;
                    }

                    numSubjectiveErrors = value;
                    RaisePropertyChanged(() => NumSubjectiveErrors);
                }
            }
        }

        public string SubjectiveErrorsLabel => GetText("Question_NumSubjectiveErrors") + ": ";

        public string ForeignErrorsLabel => GetText("Question_NumForeignErrors") + ": ";

        public string NumForeignErrors
        {
            get
            {
                return numForeignErrors;
            }
            set
            {
                if (numForeignErrors == null || !numForeignErrors.Equals(value))
                {
                    // Foreign errors compare against "0" as well as "". This is because the field
                    // can be prefilled with "0" (see LoadEntries), and that prefill must not clear
                    // NotTestable by itself.
                    if (value != "0" && value != "")
                    {
                        NotTestable = false;
                    }

                    numForeignErrors = value;
                    RaisePropertyChanged(() => NumForeignErrors);
                }
            }
        }

        private decimal GetVorgabe()
        {
            var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Walks position to its Pk, then to the Ck named by the Pk, then to that Ck's Cl rows.
            // A missing Ck yields 0.
            Pk pk = databaseService.GetPkById(databaseService.GetIdPkByIdPl(Model.Pl.ID));
            Ck ck = databaseService.getCkbyBezeichnung(pk.CKBezeichnung);

            if (ck == null)
            {
                return 0.0m;
            }
            
            // The first Cl row with the same IDFr supplies the value; no match or a null Vorgabe
            // gives 0.
            var vorgabe = databaseService.GetClByIdCk(ck.ID).FirstOrDefault(cl => cl.IDFr == Model.Pl.IDFr)?.Vorgabe;
            return vorgabe == null ? 0.0m : (decimal) vorgabe;     
        }

        public override void onNotTestable()
        {
            // Error counts are zeroed and tests reset to the default before UpdateData, so
            // LoadEntries (with Durchgefuehrt false) shows blank error fields and the default test
            // count, or blank if that is 0.
            Model.Pl.Marktfehler = 0.0m;
            Model.Pl.Sonstige = 0.0m;
            Model.Pl.Pruefungen = GetVorgabe();
            Model.Pl.Durchgefuehrt = false;
            UpdateData();
            SaveDataToDb();
        }

        public override void onTestable()
        {
            Model.Pl.Durchgefuehrt = false;
            UpdateData();
            SaveDataToDb();

            // The default is applied after UpdateData and SaveDataToDb, so neither the reloaded
            // strings nor that save include it.
            Model.Pl.Pruefungen = GetVorgabe();

            base.onTestable();
        }

        public override void UpdateData()
        {
            LoadEntries();

            base.UpdateData();
        }

        protected override void OnUpdate()
        {
            if (Model != null)
            {
                SaveEntries();
                base.OnUpdate();
            }
        }

        private void SaveEntries()
        {
            // Empty or unparsable text stores 0, e.g. "" or "abc" gives Marktfehler 0.
            bool success = decimal.TryParse(NumSubjectiveErrors, out var result);
            if (success)
            {
                Model.Pl.Marktfehler = result;
            }
            else
            {
                Model.Pl.Marktfehler = 0.0m;
            }

            success = decimal.TryParse(NumForeignErrors, out var foreignErrors);
            if (success)
            {
                Model.Pl.Sonstige = foreignErrors;
            }
            else
            {
                Model.Pl.Sonstige = 0.0m;
            }

            success = decimal.TryParse(NumTests, out var tests);
            if (success)
            {
                Model.Pl.Pruefungen = tests;
            }
            else
            {
                Model.Pl.Pruefungen = 0.0m;
            }

            // Only the raw strings are checked here, not the parse results. Example: "10", "2", ""
            // leaves the row unperformed because foreign errors are blank.
            if (NumTests != "" && NumSubjectiveErrors != "" && NumForeignErrors != "" && !Model.Pl.Entfaellt)
            {
                Model.Pl.Durchgefuehrt = true;
            } 
            else
            {
                Model.Pl.Durchgefuehrt = false;
            }
        }

        private void LoadEntries()
        {
            decimal pruefungen = Model.Pl.Pruefungen;
            decimal marktfehler = Model.Pl.Marktfehler;
            decimal sonstige = Model.Pl.Sonstige;

            // Rows not yet performed show zeros as blank fields, while performed rows show every
            // value, including 0. Example: Pruefungen 0 gives "" here but "0" in the else branch.
            if (!Model.Pl.Durchgefuehrt)
            {
                NumTests = (pruefungen == 0.0m ? "" : pruefungen.ToString()) ?? "";
                NumSubjectiveErrors = (marktfehler == 0.0m ? "" : marktfehler.ToString()) ?? "";

                // With this option the foreign field is prefilled, so the completeness check in
                // SaveEntries depends only on the tests and subjective-errors fields.
                if (Model.Options.FremdfehlerMit0Vorbelegen)
                {
                    NumForeignErrors = (sonstige == 0.0m ? "0" : sonstige.ToString()) ?? "";
                }
                else
                {
                    NumForeignErrors = (sonstige == 0.0m ? "" : sonstige.ToString()) ?? "";
                }
            }
            else
            {
                NumTests = pruefungen.ToString() ?? "";
                NumSubjectiveErrors = marktfehler.ToString() ?? "";
                NumForeignErrors = sonstige.ToString() ?? "";
            }
        }
    }
}
