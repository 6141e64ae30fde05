/*
 * Holds one shared instance each of the date, visibility and language converters as public
 * readonly fields.
 */
using MvvmCross.Converters;
using MvvmCross.Localization;
using MvvmCross.Plugin.Visibility;

namespace Tortenix.Core.Converters
{
	public class Converters
	{
		public readonly SimpleDateValueConverter SimpleDate = new SimpleDateValueConverter();
		public readonly MvxVisibilityValueConverter Visibility = new MvxVisibilityValueConverter();
		public readonly MvxLanguageConverter Language = new MvxLanguageConverter();
	}
}
