/*
 * Builds the lookup tables that the section designer works from, out of a list of report sections.
 * ConstructSRIData indexes each section that has a non-empty menu string by that string in
 * EntryDic and records its section type in secTypeName. The constructor runs it first and then
 * copies the keys into SectionNames, which is the collection the section grid binds to.
 * SectionNames is a copy made at construction, so later changes to EntryDic do not reach it.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObleRix
{
    using SyroTec.Common;
    using SyroTec.Settings;
    using SRExchange;

    public class SRI
    {
        private object debuglock = new object();

        ObservableCollection<String> sectionNames;
        public ObservableCollection<String> SectionNames
        {
            set { this.sectionNames = value; }
            get { return this.sectionNames; }
        }

        /// <summary>
        /// Shown code neither reads nor writes this map.
        /// </summary>
        Dictionary<string, string> sectionMap = new Dictionary<string, string>();    // Rpt Section names setting map from mac

        /// <summary>
        /// Unlike entryDic, this map is not cleared when ConstructSRIData runs again, so names from
        /// an earlier call stay in it.
        /// </summary>
        public Dictionary<String, RptSection.SectType> secTypeName = new Dictionary<string, RptSection.SectType>();

        string debugtrace = "";

        /// <summary>
        /// Keyed by each section's menu string. Callers change the key themselves when a section is
        /// renamed.
        /// </summary>
        private  Dictionary<string, RptSection> entryDic;
        public Dictionary<string, RptSection> EntryDic
        {
            set { this.entryDic = value; }
            get { return this.entryDic; }
        }
        System.ComponentModel.BindingList<RptSection> rptSections;

        public SRI(System.ComponentModel.BindingList<RptSection> _rptSections)
        {
            rptSections = _rptSections;
            ConstructSRIData(rptSections);
            SectionNames = new ObservableCollection<string>(entryDic.Keys.ToList());
        }

        public void ConstructSRIData(System.ComponentModel.BindingList<RptSection> rptSections)
        {
            // A fresh dictionary on every call, so sections removed from the list since the last
            // call drop out of the index.
            entryDic = new Dictionary<string, RptSection>(); 
           foreach(var section in rptSections )
            {
                // Sections with a null or empty menu string get no index entry, no type entry and
                // no row in the grid.
                if (string.IsNullOrEmpty(section.menuString)) continue;
                // Dictionary.Add throws on a key it already holds, so two sections with the same
                // menu string stop construction here.
                entryDic.Add(section.menuString,section);
                // The first type recorded for a name is kept; a later section or call with that
                // name does not replace it.
                if (secTypeName.Keys.Contains(section.menuString)) continue;
                secTypeName.Add(section.menuString, section.secType);
            }
        }
    }
}
