/*
 * Maps a rating code to the drawable id of a matching emoticon: 0, 1 and 2 each select one image.
 */
using Android.Graphics.Drawables;
using MvvmCross;
using MvvmCross.Converters;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Droid.Controls;
using System;
using System.Globalization;

namespace Tortenix.Droid.Converter
{
  public class IntToChecklistInfoImage : MvxValueConverter<int, int>
  {
	protected override int Convert(int value, Type targetType, object parameter, CultureInfo culture)
	{
	  // Any other value, e.g. 3 or -1, leaves result at 0, which is returned instead of a drawable
	  // id.
	  int result = 0;
	  // Mittelgutes Ergebnissymbol
	  if (value == 0)
	  {
		result = Resource.Drawable.RatingEmoticonBlank;
	  }
	  // Schlechtes Ergebnissymbol
	  else if (value == 1)
	  {
		result = Resource.Drawable.RatingEmoticonSadBlack;
	  }
	  // Gutes Ergebnissymbol
	  else if (value == 2)
	  {
		result = Resource.Drawable.ratingemoticonhappyblack;
	  }
	  return result;
	}
  }
}
