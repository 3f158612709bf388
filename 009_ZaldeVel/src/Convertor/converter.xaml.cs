/*
 * Pairs a XAML page whose code-behind only loads its markup with a value converter that passes
 * bound values through unchanged both ways, except that a null source value yields
 * Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZaldeVel.Convertor
{
    public partial class converter : System.Windows.Controls.Page
    {
        public converter()
        {
            InitializeComponent();
        }
    }

    internal class RecordToDisplayTextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing makes WPF keep the target's current value rather than show an
            // empty one.
            if (value == null)
            { return Binding.DoNothing; }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
