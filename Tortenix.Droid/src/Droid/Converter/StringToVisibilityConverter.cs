/*
 * Hides a view while keeping its space when the bound string is empty, and shows it otherwise;
 * null is not equal to "", so a null string gives Visible.
 */
using Android.Views;
using MvvmCross.Converters;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;
using System;
using System.Globalization;

namespace Tortenix.Droid.Converter
{
  public class StringToVisibilityConverter : MvxValueConverter<string, ViewStates>
  {
	protected override ViewStates Convert(string value, Type targetType, object parameter, CultureInfo culture)
	{
	  ViewStates result;


	  if (value == "" || value == string.Empty)
	  {
		result = ViewStates.Invisible;
	  }
	  else
	  {
		result = ViewStates.Visible;
	  }
	  return result;
	}
  }
}
