/*
 * Binds three numeric text fields of a repeat question to the Sollkontrollen, InOrdnung and
 * Beanstandet fields of Model.Pl. UpdateData copies the stored numbers into the text properties
 * before the base refresh runs. OnUpdate parses them back into the model before the base update
 * runs. Zeros of a question not yet marked Durchgefuehrt are shown as empty fields, and saving an
 * empty field clears Durchgefuehrt again, so a load and save round trip leaves the state
 * unchanged.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
	public class RepeatQuestionViewModel : BaseQuestionViewModel
    {
        #region Properties
        
        #region NumControlsProperty

	    /// <summary>
	    /// The label text is looked up by resource key and always ends with a colon and a space.
	    /// </summary>
	    public string NumControlsLabel => GetText("Question_NumControls") + ": ";

        private string numControls;
        public string NumControls 
        {
            get => numControls;
            // Raises a change notification only when the stored value is null or differs, so
            // assigning an equal string does not notify the UI again.
            set
            {
                if ((numControls == null) || (!numControls.Equals(value)))
                {
                    numControls = value;
                    RaisePropertyChanged(() => NumControls);
                }
            }
        }

        #endregion NumControlsProperty
        
        #region NumOkProperty

	    public string NumOkLabel => GetText("Question_NumOk") + ": ";

        private string numOk;
        public string NumOk 
        {
            get => numOk;
            set
            {
                if ((numOk == null) || (!numOk.Equals(value)))
                {
                    numOk = value;
                    RaisePropertyChanged(() => NumOk);
                }
            }
        }

        #endregion NumOkProperty

        #region NumRejectedProperty

	    public string NumRejectedLabel => GetText("Question_NumRejected") + ": ";

	    private string numRejected;
	    public string NumRejected 
	    {
		    get => numRejected;
		    set
		    {
				if ((numRejected == null) || (!numRejected.Equals(value)))
				{
					numRejected = value;
					RaisePropertyChanged(() => NumRejected);
				}
			}
		}

	    #endregion NumRejectedProperty

	    #endregion

        #region Methods

        /// <summary>
        /// Overrides the base hook with no action, so marking this question not testable changes
        /// nothing here.
        /// </summary>
        public override void onNotTestable()
        {
        }

	    public override void UpdateData()
	    {
            // Fills the text fields from the model first, so the base refresh runs with the
            // current values already in place.
            LoadEntries();
            base.UpdateData();
	    }

        protected override void OnUpdate()
	    {
		    // With no model loaded there is nothing to write back, and SaveQuestionHeader would
		    // dereference Model.
		    if (Model == null)
		    {
			    return;
		    }

		    SaveQuestionHeader();
            base.OnUpdate();
		}

        #endregion

        #region private methods
		private void SaveQuestionHeader()
		{
            // Any text that int.TryParse rejects, such as empty, null or "12a", is stored as 0.
            if (int.TryParse(NumControls, out var controls))
            {
                Model.Pl.Sollkontrollen = controls;
            }
            else
            {
				Model.Pl.Sollkontrollen = 0;
            }

            if (int.TryParse(NumOk, out var okay))
            {
                Model.Pl.InOrdnung = okay;
            }
            else
            {
                Model.Pl.InOrdnung = 0;
            }

            if (int.TryParse(NumRejected, out var rejected))
            {
                Model.Pl.Beanstandet = rejected;
            }
            else
            {
                Model.Pl.Beanstandet = 0;
            }

            // A question counts as Durchgefuehrt only when none of the three text values equals
            // the empty string. Otherwise its Bewertung is reset to 0 and the change is saved
            // right away.
            if (NumRejected != "" && NumOk != "" && NumControls != "")
            {
                Model.Pl.Durchgefuehrt = true; 
            }
            else
            {
                Model.Pl.Bewertung = 0;
                Model.Pl.Durchgefuehrt = false;
                SaveDataToDb();
            }
		}

        private void LoadEntries()
        {
            var numControls = (decimal)Model.Pl.Sollkontrollen;
            var numOkay = (decimal)Model.Pl.InOrdnung;
            var numRejected = (decimal)Model.Pl.Beanstandet;
            
            // For example, Sollkontrollen 0 on an unfinished question shows "", but on a
            // Durchgefuehrt one it shows "0".
            if (!Model.Pl.Durchgefuehrt)
            {
                NumControls = ((numControls == 0) ? "": numControls.ToString());
                NumOk = ((numOkay == 0) ? "" : numOkay.ToString());
                NumRejected = ((numRejected == 0) ? "" : numRejected.ToString());
            }
            else
            {
				NumControls = numControls.ToString();
                NumOk = numOkay.ToString();
                NumRejected = numRejected.ToString();
			}
        }
	    #endregion
	}
}
