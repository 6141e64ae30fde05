/*
 * Maps a bool to one of two drawable resource ids, budicon for false and reloadbudicon for true,
 * so a binding can swap an image.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Droid.Converter
{
	public class BoolToCameraImageConverter : MvxValueConverter<bool,int>
	{
		protected override int Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			int result;

			if (value == false)
			{
				result = Resource.Drawable.budicon;
			}
			else
			{
				result = Resource.Drawable.reloadbudicon;
			}
			return result;
		}
	}
}
