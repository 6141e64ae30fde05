/*
 * Three bool-to-visibility converters for bindings. BoolToVisibilityConverter and its inverse hide
 * with Gone, so the hidden view gives up its layout space; BoolToInVisibleConverter uses
 * Invisible, which keeps that space.
 */
using Android.Views;
using MvvmCross.Converters;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;
using System;
using System.Globalization;

namespace Tortenix.Droid.Converter
{
  public class BoolToVisibilityConverter : MvxValueConverter<bool, ViewStates>
  {
	protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
	{
	  ViewStates result;

	  if (value == false)
	  {
		result = ViewStates.Gone;
	  }
	  else
	  {
		result = ViewStates.Visible;
	  }
	  return result;
	}
  }

  /// <summary>
  /// Inverse of BoolToVisibilityConverter: true hides with Gone, false shows.
  /// </summary>
  public class InvertedBoolToVisibilityConverter : MvxValueConverter<bool, ViewStates>
  {
	protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
	{
	  ViewStates result;

	  if (value == true)
	  {
		result = ViewStates.Gone;
	  }
	  else
	  {
		result = ViewStates.Visible;
	  }
	  return result;
	}
  }

  /// <summary>
  /// Same mapping as BoolToVisibilityConverter, except that false gives Invisible, so neighbouring
  /// views don't shift.
  /// </summary>
  public class BoolToInVisibleConverter : MvxValueConverter<bool, ViewStates>
  {
	protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
	{
	  ViewStates result;
	  if (value == false)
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
