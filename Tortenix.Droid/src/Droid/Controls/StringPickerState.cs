/*
 * A NumberPicker that shows a list of strings instead of numbers and lets callers read or set the
 * choice by text or by index. Setting ItemsSource maps the picker's range onto the list indices,
 * and Init stops the inner children from taking focus so values can't be typed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Tortenix.Droid.Controls
{
  [Android.Runtime.Register("tortenix.droid.controls.StringPickerState")]
  public class StringPickerState : NumberPicker
  {
	private List<string> itemsSource;

	public List<string> ItemsSource
	{
	  get => itemsSource;
	  set
	  {
		itemsSource = value;
		// A null or empty list is stored but leaves the picker's range and displayed values as
		// they were.
		if (itemsSource != null && itemsSource.Count > 0)
		{
		  // Displayed values are cleared first so the old array is not paired with the new range
		  // while MinValue and MaxValue change; e.g. three items give the range 0 to 2.
		  SetDisplayedValues(null);
		  MinValue = 0;
		  MaxValue = itemsSource.Count - 1;
		  SetDisplayedValues(itemsSource.ToArray());
		  RemoveAllViews();
		}
	  }
	}
	public string SelectedElement
	{
	  get
	  {
		// Returns an empty string, not null, when there is no list or Value lies outside it; with
		// three items and Value 1 it returns the second string.
		return itemsSource != null && Value >= 0 && Value < itemsSource.Count
		  ? itemsSource[Value]
		  : "";
	  }
	  set
	  {
		// An unknown text or missing list leaves the selection unchanged; with duplicates the
		// first match is chosen.
		if (itemsSource != null && itemsSource.Contains(value))
		{
		  Value = itemsSource.IndexOf(value);
		}
	  }
	}
	public int SelectedElementIndex
	{
	  get
	  {
		return Value;
	  }
	  set
	  {
		// Indices outside the list are ignored instead of being passed to Value.
		if (ItemsSource != null && value >= 0 && value < ItemsSource.Count)
		{
		  Value = value;
		}
	  }
	}

	public ICommand ValueChangedCommand { get; set; }

	public StringPickerState(Context context) : base(context)
	{
	  Init();
	}
	public StringPickerState(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
	{
	  Init();
	}
	public StringPickerState(IntPtr intPtr, Android.Runtime.JniHandleOwnership transfer) : base(intPtr, transfer)
	{
	  Init();
	}
	public StringPickerState(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	{
	  Init();
	}

	private void Init()
	{
	  // Blocking descendant focus keeps the picker's inner edit field from taking focus, and its
	  // TextView children are hidden as well.
	  DescendantFocusability = DescendantFocusability.BlockDescendants;

	  for (int i = 0; i < this.ChildCount; i++)
	  {
		var child = this.GetChildAt(i);
		if (child is TextView)
		{
		  child.Visibility = ViewStates.Gone;
		}
	  }
	}

  }
}
