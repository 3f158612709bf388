/*
 * Shows a popup whose button passes either an owner and accession pair or a study key to the
 * caller's onClick callback. Which pair is sent depends on the constructor used, and the owner
 * pair wins whenever owner is non-empty. The window closes unless the callback returns true, in
 * which case it stays open and shows its error label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyroTec.Common;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for IncomingStudyPopup.xaml
    /// </summary>
    public partial class IncomingStudyPopup : Window
    {
        private string owner;
        private string Acc;
        private string studyKey;
        public Func<string, string, bool> onClick;
        public IncomingStudyPopup()
        {
            InitializeComponent();
            Owner = Functions.GetOwnerWindow();
        }

        public IncomingStudyPopup(string owner_in, string acc)
            : this()
        {
            owner = owner_in;
            Acc = acc;
        }

        public IncomingStudyPopup(string studyK)
            : this()
        {
            studyKey = studyK;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (onClick != null)
            {
                bool flag = false;
                if (!string.IsNullOrEmpty(owner))
                {
                    flag = onClick(owner, Acc);
                }
                else
                {
                    flag = onClick(studyKey, "");
                }

                // A true result from the callback keeps the window open with the error label
                // visible. With no callback set, the click simply closes the window.
                if (flag)
                {
                    lblerror.Visibility = Visibility.Visible;
                }
                else
                {
                    Close();
                }
            }
            else
            {
                Close();
            }
        }
    }
}
