/*
 * Shows one extra field of a checklist. Its label comes from the field definition, and its
 * editable text from the stored entry or, failing that, from a risk value.
 */
using System;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class AdditionalFieldViewModel : BaseTortenixViewModel<AdditionalFieldModel, object>
    {
        private string label = "";
        private string content = "";

        public string Label
        {
            get
            {
                return label;
            }

            set
            {
                // The value is stored and announced only when it changes; a null current value is
                // always replaced.
                if (label == null || !label.Equals(value))
                {
                    label = value;
                    RaisePropertyChanged(() => Label);
                }
            }
        }

        public string Content
        {
            get { return content; }

            set
            {
                // Same change check as Label, so setting an equal text raises no notification.
                if (content == null || !content.Equals(value))
                {
                    content = value;
                    RaisePropertyChanged(() => Content);
                }
            }
        }

        public override void UpdateData()
        {
            // The label comes from the first entry of Zusatzfelder_Bez; a field without one has none.
            Label = Model.Zusatzfeld.Zusatzfelder_Bez?.Count > 0 ? Model.Zusatzfeld.Zusatzfelder_Bez[0].Bezeichnung : null;
            // Order of preference: stored non-empty text, then Risikowert, then RMRisikowert. With
            // none of them, Content keeps its current value, initially an empty string.
            if (!string.IsNullOrEmpty(Model.PkZusatzfeld?.Inhalt))
            {
                Content = Model.PkZusatzfeld.Inhalt;
            }
            else if(Model.Risikowert != null)
            {
                // The value is rounded to two decimals before formatting; for example 3.14159
                // becomes 3.14.
                Content = Math.Round(Model.Risikowert.Wert, 2).ToString() ?? "";
            }
            else if (!Constants.IsContainerApp || AppSettings.ServerVersion >= new Version(5, 0, 1, 5))
            {
                if (Model.RMRisikowert != null)
                {
                    Content = Math.Round(Model.RMRisikowert.Wert, 2).ToString() ?? "";
                }
            }            
            base.UpdateData();
        }
    }
}
