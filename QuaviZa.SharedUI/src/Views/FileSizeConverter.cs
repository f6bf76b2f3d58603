/*
 * Formats an integer byte count as a whole-number B, KB or MB string for Xamarin.Forms bindings.
 * Converting back is not supported.
 */
using System;
using Xamarin.Forms;
using Client.Core.ViewModels;

using System.Globalization;

namespace QuaviZa.SharedUI.Views
{
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int, so a null or any other type throws.
            var copy = (int)value;
            if (copy >= 1024 && copy < 1048576)
            {
                // Integer division truncates, so 1536 shows as 1 KB and 1048575 as 1023 KB.
                return copy / 1024 + " KB";
            }
            else if (copy >= 1048576)
               return copy/1024/1024 + " MB";
            else
                return copy + " B";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
