/*
 * An MvvmCross spinner that declares the item-click listener interface and a SelectedViewModel
 * property but adds no behavior of its own. OnItemClick and Init are empty, and nothing in this
 * class assigns SelectedViewModel or registers the spinner as a listener.
 */
using System;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;
using Tortenix.Core;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Controls
{
  public class CustomMvxSpinner : MvxSpinner, AdapterView.IOnItemClickListener
  {
	public void OnItemClick(AdapterView parent, View view, int position, long id)
	{

	}

	public SpinnerViewModel SelectedViewModel { get; set; }

	public CustomMvxSpinner(Android.Content.Context context, IAttributeSet attrs, IMvxAdapter adapter)
	  : base(context, attrs, adapter)
	{
	  Init();
	}

	public CustomMvxSpinner(Android.Content.Context context, IAttributeSet attrs)
	  : base(context, attrs)
	{
	  Init();
	}

	/// <summary>
	/// The JNI handle constructor lets the runtime create the managed wrapper for an existing Java
	/// object.
	/// </summary>
	public CustomMvxSpinner(IntPtr intPtr, JniHandleOwnership transfer)
	  : base(intPtr, transfer)
	{

	  Init();
	}

	private void Init()
	{
	}

  }
}
