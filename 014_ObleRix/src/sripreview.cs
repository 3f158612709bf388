/*
 * Shows a report preview built from a copy of the exchange's ini file, so changes made for the
 * preview touch only the copy. The constructor loads a second SrExchange from the copy. It fills
 * that exchange with fixed patient data, generated OB exams and numbered input values, marks every
 * entry selected and saves it. It then downloads logos, maps reports to section names, and hands
 * everything to a previewpage shown in the frame. Closing deletes the copy and disposes the
 * duplicate exchange. Print converts the original exchange's html file to rtf through the page.
 */
namespace ObleRix {
    using SRExchange;
    using SyroTec.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Z = ZTable;

    public partial class SRIPreview : Window {

        /// <summary>
        /// Maps each report to a name of the form "sectionN"; AssembleRptSecLookup fills it and
        /// previewpage receives it.
        /// </summary>
        Dictionary<Report, string> rptsecLookup;
        /// <summary>
        /// Shared with PopulateOB: the number of months before now given to the next studydate
        /// field, decremented after each one is set.
        /// </summary>
        int iMonthCount;
        SrExchange srxDup;
        SrExchange srxOriginal;
        previewpage pp;
        string iniDupFile;
        public SRIPreview() : base() {
            InitializeComponent();
        }
        public SRIPreview(PreviewOptions previewOpt) : this() {
            srxOriginal = previewOpt.m_srx;


            StudyClass s = InitAStudyClass(srxOriginal.IsOBFetalMode());


            //when preview is closed, delete the temporary ini file
            iniDupFile = srxOriginal.iniFilePath.Replace(".ini", "_SRDtmp.ini");
            // The true argument overwrites a copy left by an earlier preview. Replace changes
            // every ".ini" in the path, e.g. "a.ini" becomes "a_SRDtmp.ini".
            File.Copy (srxOriginal.iniFilePath,iniDupFile, true);

            srxDup = new SrExchange(iniDupFile , false);
            //the next is important because if not sets it to false in neutral messages
            srxDup.designerPreviewMode = true;

            srxDup.designerSpellCheckMode = previewOpt.chkSpellCheckMode.IsChecked.Value;
            srxDup.designerPreviewMenuStrings = previewOpt.chkShowMenu.IsChecked.Value;


            // Fixed patient and study values written into the duplicate so the rendered report has
            // content in these fields.
            srxDup.technician = "Tech/Sono";
            srxDup.patientLocation = "Location";
            srxDup.patientHeight = 123;
            srxDup.patientWeight = 101;
            srxDup.patientHRate = 90;
            srxDup.orderPhys = "Ordering Phys.";
            srxDup.patientBP = "110/70";
            srxDup.AcctNumber = "Account #";
            srxDup.BSA = 50;
            srxDup.studyDate = DateTime.Now;

            if(srxDup.IsOBFetalMode()) {
                Z.OB ob = new Z.OB();
                // LMP is five months and CD six months before now; the current exam's EDC argument
                // is DateTime.MinValue.
                srxDup.LMP = DateTime.Now.AddMonths(-5); //5 months Prior to the exam
                srxDup.CD = DateTime.Now.AddMonths(-6);
                // Zero gives the current exam's first studydate field today's date.
                iMonthCount = 0;
                PopulateOB(ob, srxDup.LMP.Value, srxDup.CD.Value, DateTime.MinValue);
                srxDup.OB = ob;
                List<Z.OB> priorOBexams = new List<Z.OB>();
                // With one studydate field per OB, the first prior exam is dated two months back
                // and the second one month back, because PopulateOB decrements after each.
                iMonthCount = 2; //2 months prior to the exams
                if(previewOpt.chkShowMeasurements.IsChecked.Value) {
                    for(int i = 0; i < 2; ++i) {
                        Z.OB priorOB = new Z.OB();
                        // includeOB2 is false, so the prior exams get no OB2 part; both use the
                        // same LMP and CD as the current exam.
                        InitOBPrior(priorOB, false, 
                                    srxDup.LMP.Value , srxDup.CD.Value, DateTime.MinValue, DateTime.MinValue);
                        priorOBexams.Add(priorOB);
                    }
                }
                // Assigned even when measurements are unchecked, in which case the list is empty.
                SRIOB.priorOBExam = priorOBexams;
                //additional OB Test
                srxDup.GAMethod = "US[A]"; //1st GA for II trimester lead
            } 



            //set up a series of unique values  to help creat the preview entries
            if(!srxDup.IsOBFetalMode() || srxDup.PPSettings.MixedOB==1 || srxDup.SPSettings.obFlatMode) {
                // Used for non-OB reports, mixed OB, or flat OB mode. Every inputbox or MMR entry
                // across all sections gets the next number in order, so the first is "1.1", then
                // "2.1", "3.1" and so on.
                float num = 1.1f;
                foreach(var r in srxDup.rptSections) {
                    r.preReqEntries.Clear ();    // to avoid pre-requisit message
                    foreach(var e in r.rptAllEntries) {
                        if(e.controlType == RptEntry.ControlType.inputbox || e.entryType == RptEntry.EntryType.MMR) {
                            e.inputValue = num.ToString();
                            num += 1;
                        }
                    }
                }
            }


            // Every entry and every sub-entry is marked selected so all of them appear in the
            // preview. An exception stops only the remaining entries of that section.
            foreach (var r in srxDup.rptSections)
            {
                try
                {
                    foreach (var e in r.rptAllEntries)
                    {
                        if (e.rptSubEntries != null)
                        {
                            e.selected = true;
                            foreach (var se in e.rptSubEntries)
                            {
                                if (!se.selected)
                                {
                                    se.selected = true;

                                } 
                            }
                        }
                        if (!e.selected)
                        {
                            e.selected = true;
                        }

                        if (!e.selected && e.entryType == RptEntry.EntryType.BDR)
                        {
                            e.inputValue = "1";
                            e.selected = true;
                            if (!e.selected)
                            {
                                MessageBox.Show("Internal Problem setting SELECTION", "Please Contact Tech Support", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }

            }
            // The duplicate is saved only after all the edits above, and before it is handed to
            // previewpage.
            srxDup.Save(true, "", false);

            List<string> logos = new List<string>();
            // Logos are gathered only for the SRI style. Each file is downloaded into TEMPPATH,
            // and only files whose download returns true are added. Each path is TEMPPATH and the
            // file name joined directly.
            if(previewOpt.rbSRIStyle.IsChecked.Value) {
                if(srxDup.reportLogos != null && srxDup.reportLogos.Length > 0) {
                    string msg = "";
                    foreach(var f in srxDup.reportLogos) {
                        if(SyroTec.Utils.GetSetSettingfile.DownloadFile(s.Owner, f, SyroTec.Settings.settings.TEMPPATH, ref msg, "")) {
                            logos.Add(SyroTec.Settings.settings.TEMPPATH + f);
                        }
                    }
                }
            }

            // Must run before previewpage is constructed, because the page takes the filled
            // lookup.
            AssembleRptSecLookup(srxDup);
            pp = new previewpage(s, srxDup, rptsecLookup , logos, previewOpt);
            previewFrame.Navigate(pp);
        }


        /// <summary>
        /// Fills the exam through PopulateOB; an OB2 part is added only when includeOB2 is set,
        /// with EDD as its EddbyLMP.
        /// </summary>
        void InitOBPrior(Z.OB priorOB, bool includeOB2, DateTime lmp , DateTime CD ,DateTime EDC, DateTime EDD) {
            PopulateOB(priorOB, lmp, CD, EDC);
            if(includeOB2) {
                priorOB.ob2 = new Z.OB2();
                PopulateOB2(priorOB.ob2, EDD);
            }
        }


        /// <summary>
        /// Walks the public fields by reflection, and i counts every field, not only matching ones.
        /// A value-type field whose first generic argument is float, such as float?, gets i + 1.1,
        /// so the field at index 3 gets 4.1. Date fields are matched by name in order lmp, cd, edd,
        /// studydate, so a name containing both "lmp" and "cd" gets lmp. A field named plurality
        /// gets 1. Always returns 1.
        /// </summary>
        int PopulateOB( Z.OB ob , DateTime lmp , DateTime CD , DateTime EDC) {
            ob.AssignedMethod = "GA by US";
            FieldInfo[] fi = ob.GetType().GetFields();
            for(int i = 0; i < fi.Length; i++) {
                var v = fi[i];
                if(v.IsPublic) {
                    if(v.FieldType.GenericTypeArguments.Count() > 0 && v.FieldType.GenericTypeArguments[0] == typeof(float) && v.FieldType.IsValueType) {
                        v.SetValue(ob, (float)(i + 1.1f));
                    }
                    else if(v.FieldType == typeof(DateTime) || v.FieldType == typeof(DateTime?)) {
                        if(v.Name.ToLower().Contains("lmp")) {
                            v.SetValue(ob, lmp);
                        }
                        else if(v.Name.ToLower().Contains("cd")) {
                            v.SetValue(ob, CD);
                        }
                        else if(v.Name.ToLower().Contains("edd")) {
                            v.SetValue(ob, EDC);
                        }
                        else if(v.Name.ToLower().Contains("studydate")) {
                            // Each studydate field moves the next one a month closer to now.
                            v.SetValue(ob, DateTime.Now.AddMonths(-iMonthCount));
                            iMonthCount-= 1;
                        }
                    }
                    else if(v.Name.ToLower() == "plurality")
                    {
                        v.SetValue(ob , 1);
                    }

                }
            }
            return 1;
        }

        /// <summary>
        /// Only float? fields get index-based values; of the date fields only EddbyLMP is set.
        /// </summary>
        static int PopulateOB2(Z.OB2 ob2 , DateTime EDD) {
            // Index i counts all public fields, so a float? field at index 2 gets 3.1 whatever the
            // types of the fields before it.
            FieldInfo[] fi = ob2.GetType().GetFields();
            for(int i = 0; i < fi.Length; i++) {
                var v = fi[i];
                if(v.FieldType == typeof(float?) && v.FieldType.IsValueType) {
                    v.SetValue(ob2, (float?)(i + 1.1f));
                }
                else if(v.FieldType == typeof(DateTime?)) {
                    if(v.Name.Equals("EddbyLMP")) {
                        ob2.EddbyLMP = EDD;
                    }
                }
            }
            return 1;
        }





        /// <summary>
        /// Sex is "F" in OB fetal mode and "M" otherwise. The birth date is 25 years and then one
        /// more month before now. Owner comes from settings and is later used for logo downloads.
        /// </summary>
        StudyClass InitAStudyClass(bool isOBFetal) {
            StudyClass s = new StudyClass {
                Accession = "Accession",
                MRN = "medicalrecno", Firstname = "FirstNm", MI = "X", Lastname = "lastNM", accountID = "AcctNo",

                ReadingMD = "Reading M.D.", ReferMD = "Refer M.D."
            };
            s.Sex  = isOBFetal?"F":"M";
            int iYrs = 25;
            DateTime d = DateTime.Now;
            s.SetStudyDateTime(d);
            s.Accession="Accession";
            d = d.AddYears(-iYrs);
            d= d.AddMonths(-1);
            s.BirthDate = d;
            s.Owner = SyroTec.Settings.settings.OWNER;
            return s;
        }
        /// <summary>
        /// Only reports whose secType isn't unknown are named, in list order, and a report already
        /// in the map keeps its first name. A report linked to a table takes the name of the first
        /// source section already mapped. Every misc report shares the first misc report's name. In
        /// flat OB mode, the main findings and main OB reports are skipped, and each of their group
        /// sections gets its own number instead.
        /// </summary>
        void AssembleRptSecLookup(SrExchange srExch) {

            rptsecLookup = new Dictionary<Report, string>(); //key is Report name value is for string ex. key=this.heartSec ,value=section1...so on

            List<Report> rl = srExch.reports.Where(x => x.secType != RptSection.SectType.unknown).ToList();
            int secnum = 0;
            string otherSectionName = String.Empty;
            foreach(var rpt in rl ) {
                if(rpt != null) {
                    RptSection rptsec = rpt.linkedRptBase as RptSection ; //used to check if observations or recommand. already assigned a sec number.. if not,it'll go in else part.. below
                    // secnum counts names added so far, so after two additions str is "section3".
                    string str = "section" + (secnum + 1).ToString();
                    if(rpt.linkedTable != null) {
                        foreach(var s in rpt.linkedTable.SourceSections()) {
                            if(rptsecLookup.ContainsKey(s.report)) {
                                str = rptsecLookup[s.report];
                                break;
                            }
                        }
                    }
                    else {
                        if (rpt.secType == RptSection.SectType.misc)
                        {
                            if (!String.IsNullOrEmpty(otherSectionName))
                            {
                                // secnum still increases when a later misc report is added under
                                // the shared name. With the first misc report as "section2", a
                                // second misc report also gets "section2", and the next report
                                // becomes "section4".
                                str = otherSectionName;
                            }
                            else
                            {
                                otherSectionName = str;
                            }                        
                        }

                        if (srExch.SPSettings.obFlatMode) {
                            if(rpt.linkedRptBase == srExch.mainFNDG || rpt.linkedRptBase == srExch.mainOB) {
                                foreach(var g in rptsec.rptGroups) {
                                    RptSection rs = g.groupSection;
                                    if(rs!= null && !rptsecLookup.ContainsKey(rs.report)) {
                                        str = "section" + (secnum + 1).ToString();
                                        rptsecLookup.Add(rs.report , str );
                                        ++secnum;
                                    }
                                }
                                // Skips adding the main report itself; only its group sections
                                // were added.
                                continue;
                            }
                        }
                    }
                    if(!rptsecLookup.ContainsKey(rpt)) {

                        rptsecLookup.Add(rpt, str);
                        secnum += 1;
                    }

                }
            }
        }

        /// <summary>
        /// Delete errors on the copied ini are ignored so that closing continues. The page is
        /// closed and the duplicate exchange disposed before the window closes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e) {

            if(!string.IsNullOrEmpty(iniDupFile) && File.Exists(iniDupFile)) {
                try{
                    File.Delete(iniDupFile);
                }
                catch {

                }
            }
            pp.Close();
            pp = null;

            if(srxDup!=null) {
                srxDup.Dispose();
            }
            srxDup= null;
            this.Close();
        }




        /// <summary>
        /// save the report to an rtf file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            //first get the ORIGIINAL html file   (should exist)
            string origHtmlFile = this.srxOriginal.iniFilePath.Replace(".ini", "_SRD.html");

            // For "x_SRD.html" this gives "x_SRD.rtf", used only as the dialog's default file
            // name.
            string rtfFile = origHtmlFile.Replace(".html", ".rtf");

            System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();

            saveFileDlg.Filter = "RTF document|*.rtf";
            saveFileDlg.Title = "Save Preview to an RTF File";
            saveFileDlg.DefaultExt = "*.rtf";
            saveFileDlg.CheckPathExists = true;
            saveFileDlg.FileName = System.IO.Path.GetFileName(rtfFile);

            // The conversion reads the original exchange's html, not the duplicate's, and the
            // message shown depends on getHTMLConvertRtf's result.
            if(saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && saveFileDlg.FileName != "") {
                if(this.pp.getHTMLConvertRtf(origHtmlFile, saveFileDlg.FileName)) {
                    MessageBox.Show("File SAVED " + saveFileDlg.FileName, "Success",MessageBoxButton.OK ,MessageBoxImage.Information );
                }
                else {
                    MessageBox.Show("File error " + saveFileDlg.FileName, "Failure", MessageBoxButton.OK, MessageBoxImage.Error);
                };
            }
        }

    }
}
