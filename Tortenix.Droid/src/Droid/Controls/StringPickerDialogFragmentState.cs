/*
 * A dialog fragment that places a StringPickerState inside a shared dialog layout and, on confirm,
 * hands the choice to the view model. OnCreateDialog inflates the NumberpickerDialog frame, wires
 * the confirm button, inflates the caller's layout into the inner frame and finds the picker
 * there. ConfirmButton_Click then runs SetState on whichever of two view model types is set and
 * closes the dialog.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using System;
using Android.Content;
using MvvmCross.ViewModels;
using System.Windows.Input;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Controls
{

  public sealed class StringPickerDialogFragmentState : BindableDialogFragment
  {
	StringPickerState stringPicker;

	public string ConfirmButtonText { get; set; }

	public StringPickerDialogFragmentState(string title, int dialogLayoutResource, MvxViewModel viewModel, ICommand dismissedCommand, ICommand confirmCommand = null, string confirmButtonText = "Ok")
		: base(title, dialogLayoutResource)
	{
	  ConfirmButtonText = confirmButtonText;
	  ConfirmCommand = confirmCommand;
	  DialogDismissedCommand = dismissedCommand;
	  DialogLayoutResource = dialogLayoutResource;
	  ViewModel = viewModel;
	}
	/// <summary>
	/// Unlike the first constructor, this one sets neither ConfirmCommand nor
	/// DialogDismissedCommand.
	/// </summary>
	public StringPickerDialogFragmentState(string title, int dialogLayoutResource, MvxViewModel viewModel, string confirmButtonText = "Ok")
	  : base(title, dialogLayoutResource)
	{
	  ConfirmButtonText = confirmButtonText;
	  DialogLayoutResource = dialogLayoutResource;
	  ViewModel = viewModel;
	}

	public override Dialog OnCreateDialog(Bundle savedInstanceState)
	{
	  // The binding context has to exist before BindingInflate, since the inflated views bind
	  // against ViewModel.
	  this.EnsureBindingContextIsSet();
	  var inflatedView = this.BindingInflate(Resource.Layout.NumberpickerDialog, null);
	  ConfirmButton = inflatedView.FindViewById<Button>(Resource.Id.confirmBtn);
	  ConfirmButton.Click += ConfirmButton_Click;
	  ConfirmButton.Text = ConfirmButtonText;

	  var frame = inflatedView.FindViewById<FrameLayout>(Resource.Id.downloadDialogFrameLayout);
	  // The frame is emptied first, so only the caller's layout is inside it when the picker is
	  // looked up.
	  frame.RemoveAllViews();
	  frame.AddView(this.BindingInflate(DialogLayoutResource, null));
	  // If the inflated layout holds no StringPickerState, stringPicker is null; the
	  // DetailsViewModel branch reads its Value, so that case needs a picker.
	  stringPicker = frame.FindView<StringPickerState>();

	  var dialog = new Dialog(Activity);
	  dialog.SetTitle(Title);
	  dialog.SetContentView(inflatedView);
	  return dialog;
	}

	private void ConfirmButton_Click(object sender, EventArgs e)
	{
	  // ChecklistDescriptionViewModel runs SetState with no argument, DetailsViewModel gets the
	  // picker's current index, and with any other view model the dialog just closes.
	  var checklistDescriptionEditorViewModel = ViewModel as ChecklistDescriptionViewModel;
	  var detailsViewModel = ViewModel as DetailsViewModel;
	  if (checklistDescriptionEditorViewModel != null)
	  {
		checklistDescriptionEditorViewModel.SetState.Execute(null);
	  }
	  else if (detailsViewModel != null)
	  {
		detailsViewModel.SetState.Execute(stringPicker.Value);
	  }
	  this.Dismiss();
	}

  }
}
