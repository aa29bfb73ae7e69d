/*
 * Turns a base64 string from a binding into an image and converts in one direction only.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace IxvoZa.Core.Converters
{
    public class ConvertBase64ParaImagem : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string base64 = value as string;
            if (string.IsNullOrEmpty(base64))
                return null;

            // Malformed base64 throws a FormatException here. The decoded bytes are shared, and
            // each stream request gets a new MemoryStream over them.
            byte[] bytes = System.Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
