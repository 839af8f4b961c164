/*
 * Binding converter that ignores the bound value and returns the translated converter parameter,
 * letting XAML localize fixed text; ConvertBack always returns null.
 */
using System;
using System.Windows.Data;

namespace Installer.Localizer
{
    public class TranslateParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (parameter?.ToString()).Translate();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
