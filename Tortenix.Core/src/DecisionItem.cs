/*
 * A selectable list entry tied to a Bl, with a label and an index. It tells bindings about changes
 * through RaisePropertyChanged, and tells other code through SelectionChanged, which carries the
 * new bool.
 */
using System;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;
using Tortenix.Core.Utils;

namespace Tortenix.Core
{
    public class DecisionItem:BaseViewModel<object>
    {
        public Bl Bl { get; set; }
        private string label;
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                // While the stored label is null, any assignment replaces it and raises the
                // change, even an assignment of null; after that, only a different value does.
                if (label == null || !label.Equals(value))
                {
                    label = value;
                    RaisePropertyChanged(() => Label);
                }
            }
        }
        public int Index { get; set; }

        private bool selected;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    // The field is set before the event fires, so handlers that read Selected
                    // already see the new value; PropertyChanged is raised only after they return.
                    if (value != selected && SelectionChanged != null)
                    {
                        selected = value;
                        SelectionChanged(this, new Utils.EventArgs<bool>(selected));
                    }
                    selected = value;
                    RaisePropertyChanged(() => Selected);
                }
            }
        }

        public event EventHandler<Utils.EventArgs<bool>> SelectionChanged;
    }
}
