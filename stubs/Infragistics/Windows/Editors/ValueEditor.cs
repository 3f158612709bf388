// Stand-in for the control library's editor base (ValueEditor): shows a Value in a WPF TextBox (a CheckBox for true/false values) and turns the user's input back into a value.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// The library's ValueEditor is an abstract Control whose subclasses draw through templates.
    /// This stub is instead a concrete ContentControl that builds its own TextBox or CheckBox and
    /// puts it in Content.
    /// </summary>
    public class ValueEditor : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        private TextBox _textBox;

        private CheckBox _checkBox;

        private Type _valueType;

        private bool _fromInput;

        private bool _readOnly;

        /// <summary>
        /// In this stub ValueChanged is a plain CLR event, raised on the editor alone. The
        /// library's ValueChanged is a routed event, so an ancestor element can handle it too.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public ValueEditor()
        {
            IsTabStop = false;
            ShowEditor(typeof(object));
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>True when the last change of Value came from the user's typing or clicking.</summary>
        internal bool ChangedByUser { get; private set; }

        internal TextBox TextBox
        {
            get { return _textBox; }
        }

        internal Control InputElement
        {
            get { return (Control)_textBox ?? _checkBox; }
        }

        /// <summary>
        /// This property is internal in this stub, so only code in the same assembly can set it. In
        /// the library IsReadOnly is a public dependency property that can be bound or styled.
        /// </summary>
        internal bool IsReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                if (_textBox != null)
                {
                    _textBox.IsReadOnly = value;
                }
                if (_checkBox != null)
                {
                    _checkBox.IsEnabled = !value;
                }
            }
        }

        /// <summary>Shows a CheckBox for bool values, else a TextBox.</summary>
        internal void ShowEditor(Type valueType)
        {
            _valueType = valueType;
            Type underlying = Nullable.GetUnderlyingType(valueType) ?? valueType;
            if (underlying == typeof(bool))
            {
                _textBox = null;
                _checkBox = new CheckBox { IsThreeState = underlying != valueType, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                _checkBox.Click += CheckBox_Click;
                Content = _checkBox;
            }
            else
            {
                _checkBox = null;
                _textBox = new TextBox { BorderThickness = new Thickness(0), Background = Brushes.Transparent, VerticalContentAlignment = VerticalAlignment.Center };
                _textBox.TextChanged += TextBox_TextChanged;
                _textBox.PreviewTextInput += TextBox_PreviewTextInput;
                _textBox.GotKeyboardFocus += (s, e) => ShowValue();
                _textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                Content = _textBox;
            }
            IsReadOnly = _readOnly;
            ShowValue();
        }

        /// <summary>Focus given to the editor goes on to its TextBox or CheckBox.</summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && InputElement != null)
            {
                InputElement.Focus();
            }
        }

        /// <summary>Text to show for the value.</summary>
        protected virtual string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }

        /// <summary>Turns the user's text into a value of the editor's type; false when it can't be.</summary>
        protected virtual bool TryParse(string text, out object value)
        {
            value = null;
            Type underlying = Nullable.GetUnderlyingType(_valueType) ?? _valueType;
            if (underlying == typeof(object) || underlying == typeof(string))
            {
                value = text;
                return true;
            }
            if (text.Length == 0)
            {
                return !underlying.IsValueType || underlying != _valueType;
            }
            try
            {
                value = TypeDescriptor.GetConverter(underlying).ConvertFrom(null, CultureInfo.CurrentCulture, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Whether the typed character may go in at the caret; the base accepts all.</summary>
        protected virtual bool AcceptsInput(string newText)
        {
            return true;
        }

        /// <summary>Called on leaving the editor with text that could not become a value.</summary>
        protected virtual void OnInvalidText()
        {
            ShowValue();
        }

        internal void ShowValue()
        {
            _fromInput = true;
            try
            {
                if (_textBox != null)
                {
                    ShowText(FormatValue(Value));
                }
                if (_checkBox != null)
                {
                    object value = Value;
                    _checkBox.IsChecked = value is bool ? (bool?)(bool)value : null;
                }
            }
            finally
            {
                _fromInput = false;
            }
        }

        /// <summary>Puts text in the TextBox without treating it as user input.</summary>
        protected virtual void ShowText(string text)
        {
            if (_textBox.Text != text)
            {
                _textBox.Text = text;
            }
        }

        /// <summary>Puts text in the TextBox without it becoming the value.</summary>
        internal void ShowTextOnly(string text)
        {
            _fromInput = true;
            try
            {
                _textBox.Text = text;
            }
            finally
            {
                _fromInput = false;
            }
        }

        protected string InputText
        {
            get { return _textBox != null ? _textBox.Text : null; }
            set
            {
                if (_textBox != null)
                {
                    _textBox.Text = value;
                }
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor editor = (ValueEditor)d;
            editor.ChangedByUser = editor._fromInput;
            if (!editor._fromInput)
            {
                editor.ShowValue();
            }
            if (editor.ValueChanged != null)
            {
                editor.ValueChanged(editor, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
            }
        }

        private void SetValueFromInput(object value)
        {
            _fromInput = true;
            try
            {
                Value = value;
            }
            finally
            {
                _fromInput = false;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? isChecked = _checkBox.IsChecked;
            SetValueFromInput(isChecked.HasValue || _valueType != typeof(bool) ? (object)isChecked : false);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_fromInput)
            {
                return;
            }
            object value;
            if (TryParse(_textBox.Text, out value) && !Equals(value, Value))
            {
                SetValueFromInput(value);
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string text = _textBox.Text.Remove(_textBox.SelectionStart, _textBox.SelectionLength).Insert(_textBox.SelectionStart, e.Text);
            if (!AcceptsInput(text))
            {
                e.Handled = true;
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            object value;
            if (!TryParse(_textBox.Text, out value))
            {
                OnInvalidText();
            }
            else
            {
                ShowValue();
            }
        }
    }
}
