// Replacement of MvvmCross (MvvmCross.Converters, MvvmCross.Plugin.Visibility, MvvmCross.UI): value converters.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : MvxValueConverter
    {
        /// <summary>A value that is not a TFrom (null included) is passed as default(TFrom).</summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value is TFrom from ? from : default, targetType, parameter, culture);
        }

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.UI
{
    public enum MvxVisibility
    {
        Visible,
        Collapsed
    }
}

namespace MvvmCross.Plugin.Visibility
{
    /// <summary>true, or any other non-null value but false, is Visible; false and null are Collapsed.</summary>
    public class MvxVisibilityValueConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visible = value is bool b ? b : value != null;
            return visible ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
