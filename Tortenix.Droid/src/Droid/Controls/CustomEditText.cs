using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Tortenix.Core;

namespace Tortenix.Droid.Controls
{
  /// <summary>
  ///  EditText Steuerelement mit Update-Methode sowie Weitergabe
  ///  an das nächste Steuerelement in der View
  /// </summary>
  [Android.Runtime.Register("Tortenix.Droid.Controls.CustomEditText")]
  public class CustomEditText : EditText, TextView.IOnEditorActionListener, View.IOnLongClickListener
  {
	/// <summary>
	/// Static and shared by all instances. It holds the last field that gained focus, for
	/// SaveIfChanged.
	/// </summary>
	private static CustomEditText CurrentTextFied;
	// zu überwachende KeyCodes (Zurück-Taste beim Schließen der Tastatur)
	List<Keycode> keycodeList;
	// zu überwachende Aktionscodes der Eingabemethode (z.B. für den Button auf der Tastatur der Mobilgeräte)
	List<ImeAction> imeActionList;
	// Datensatz bereits gespeichert?
	private bool updated;

	// Text beim Erhalt des Fokus
	public static string PreviousText;

	// auszuführender Befehl
	public ICommand Update { get; set; }
	// nächstes Feld anspringen
	public ICommand NextClicked { get; set; }
	// Feld im Fokus?
	public bool IsInFocus { get; set; }

	// Constructors
	public CustomEditText(Context context) : base(context)
	{
	  Init();
	}

	public CustomEditText(Context context, IAttributeSet attrs) : base(context, attrs)
	{
	  Init();
	}

	public CustomEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	{
	  Init();
	}

	public CustomEditText(IntPtr intrp, JniHandleOwnership ship) : base(intrp, ship)
	{
	  Init();
	}

	private void Init()
	{
	  this.SetOnLongClickListener(this);
	  // OnEditorAction für das Softkeyboard
	  imeActionList = new List<ImeAction>()
	  {
		ImeAction.Done,
		ImeAction.Next,
	  };
	  // Zurück-Taste, mit der die Tastatur geschlossen wird
	  keycodeList = new List<Keycode>()
	  {
		Keycode.Back
	  };

	  this.FocusChange += CustomEditText_FocusChange;
	  this.SetOnEditorActionListener(this);
	}

	public override ActionMode StartActionMode(ActionMode.ICallback callback)
	{
	  return null;
	}

	protected override void Dispose(bool disposing)
	{
	  // Clean up everything that can be manually cleaned up here:
	  this.FocusChange -= CustomEditText_FocusChange;
	  base.Dispose(disposing);
	}

	/// <summary>
	/// Relies on the field losing focus being notified before the next field overwrites the static
	/// PreviousText.
	/// </summary>
	private void CustomEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
	{
	  // hat das Feld den Fokus verloren? - dann Speichern
	  if (!e.HasFocus && Update != null && !updated)
	  {
		// Saves only if the text differs from the text at focus gain and an editor action has not
		// already saved.
		if (PreviousText != null && !PreviousText.Equals(((CustomEditText)sender).Text))
		{
		  Update.Execute(null);
		  PreviousText = null;
		}
	  }
	  if (e.HasFocus)
	  {
		PreviousText = ((CustomEditText)sender).Text;
		CurrentTextFied = (CustomEditText)sender;
	  }
	  IsInFocus = e.HasFocus;
	  // Reset on every focus change, so a skip after an editor action covers only the next focus
	  // loss.
	  updated = false;
	}

	/// <summary>
	///   prüft, ob Änderungen durchgeführt wurden und speichert diese ohne Weitergabe an das nächste Feld im Zellmodus
	/// </summary>
	public static void SaveIfChanged()
	{
	  if (!(CurrentTextFied?.Update != null))
		return;
	  // A field that has lost focus was already handled by its focus-loss handler.
	  if (CurrentTextFied?.IsInFocus == false)
		return;
	  // After a save PreviousText holds the saved text, so a repeated call saves only new edits.
	  if (PreviousText != CurrentTextFied.Text)
	  {
		CurrentTextFied.Update.Execute(null);
		PreviousText = CurrentTextFied.Text;
	  }
	}
	#region Eventhandling von EditText ... OnKeyPreIme und OnEditorAction          

	/// <summary>
	/// Back runs Update on key down regardless of changes. The key is still passed on so the
	/// keyboard closes.
	/// </summary>
	public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
	{
	  if (keycodeList != null && e.Action == KeyEventActions.Down && keycodeList.Contains(e.KeyCode) && Update != null)
	  {
		Update.Execute(null);
	  }
	  return base.OnKeyPreIme(keyCode, e);
	}

	/// <summary>
	/// Done and Next save and set updated, so the focus loss that follows does not save twice.
	/// Returning false lets the default action proceed.
	/// </summary>
	public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
	{
	  if (imeActionList != null && imeActionList.Contains(actionId) && Update != null)
	  {
		Update.Execute(null);
		updated = true;
	  }
	  if (actionId == ImeAction.Next)
	  {
		if (NextClicked != null)
		  NextClicked.Execute(null);
	  }
	  return false;
	}

	#endregion

	#region Disable LongClick Event
	// Das Kontextmenü (Kopieren, alles Markieren ...) wird über StartActionMode unterdrückt
	public bool OnLongClick(View v)
	{
	  return false;
	}
	#endregion
  }
}
