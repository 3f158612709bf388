/*
 * Lets the user choose which report entries are carried over as copy-priors and saves the choice
 * in the "CopyPrior" ini section. The constructor drops wall-motion sections when wall motion is
 * on, perfusion sections when perfusion analysis is on, and sections of unsuitable types. The
 * sections left are wrapped in SRI, whose section names fill the section list. Selecting sections
 * adds their input entries to a collection shown in the measurement list. Loading restores the
 * saved choice, OK rewrites it and reloads the exchange's copy-prior data, and Cancel asks for
 * confirmation when selections changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Xml.Linq;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmCopyPriors.xaml
    /// </summary>
    public partial class frmCopyPriors : Window
    {
        SrExchange _srExch;
        /// <summary>
        /// Set by every section selection change and cleared after the saved choice is restored on
        /// load, so Cancel confirms only after a user change.
        /// </summary>
        bool dirty = false;
        /// <summary>
        /// Entries offered in listBoxMeasurement, bound as its DataContext; it grows and shrinks as
        /// sections are selected and deselected.
        /// </summary>
        ObservableCollection<RptEntry> selectedEntries;
        SRI SRIdata;
        BindingList<RptSection> sections;

        public frmCopyPriors()
        {
            InitializeComponent();

        }
        public frmCopyPriors(SrExchange srExch)
            : this()
        {
            _srExch = srExch;
            sections = new BindingList<RptSection>();
            // sections receives each defined section except those collected into preSecs below;
            // with no defined sections it stays empty.
            var ss = _srExch.sectionsAsDefined;

            if (ss != null)
            {
                List<RptSection> preSecs = new List<RptSection>();
                if (srExch.wallMotion == true)
                {
                    foreach (RptSection rs in ss)
                          {
                                if (srExch.isWallMotion(rs.menuString) == true)
                                {
                                    preSecs.Add(rs);
                                }
                          }

                }
                if (srExch.perfAnalysis == true)
                {
                    foreach (RptSection rs in ss)
                    {
                         if (srExch.isPerfusionSection(rs.menuString) == true)
                         {
                              preSecs.Add(rs);
                         }
                    }
                }
                // Enum order decides the type test: sections of type measurment, or of any type
                // from finding through conclusion inclusive, are kept, and every other type is
                // excluded.
                foreach (RptSection rs in ss)
                {
                    RptSection.SectType rst = rs.secType;
                    if (rst != RptSection.SectType.measurment &&
                        (rst < RptSection.SectType.finding || rst > RptSection.SectType.conclusion)
                    )
                    {
                        preSecs.Add(rs);
                    }
                }
                foreach (RptSection rs in ss)
                {
                    if (!preSecs.Contains(rs))
                    {
                        sections.Add(rs);
                    }
                }
            }
            
            // The section list shows SectionNames, and the selection handler looks up EntryDic by
            // the selected item's text.
            SRIdata = new SRI(sections);

            this.listBoxSection.DataContext = SRIdata.SectionNames;
            selectedEntries = new ObservableCollection<RptEntry>();
            this.listBoxMeasurement.DataContext = selectedEntries;

        }

        /// <summary>
        /// For the section in e.AddedItems[0], adds its multiselection, radiobutton and inputbox
        /// entries, skipping menu text that contains "free text" or "---" in any letter case;
        /// entries with a null menuString are kept. For the section in e.RemovedItems[0], removes
        /// its entries.
        /// </summary>
        private void listBoxSection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                dirty = true;

                if (e.AddedItems.Count > 0)
                {
                    foreach (RptEntry re in SRIdata.EntryDic[e.AddedItems[0].ToString()].rptAllEntries)
                    {
                        if( re.controlType == RptEntry.ControlType.multiselection || 
                            re.controlType == RptEntry.ControlType.radiobutton ||
                            re.controlType == RptEntry.ControlType.inputbox )
                        {
                           if( re.menuString != null )
                           {
                              if (re.menuString.ToLower().Contains("free text")) continue;
                              if (re.menuString.ToLower().Contains("---")) continue;
                           }
                            selectedEntries.Add( re );
                        }
                    }
                }
                if (e.RemovedItems.Count > 0)
                {
                    foreach (RptEntry re in SRIdata.EntryDic[e.RemovedItems[0].ToString()].rptAllEntries)
                    {
                        if (selectedEntries.Contains( re))
                        {
                            selectedEntries.Remove( re);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adding a section name to SelectedItems raises SelectionChanged, which fills
        /// selectedEntries, so the inner loop can then match that section's entries by menuString.
        /// Only the first entry with a matching menuString is selected. dirty is cleared at the end
        /// because these selections set it.
        /// </summary>
        private void frmCopyPriors_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sections == null || listBoxSection.HasItems == false)
                {
                    return;
                }

                if (_srExch.requestedCopyPrior != null && _srExch.requestedCopyPrior.Keys.Count > 0)
                {
                    foreach (string sKey in _srExch.requestedCopyPrior.Keys)
                    {
                        // A saved section id that is no longer offered is skipped.
                        RptSection rs = sections.FirstOrDefault(rsk => rsk.section.Equals(sKey));
                        if (rs == null) continue;

                        listBoxSection.SelectedItems.Add(rs.menuString);
                        List<string> sREs = _srExch.requestedCopyPrior[sKey];
                        foreach (string sRE in sREs)
                        {
                            if (selectedEntries.Count == 0) break;
                            if (selectedEntries.Any(re => string.Equals(re.menuString, sRE)))
                            {
                                RptEntry matchedEntry = selectedEntries.First(re => string.Equals(re.menuString, sRE));
                                if( matchedEntry != null )
                                   listBoxMeasurement.SelectedItems.Add(matchedEntry);
                            }
                        }
                    }
                }
                dirty = false;

            }
            catch
            {
            }

        }

        /// <summary>
        /// The "CopyPrior" section is cleaned first. When at least one entry is selected, it is
        /// recreated with one key per entry, the CopyPriors setting and the General "CopyPriorsBtn"
        /// value are turned on, the file is saved and the exchange reloads its copy-prior data.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _srExch.iniFile.CleanSection("CopyPrior", false);
            IList selectedItems = this.listBoxMeasurement.SelectedItems;
            if (selectedItems != null)
            {
                if (selectedItems.Count > 0)
                {
                    _srExch.iniFile.AddSection("CopyPrior");
                    int index = 1;
                    foreach (RptEntry re in selectedItems)
                    {
                        if (re.menuString == null) continue;
                        // Keys join the entry's section id and a three-digit counter shared across
                        // sections, so for section "Echo" the first two entries written give
                        // "Echo_001" and "Echo_002". An entry with a null menuString is skipped
                        // before the counter advances, so the numbers have no gaps.
                        string sKey = re.realSection.section + "_" + string.Format("{0:D3}", index++);
                        string sValue = re.menuString.Trim();
                        _srExch.iniFile.WriteValue(sKey, "CopyPrior", sValue);
                    }

                    _srExch.SSettings.CopyPriors = true;
                    _srExch.iniFile.WriteValue("CopyPriorsBtn", "General", "1");
                    _srExch.iniFile.Save("");
                    _srExch.ReinitCopyPriors();
                }
            }

            this.Close();
        }
 
        /// <summary>
        /// Closes at once when nothing changed; otherwise it closes only if the confirmation dialog
        /// was not cancelled. Nothing is written to the ini file on this path.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (dirty)
            {
                SyroTec.Common.frmDialog dia = new SyroTec.Common.frmDialog("Unsaved Changed, continue?", "", false, true, false, "OK", "", "CANCEL");
                dia.ShowDialog();
                if (dia.IsCancel)
                {
                    return;
                }
            }
            this.Close();
        }
    }
}
