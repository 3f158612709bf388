/*
 * Maps an integer sharing status code to a small WPF Image for data binding. Convert picks an icon
 * file for codes 1 to 5, loads it as a BitmapImage from a relative pack URI and wraps it in an
 * Image 14 units wide. Null or non-Int32 input returns Binding.DoNothing, which leaves the target
 * unchanged. ConvertBack throws, so only one-way binding works.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;

namespace MelbeMex.Convertor
{
    public class SharingStatusConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType,
            Object parameter, CultureInfo culture)
        {
            // The exact type check also rejects other boxed numeric types, so a long or byte 1
            // gets no icon.
            if (value == null || value.GetType() != typeof(Int32))
                return Binding.DoNothing;

            Int32 size = 14;
            string filename = null;
           
            switch ((Int32)value)
            {
                case 1:
                    filename = "available.png";
                    break;

                case 2:
                    filename = "away.png";
                    break;

                case 3:
                    filename = "busy.png";
                    break;

                case 4:
                    filename = "offline.png";
                    break;

                case 5:
                    filename = "DoNotDisturb.png";
                    break;

                // Codes such as 0 or 6 return null, which clears the target rather than leaving it
                // alone.
                default:
                    return null;
            }

            // Relative pack path; the image must be a resource in the SyroTec assembly.
            filename = "/SyroTec;component/Images/" + filename;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(filename, UriKind.Relative);
            bitmap.EndInit();

            // A new Image is built on every call, so each bound target gets its own element.
            Image img = new Image();
            img.Width = size;
            img.Source = bitmap;
            return img;
        }

        public Object ConvertBack(Object value, Type targetType,
            Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
