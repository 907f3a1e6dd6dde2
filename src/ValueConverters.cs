/*
 * Two one-way XAML value converters: one turns a DateTime into text through
 * Helpers.General.DateToText with a fixed prefix, the other returns false for numeric zero, null
 * or blank text and true otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evvonia
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws for anything other than a DateTime, including null.
            return Helpers.General.DateToText((DateTime)value, "Seit ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class HideIfEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only these six numeric types are compared with zero; a short or byte zero falls to
            // the text check, where "0" is not blank and gives true.
            if (value is int || value is uint || value is long || value is float || value is double || value is decimal)
            {
                try
                {
                    return (System.Convert.ToDouble(value) == 0 ? false : true);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                // Empty or whitespace-only text, such as "  ", gives false, as does null.
                return (value == null || string.IsNullOrWhiteSpace(value.ToString()) ? false : true);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
