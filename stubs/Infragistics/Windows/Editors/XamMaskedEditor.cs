// Stand-in for the control library's masked text editor (XamMaskedEditor): a WPF TextBox whose input follows a mask ("9999": digits only) and a ValueConstraint.
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Windows.Editors
{
    public class XamMaskedEditor : ValueEditor
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(XamMaskedEditor),
            new FrameworkPropertyMetadata(null));

        private string _nullText;

        private bool _showingNullText;

        public XamMaskedEditor()
        {
            InvalidValueBehavior = InvalidValueBehavior.DisplayErrorMessage;
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>The text as typed; setting it is as if the user typed it.</summary>
        public string Text
        {
            get { return _showingNullText ? string.Empty : InputText; }
            set
            {
                _showingNullText = false;
                TextBox.Foreground = SystemColors.ControlTextBrush;
                InputText = value ?? string.Empty;
                ShowNullText();
            }
        }

        /// <summary>Shown greyed while the editor has no value and no focus.</summary>
        public string NullText
        {
            get { return _nullText; }
            set
            {
                _nullText = value;
                ShowNullText();
            }
        }

        public ValueConstraint ValueConstraint { get; set; }

        public InvalidValueBehavior InvalidValueBehavior { get; set; }

        protected override bool TryParse(string text, out object value)
        {
            if (!FitsMask(text, true))
            {
                value = null;
                return false;
            }
            if (ValueConstraint != null)
            {
                return ValueConstraint.TryParse(text, out value);
            }
            value = text.Length == 0 ? null : text;
            return true;
        }

        protected override bool AcceptsInput(string newText)
        {
            return FitsMask(newText, false);
        }

        protected override void OnInvalidText()
        {
            if (InvalidValueBehavior == InvalidValueBehavior.DisplayErrorMessage)
            {
                MessageBox.Show("The value entered is not valid.");
            }
            base.OnInvalidText();
        }

        protected override void ShowText(string text)
        {
            _showingNullText = false;
            TextBox.Foreground = SystemColors.ControlTextBrush;
            base.ShowText(text);
            ShowNullText();
        }

        private void ShowNullText()
        {
            if (Value == null && !TextBox.IsKeyboardFocusWithin && !string.IsNullOrEmpty(_nullText) && InputText.Length == 0)
            {
                _showingNullText = true;
                TextBox.Foreground = Brushes.Gray;
                ShowTextOnly(_nullText);
            }
        }

        /// <summary>
        /// Checks text against the mask, one mask character per text character: 9, # and 0 take a
        /// digit, L and ? a letter, A and a a letter or digit, &amp; and C any character; any other
        /// mask character must appear as it is. With complete, the text may not stop short of a
        /// required (0, L, A, &amp;) position.
        /// </summary>
        private bool FitsMask(string text, bool complete)
        {
            string mask = Mask;
            if (string.IsNullOrEmpty(mask) || text.Length == 0 || _showingNullText)
            {
                return true;
            }
            if (text.Length > mask.Length)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                char m = mask[i];
                char c = text[i];
                bool ok;
                switch (m)
                {
                    case '9':
                    case '#':
                    case '0':
                        ok = char.IsDigit(c);
                        break;
                    case 'L':
                    case '?':
                        ok = char.IsLetter(c);
                        break;
                    case 'A':
                    case 'a':
                        ok = char.IsLetterOrDigit(c);
                        break;
                    case '&':
                    case 'C':
                        ok = true;
                        break;
                    default:
                        ok = c == m;
                        break;
                }
                if (!ok)
                {
                    return false;
                }
            }
            if (complete)
            {
                for (int i = text.Length; i < mask.Length; i++)
                {
                    if ("0LA&".IndexOf(mask[i]) >= 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
