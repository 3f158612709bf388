/*
 * Enlarges the text and size of controls placed directly in a WPF panel when the Appearance font
 * setting is Large or Very Large. SetChildFontSize picks size increments from that setting and
 * stores them in static fields. ResetFontOnChild then reads those fields for each child, so the
 * two steps must run in that order and all callers share the same values.
 */
using System.Windows;
using System.Windows.Controls;
using static MelbeMex.AppClass.PCLayoutINI;
using MelbeMex.User_Control;
using SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    public static class WindowUtilities
    {
        private static bool changeFontSize = false;
        /// <summary>
        /// Added to each resized control's Width. Only the Very Large case assigns it, so other
        /// settings leave whatever an earlier call stored.
        /// </summary>
        private static int btnWidthChange = 0;
        private static int btnHeightChange = 0;

        public static void SetChildFontSize(Panel p)
        {
            // Reset on every call so that a normal or unrecognised font size leaves the panel
            // untouched.
            changeFontSize = false;
            switch (Appearance.Instance.FontSize)
            {
                case "Large":
                    changeFontSize = true;
                    btnHeightChange = 8;
                    break;
                case "Very Large":
                    changeFontSize = true;
                    btnHeightChange = 12;
                    btnWidthChange = 10;
                    break;
            }
            
            // If the font size is large or very large, then we resize the controls on this win

            if (changeFontSize)
            {
                // Only direct children are visited; controls nested inside other panels are not
                // resized.
                foreach (object o in p.Children)
                {
                    ResetFontOnChild(o);
                }
            }
        }

        /// <summary>
        /// Handles Button, CheckBox, Label and textboxWithClear and ignores other child types. For
        /// Very Large, a 75 by 23 button becomes 85 by 35 and takes the font size from settings.
        /// </summary>
        private static void ResetFontOnChild(object o)
        {
            if(o is Button)
            {
                (o as Button).FontSize = settings.Font_Size;
                (o as Button).Width = (o as Button).Width + btnWidthChange;
                (o as Button).Height = (o as Button).Height + btnHeightChange;
                (o as Button).VerticalContentAlignment = VerticalAlignment.Top;
            }

            if (o is CheckBox)
            {
                (o as CheckBox).FontSize = settings.Font_Size;
                (o as CheckBox).Width = (o as CheckBox).Width + btnWidthChange;
                (o as CheckBox).Height = (o as CheckBox).Height + btnHeightChange;
                (o as CheckBox).VerticalContentAlignment = VerticalAlignment.Top;
            }

            if (o is Label)
            {
                (o as Label).FontSize = settings.Font_Size;
                (o as Label).Width = (o as Label).Width + btnWidthChange;
                (o as Label).Height = (o as Label).Height + btnHeightChange;
                (o as Label).VerticalContentAlignment = VerticalAlignment.Top;
            }

            if (o is textboxWithClear)
            {
                (o as textboxWithClear).FontSize = settings.Font_Size;
                (o as textboxWithClear).Width = (o as textboxWithClear).Width + btnWidthChange;
                (o as textboxWithClear).Height = (o as textboxWithClear).Height + btnHeightChange;
            }
        }
    }
}
