/*
 * A measurement section that takes its selection state and linked sections from a pipe-separated
 * entry value. In the designer's OB fetal mode, it starts certain fetus and biometry menus hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SRExchange
{
    public class RptBiometrySection : RptSection
    {
        public override string isInitialVisible
        {
            get
            {
                // The menu name matters only in designer mode with OB fetal mode on. The check
                // lowercases it, so "Fetus D2" and "Biometry D1" both return "no", while empty
                // names and every other mode use the base value.
                if (srExch != null && srExch.designerMode)
                {
                    if (srExch.IsOBFetalMode())
                    {
                        if (String.IsNullOrEmpty(menuString))
                        {
                            return base.isInitialVisible;
                        }
                        var rptmenuString = menuString.ToLower();
                        if (rptmenuString.Equals("fetus d"))
                        {
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("fetus d"))
                        {   // Fetus D1/D2/D3
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("biometry d"))
                        {
                            return "no";
                        }
                    }
                }
                return base.isInitialVisible;
            }
            internal set
            {
                base.isInitialVisible = value;
            }
        }

        public RptBiometrySection()
        {
        }

        public RptBiometrySection(SrExchange srx, string sectionIn, bool opt, bool select, string entryValue)
        : base(srx, SectType.measurment, sectionIn, opt)
        {
            selected = select;
            // Linked sections are checked only when splitting on '|' gives at least five fields. A
            // null or empty value, or fewer fields, skips the check.
            if(!string.IsNullOrEmpty(entryValue))
            {
                var chopped = entryValue.Split('|');
                if (chopped.Count() > 4)
                {
                    CheckForLinkedSections(chopped);
                }
            }
        }
    }
}
