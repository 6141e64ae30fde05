/*
 * The base entry for a spinner list, holding a display label and a selected flag. Both setters
 * raise a change only when the value differs, except that a null label always counts as changed.
 */
using System;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.UI.Captions;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
	public class SpinnerViewModel : BaseViewModel<object>
	{
		private string label;
		private bool selected;

		public string Label
		{
			get { return label; }
			set
			{
				if (label == null || !label.Equals(value))
				{
					label = value;
					RaisePropertyChanged(() => Label);
				}
			}
		}

		public bool Selected
		{
			get { return selected; }
			set
			{
				if (selected != value)
				{
					selected = value;
					RaisePropertyChanged(() => Selected);
				}
			}
		}
	}
}
