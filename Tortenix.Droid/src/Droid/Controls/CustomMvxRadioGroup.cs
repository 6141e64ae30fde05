/*
 * A radio group bound through MvvmCross that runs the Update command only when the selection moves
 * from one valid item to another. It remembers the last selected index, read from the Selected
 * flags of the DecisionItem objects in ItemsSource, and compares it on each CheckedChange event.
 */
using Android.Content;
using MvvmCross.Platforms.Android.Binding.Views;
using System.Windows.Input;
using Android.Widget;
using Tortenix.Core;

namespace Tortenix.Droid.Controls
{
  [Android.Runtime.Register("tortenix.droid.controls.CustomMvxRadioGroup")]
  public class CustomMvxRadioGroup : MvxRadioGroup
  {

	// auszuführender Befehl
	public ICommand Update { get; set; }

	int selectedItemIndex;

	public CustomMvxRadioGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
	{
	  Init();
	}

	public CustomMvxRadioGroup(Context context, Android.Util.IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs, adapter)
	{
	  Init();
	}

	public CustomMvxRadioGroup(System.IntPtr intrp, Android.Runtime.JniHandleOwnership ship) : base(intrp, ship)
	{
	  Init();
	}

	private void Init()
	{
	  this.CheckedChange += CustomMvxRadioGroup_CheckedChange;
	  // If ItemsSource is still null here the stored index is -1, so the first change only records
	  // the new index and does not run Update.
	  selectedItemIndex = GetSelectedItemIndex();
	}

	private int GetSelectedItemIndex()
	{
	  int result = -1;
	  if (this.ItemsSource != null)
	  {
		// If several items are flagged Selected, the last one in order wins; if none is, -1 is
		// returned.
		foreach (DecisionItem item in this.ItemsSource)
		{
		  if (item.Selected)
		  {
			result = item.Index;
		  }
		}
	  }
	  return result;
	}

	private void CustomMvxRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
	{
	  int itemSelectedIndex = GetSelectedItemIndex();
	  // Example: stored 0 and now 2 runs Update; stored -1 and now 2 only stores 2.
	  if (selectedItemIndex >= 0 && itemSelectedIndex >= 0 && selectedItemIndex != itemSelectedIndex)
	  {
		if (Update != null)
		{
		  Update.Execute(null);
		  // The stored index advances only when Update ran; with Update null the old index is kept
		  // for the next comparison.
		  selectedItemIndex = itemSelectedIndex;
		}
	  }
	  else
	  {
		selectedItemIndex = itemSelectedIndex;
	  }
	}
  }
}
