/*
 * Completion page view bound to its view model, plus a multi-binding converter deciding whether
 * the email error is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Installer.Helpers;
using Installer.Interfaces.Views;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class CompleteView : UserControl, ICompleteView
    {
        public CompleteView(CompleteViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }

    /// <summary>
    /// Shows the email error once validation is on (IsMailValidationEnabled, Email) and the address is not valid.
    /// </summary>
    public class EmailErrorVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true in the first binding turns validation on; any other value,
            // including an unset binding, collapses the error. With [true, text], the error shows
            // when WebHelper.IsEmailValid rejects the text.
            return values[0] is true && !WebHelper.IsEmailValid(values[1] as string) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding that tries to convert back throws here.
            throw new NotSupportedException();
        }
    }
}
