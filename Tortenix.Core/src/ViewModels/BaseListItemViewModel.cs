/*
 * A list item view model whose IsSelected raises SelectionChanged, with the new value, only when
 * the value changes and a handler is attached, so a parent list can count selections. The
 * NextClicked command selects the item by default. Subclasses can override OnNextClicked to do
 * more.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmCross.Commands;
using Tortenix.Core.Helpers;
using Tortenix.Core.Utils;

namespace Tortenix.Core.ViewModels
{
    public class BaseListItemViewModel<TModel> : BaseTortenixViewModel<TModel, object>, ISelectable where TModel : class
    {
        private bool selected;
        private MvxCommand nextClicked;

        public bool IsSelected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    if (value != selected && SelectionChanged != null)
                    {
                        selected = value;
                        SelectionChanged(this, new EventArgs<bool>(selected));
                    }
                    selected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }


        public ICommand NextClicked
        {
            get
            {
                nextClicked = nextClicked ?? new MvxCommand(OnNextClicked);
                return nextClicked;
            }
        }

        public event EventHandler<EventArgs<bool>> SelectionChanged;

        /// <summary>
        /// Setting IsSelected goes through its setter, so the selection event fires when the item
        /// was not yet selected.
        /// </summary>
        protected virtual void OnNextClicked()
        {
            IsSelected = true;
        }

    }
}
