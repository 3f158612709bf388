/*
 * Builds one check box per entry of settings.MODALITYLIST at construction, in list order, inside a
 * wrapping panel. SetModalityList checks exactly the boxes whose text is in the given list and
 * unchecks the rest, and iModalityList ORs the values that GetModalityValueFromString returns for
 * the checked texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SyroTec.Utils;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// One check box per modality of settings.MODALITYLIST; iModalityList is the modality bits of
    /// the checked ones.
    /// </summary>
    public class ModalityLong : UserControl
    {
        WrapPanel m_panel = new WrapPanel();

        public ModalityLong()
        {
            foreach (string modality in SyroTec.Settings.settings.MODALITYLIST)
                m_panel.Children.Add(new CheckBox { Content = modality, Margin = new Thickness(2) });
            Content = m_panel;
        }

        public void SetModalityList(List<string> modalities)
        {
            // Matching is by exact text, and modalities must not be null.
            foreach (CheckBox modality in m_panel.Children)
                modality.IsChecked = modalities.Contains((string)modality.Content);
        }

        public ulong iModalityList
        {
            get
            {
                // With no box checked the result is 0.
                ulong value = 0;
                foreach (CheckBox modality in m_panel.Children.OfType<CheckBox>().Where(c => c.IsChecked == true))
                    value |= JalmetixQRC_Patients.GetModalityValueFromString((string)modality.Content);
                return value;
            }
        }
    }
}
