// Stand-in for the control library's colour picker (XamColorPicker): a drop-down of the named WPF colours (plus the colour it was given) whose choice is SelectedColor.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// This stub offers only the named WPF colours in a plain drop-down, plus any colour assigned
    /// to SelectedColor. The library's picker instead has its own palettes and colour editor.
    /// </summary>
    public class XamColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(XamColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public XamColorPicker()
        {
            foreach (Color color in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (Color)p.GetValue(null, null)).Distinct())
            {
                Items.Add(color);
            }
            // Each entry shows a swatch of its colour.
            FrameworkElementFactory swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(FrameworkElement.WidthProperty, 60.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 14.0);
            swatch.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding { Converter = new BrushOfColor() });
            ItemTemplate = new DataTemplate { VisualTree = swatch };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color)
            {
                SelectedColor = (Color)SelectedItem;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamColorPicker picker = (XamColorPicker)d;
            Color? color = (Color?)e.NewValue;
            if (color.HasValue && !picker.Items.Contains(color.Value))
            {
                picker.Items.Add(color.Value);
            }
            picker.SelectedItem = color.HasValue ? (object)color.Value : null;
        }

        private class BrushOfColor : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is Color ? new SolidColorBrush((Color)value) : null;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
