/*
 * Formats one store from the model for display in the list. Number, address and description are
 * rebuilt from Model.Store on every read, and the server version decides between numeric and
 * alphanumeric store numbers. The setters only update private fields and raise notifications; the
 * getters never read those fields. GetSearchKey combines the three display strings for search.
 */
using System;
using MvvmCross;
using Tortenix.Core.Models;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class StoreViewModel : BaseTortenixViewModel<StoreModel, object>
    {
        private string number;
        private string adress;
        private string description;

        public string Number
        {
            get
            {
                // Servers below this version use the numeric Nummer. Newer ones use NummerAlpha,
                // with null shown as empty.
                if (AppSettings.ServerVersion < new Version(5, 8, 0, 0))
                { 
                    return Model.Store.Nummer.ToString() ?? "";
                }
                else
                {
                    return Model.Store.NummerAlpha ?? "";}
                }
            set
            {
                if (number == null || !number.Equals(value))
                {
                    number = value;
                    RaisePropertyChanged(() => Number);
                }
            }
        }

        public string Adress
        {
            get
            {
                string adress = "";
                // The street and a comma are added only when the street is not empty. For example,
                // "Main St 5" and "Springfield" give "Main St 5, Springfield", while an empty
                // street gives just "Springfield".
                if (Model.Store.Strasse != "" && Model.Store.Strasse != string.Empty)
                {
                     adress += Model.Store.Strasse +", ";
                }
                adress += Model.Store.Ort;
                return adress;
            }
            set
            {
                if (adress == null || !adress.Equals(value))
                {
                    adress = value;
                    RaisePropertyChanged(() => Adress);
                }
            }
        }

        public string Description
        {
            get
            {
                if (AppSettings.ServerVersion < new Version(5, 8, 0, 0))
                {
                    // Uses the same version rule as Number, followed by a comma and the store
                    // name.
                    return Model.Store.Nummer.ToString() +", " + Model.Store.Bezeichnung;
                }
                else
                {
                    return Model.Store.NummerAlpha +", " + Model.Store.Bezeichnung;
                }
            }
            set
            {
                if (description == null || !description.Equals(value))
                {
                    description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public StoreViewModel()
        {
        }

        public override string GetSearchKey()
        {
            // Each part is trimmed first, so leading or trailing spaces in the store data do not
            // end up in the key.
            return SearchService.CreateSearchKey(new[] { Number.Trim(), Description.Trim() , Adress.Trim()}, false);
        }
    }
}
