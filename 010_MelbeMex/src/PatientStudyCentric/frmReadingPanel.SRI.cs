using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        /// <summary>
        /// SRI button: the study's newest structured report ("3330nnnn.ini", see SRIfuncs) is loaded
        /// into srExch from the settings folder: its auto-saved copy (owner~UID~3330nnnn.ini, written
        /// by the status poll) when there is one, else the file fetched from the server. Then the SR
        /// pane and the preview are shown; the status poll saves the report while it is selected.
        /// </summary>
        private void btnSRI_Click(object sender, RoutedEventArgs e)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("btnSRI_Click");
            try
            {
                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                {
                    return;
                }
                if (!m_CurrentReportSaved)
                {
                    SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString(315), "", false, false, true, "Yes", "No", "");
                    dlg.ShowDialog();
                    if (!dlg.IsOK)
                    {
                        return;
                    }
                }
                if (srExch == null)
                {
                    SRIrptFileName rptFile = SRIfuncs.GetCurrentStudySRIReport(studyFiles);
                    _inifile = rptFile.currentIni;
                    _signedSRIs = rptFile.collectionOfSignedSRI;
                    // A report signed before is edited as an addendum, else as a preliminary one.
                    iReportEnum = _signedSRIs != null ? settings.ReportEnum.Addendum : settings.ReportEnum.Prelim;
                    SRIiniPath = settings.INIPath + _inifile + ".ini";
                    Auto_sri = settings.INIPath + hc.Owner + "~" + hc.UID + "~" + _inifile + ".ini";
                    if (System.IO.File.Exists(Auto_sri))
                    {
                        System.IO.File.Copy(Auto_sri, SRIiniPath, true);
                    }
                    else if (MelbeMex.AppClass.Common.DownLoadFile(_inifile + ".ini", hc.Owner, hc.UID, hc.iStudyDate, settings.INIPath, true) < 0)
                    {
                        SyroTec.Logger.Instance.WriteToLogInformation("btnSRI_Click: no structured report " + _inifile);
                        return;
                    }
                    SrExchange sr = new SrExchange();
                    sr.gender = hc.Sex == "F" ? SrExchange.GenderType.female : (hc.Sex == "M" ? SrExchange.GenderType.male : SrExchange.GenderType.unknown);
                    sr.dob = hc.BirthDate;
                    sr.handlerQRC = settings.Hhandle.GetHandle;
                    sr.MRN = hc.MRN;
                    sr.studyDate = hc.StudyDateTime;
                    sr.username = settings.UserNameForRemarks;
                    sr.owner = hc.Owner;
                    sr.studyUID = hc.UID;
                    sr.dateFormat = SyroTec.Common.Functions.GetDateFormatMask(settings.DateFormatIndex);
                    sr.tmFormat = SyroTec.Common.Functions.GetTimeFormatMask(settings.TimeFormatIndex, settings.IsMilitary);
                    sr.Init(SRIiniPath);
                    curSRI = m_CurrentStudyReport?.FirstOrDefault(r => r.FileNameOnServer.StartsWith(_inifile, StringComparison.OrdinalIgnoreCase));
                    srExch = sr;
                }
                rptType = rptSelectType.SRI;
                setEditUCVisibility(false);
                ReloadSRIpreview(true, null, iReportEnum);
                m_utSRI.isPreviewOn = true;
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("btnSRI_Click", ex);
            }
        }

        /// <summary>
        /// Creates the structured-report pane once (below the report-type buttons) and a new
        /// preview of the loaded report; the pane shows the preview in the left frame while its
        /// Preview button is on. With no report loaded (srExch null) nothing is made. With bReload
        /// false an existing preview is kept. The preview's sign link stays off: the panel has no
        /// routine that signs a structured report.
        /// </summary>
        internal void ReloadSRIpreview(bool bReload, List<SRIimage> images, settings.ReportEnum reportEnum, bool enableSignLink = false)
        {
            if (srExch == null)
            {
                return;
            }
            if (rptsecLookup == null)
            {
                AssembleRptSecLookup();
            }

            if (m_utSRI == null)
            {
                m_utSRI = new SRImain(srExch, hc, reportEnum, m_ReportSigned, priorReportFrame, CurStudy_PCachePath, GetSRIpriors);
                m_utSRI.SetReadOnly += FrmReadingPanel_SetReadOnly;
                m_utSRI.UnsetReadOnly += FrmReadingPanel_UnsetReadOnly;
                m_utSRI.PluralityChanged = pluralityChanged;
                // The pane goes right below the report-type buttons, in the report column.
                DockPanel reportColumn = (DockPanel)reportTypeDock.Parent;
                DockPanel.SetDock(m_utSRI, Dock.Top);
                reportColumn.Children.Insert(reportColumn.Children.IndexOf(reportTypeDock) + 1, m_utSRI);
            }

            if (!bReload && preview != null)
            {
                return;
            }
            if (preview != null)
            {
                preview.Dispose();
            }
            preview = new previewpage(hc, srExch, rptsecLookup, images ?? imagesFiles, curSRI, reportEnum,
                logos ?? new List<string>(), CurStudy_PCachePath, _signedSRIs, enableSignLink);
            m_utSRI.preview = preview;
        }

        /// <summary>
        /// Gives every report of the loaded SR a preview section id: "section1", "section2", ...
        /// (the section divs of the preview template), addenda "addendumn1", ... . A table report
        /// takes the id of its first source section that has one; in OB flat mode the main
        /// findings and main OB reports take none and each of their group sections gets its own.
        /// </summary>
        private void AssembleRptSecLookup()
        {
            rptsecLookup = new Dictionary<Report, string>();
            if (srExch == null)
            {
                return;
            }

            int secnum = 0;
            int addnum = 0;
            foreach (Report rpt in srExch.reports.Where(x => x != null && x.secType != RptSection.SectType.unknown).ToList())
            {
                string str = "section" + (secnum + 1).ToString();
                if (rpt.secType == RptSection.SectType.addendum)
                {
                    // The preview numbers addendum sections on their own ("addendumn1", ...) and
                    // maps them onto the last signed reports in that order.
                    if (!rptsecLookup.ContainsKey(rpt))
                    {
                        rptsecLookup.Add(rpt, "addendumn" + (++addnum).ToString());
                    }
                    continue;
                }
                if (rpt.linkedTable != null)
                {
                    foreach (var s in rpt.linkedTable.SourceSections())
                    {
                        if (rptsecLookup.ContainsKey(s.report))
                        {
                            str = rptsecLookup[s.report];
                            break;
                        }
                    }
                }
                else if (srExch.SPSettings.obFlatMode && (rpt.linkedRptBase == srExch.mainFNDG || rpt.linkedRptBase == srExch.mainOB))
                {
                    RptSection rptsec = rpt.linkedRptBase as RptSection;
                    foreach (var g in rptsec.rptGroups)
                    {
                        RptSection rs = g.groupSection;
                        if (rs != null && !rptsecLookup.ContainsKey(rs.report))
                        {
                            rptsecLookup.Add(rs.report, "section" + (secnum + 1).ToString());
                            ++secnum;
                        }
                    }
                    continue;
                }

                if (!rptsecLookup.ContainsKey(rpt))
                {
                    rptsecLookup.Add(rpt, str);
                    secnum += 1;
                }
            }
        }

        /// <summary>
        /// The signed structured reports of the patient's other studies, for copying from a prior.
        /// </summary>
        private ObservableCollection<SRIprior> GetSRIpriors()
        {
            ObservableCollection<SRIprior> priors = new ObservableCollection<SRIprior>();
            if (m_ReportStudyResults == null)
            {
                return priors;
            }
            foreach (ReportStudyClass rs in m_ReportStudyResults.Values.Where(r => !r.bCurrentStudy))
            {
                DateTime studyDate;
                if (!DateTime.TryParse(rs.StudyDateTime, out studyDate))
                {
                    continue;
                }
                SRIrptFileName rptFile = SRIfuncs.GetCurrentStudySRIReport(JalmetixQRC.GetStudyFiles(settings.Hhandle, rs.Owner, rs.UID, studyDate));
                if (string.IsNullOrEmpty(rptFile.lastSignedIni))
                {
                    continue;
                }
                priors.Add(new SRIprior
                {
                    ininame = rptFile.lastSignedIni + ".ini",
                    rtfname = rptFile.lastSignedIni + ".RTF",
                    inipath = settings.INIPath.TrimEnd('\\'),
                    UID = rs.UID,
                    iStudyDate = rs.studyDate,
                    studydate = rs.StudyDateTime
                });
            }
            return priors;
        }
    }
}
