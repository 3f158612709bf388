/*
 * Writes the settings form's current choices to the INI file at m_INIpath, and two values to the
 * local-machine registry, in one long pass. Values come from three places: controls on the form
 * read directly, option objects held by the form (general, appearance, priors, the follow-up,
 * DICOM and export collections, Dictation), and shared singletons such as
 * StudyGridFollowUp.Instance and PCLayoutINI.Report.Instance. Each group after the first is
 * skipped when its holder field is null. All writes sit in one try block, so the first exception
 * stops the remaining writes and shows an error dialog. ReadWriteINIfile.Save is called afterwards
 * in either case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using SyroTec.Settings;


using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;

using String = System.String;
using MelbeMex.AppClass;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>
    ///
    
    public partial class frmSettings : Window
    {

        /// <summary>
        /// Saves every section in a fixed order, with booleans written as "1"/"0" text and most
        /// other values in their string form. Along the way it also changes settings.notifyUpdate,
        /// settings.lastCheckVersion, settings.MaxSTATFixed and general.useLocalPush in memory, so
        /// those fields can already differ from before even when a later write fails.
        /// </summary>
        private void SaveSettingsInINIFile()
        {
            // This single try covers every group below, including priors, follow-up, DICOM, export
            // and dictation, so there is no rollback. Entries handed to SaveSectionValue before an
            // exception stay as written, and none after it are attempted.
            try
            {
                // buffer is reused only for the first three Power List values, each read from its
                // control just before it is written.
                String buffer;

                //Power List:
                buffer = ((Infragistics.Windows.Editors.ValueEditor)textPolling.maskedText).Value.ToString();
                // The polling duration is taken from the editor's typed Value rather than its Text
                // and stored in that value's ToString form. A null Value throws on ToString, so
                // the save ends at its very first entry.
                ReadWriteINIfile.SaveSectionValue("Power List", "PollingDuration", buffer, m_INIpath);

                // Unlike the polling field, the study count is taken from the raw masked Text, so
                // whatever characters the mask currently shows are written unchanged.
                buffer = textMaxStudy.maskedText.Text;
                ReadWriteINIfile.SaveSectionValue("Power List", "NumStudy", buffer, m_INIpath);

                // comboStartup needs a selection: with none, SelectedItem is null, ToString
                // throws, and the save stops after the two entries above.
                buffer = comboStartup.SelectedItem.ToString();
                // Both branches of the conditional yield the same text, so the selected item's
                // string, including the literal "Last Selected", is stored as it stands.
                ReadWriteINIfile.SaveSectionValue("Power List", "SearchButtonAtStartUp", (buffer == "Last Selected") ? "Last Selected" : buffer, m_INIpath);

                // A null inactivity value becomes an empty string, so the AutoLogin test and the
                // InactivityTimeLimit entry below both see "" instead of failing on ToString.
                string InactivityLimit = (((Infragistics.Windows.Editors.ValueEditor)textminuteLogoff.maskedText).Value == null) ? "" : ((Infragistics.Windows.Editors.ValueEditor)textminuteLogoff.maskedText).Value.ToString();
                // AutoLogin is "0" only when a real limit is set and auto renew is not ticked.
                // Examples: limit "15" with the box unticked gives "0", and "15" with it ticked
                // gives "1". A limit of "" or "0" gives "1" whatever the box says. An
                // indeterminate box (null) does not equal false, so it also gives "1".
                ReadWriteINIfile.SaveSectionValue("Power List", "AutoLogin",
                    (!InactivityLimit.Equals("") && !InactivityLimit.Equals("0") && chkautorenew.IsChecked == false) ? "0" : "1", m_INIpath);
                // The limit is stored as the same text the AutoLogin test used, so an empty editor
                // writes an empty InactivityTimeLimit value rather than "0".
                ReadWriteINIfile.SaveSectionValue("Power List", "InactivityTimeLimit", InactivityLimit, m_INIpath);

                // From here the Power List entries mirror fields of general. Each bool is written
                // as "1" for true and "0" for false, and non-bool fields are written as strings.
                ReadWriteINIfile.SaveSectionValue("Power List", "LoginRemarks", (general.PlaceUserNameRemark) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "FaxFromClient", (general.EnableFax) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "EmailFromClient", (general.EnableEmail) ? "1" : "0", m_INIpath);
                // The two reading-panel keys are stored inverted because the key names a disabled
                // state. An enabled panel (true) writes "0" and a disabled one writes "1". Keep
                // this inversion if either field or key is renamed.
                ReadWriteINIfile.SaveSectionValue("Power List", "Disable Reading Panel", (general.bReadingPanel) ? "0" : "1", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Disable ECG Reading Panel", (general.bECGReadingPanel) ? "0" : "1", m_INIpath);
                // reportyears is a value, not a flag, so it is written with ToString and not
                // mapped to "1"/"0".
                ReadWriteINIfile.SaveSectionValue("Power List", "Report years", (general.reportyears).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Batch Process", (general.bBatchProcess) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Batch ECG", (general.bBatchECG) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Picom Archive", (general.bPicomArchive) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Picom Retrieve", (general.bPicomRetrieve) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Make Media", (general.bMakeMedia) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Disc Publish", (general.bDiscPublish) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Picom Media", (general.bPicomMedia) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Manage Study", (general.bManageStudy) ? "1" : "0", m_INIpath);
                // KillAppOnLockOut is fed from bAutoCloseViewer. The key and the field have
                // different names, so trace both when changing either.
                ReadWriteINIfile.SaveSectionValue("Power List", "KillAppOnLockOut", (general.bAutoCloseViewer) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Classic Manage Study", (general.bClassicManageStudy) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Classic Picom Filer", (general.bClassicFiler) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Classic Picom DOC", (general.bClassicDOC) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Classic Picom SRI", (general.bClassicSRI) ? "1" : "0", m_INIpath);
                // These two order defaults are written to the OrderConfiguration section even
                // though they sit among Power List entries. The section argument, not the position
                // in this list, decides where an entry lands.
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "DefaultStudyStatus", general.DefaultStatus_Order, m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "DefaultNewStudySource", general.DefaultSource_Order, m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Add File", (general.bAddFile_Study) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Classic Apps", (general.bClassicApp) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "ShareStudy", (general.bShareStudy) ? "1" : "0", m_INIpath);
                // NotesReadOnly is fed from bAppendNotes, another case where the INI key and the
                // field differ in name.
                ReadWriteINIfile.SaveSectionValue("Power List", "NotesReadOnly", (general.bAppendNotes) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "InsertTimeInNotes", (general.bInsertTimeInNotes) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "ShowNumOfOrders", (general.bShowNumOfOrders) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "ConfNotes", (general.showConfNotes) ? "1" : "0", m_INIpath);
                // directLaunchApp is a string written exactly as held, with no "1"/"0" mapping.
                ReadWriteINIfile.SaveSectionValue("Power List", "DirectLaunchApp", general.directLaunchApp, m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "PersonalStats", (general.PersonalStats) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Show STAT", (general.bShowSTAT) ? "1" : "0", m_INIpath);

                // Show Alert is written only when result workflow support is on. Otherwise this
                // save does not touch that key at all.
                if (settings.IsSupportResultWorkFlow)
                {
                    ReadWriteINIfile.SaveSectionValue("Power List", "Show Alert", (general.bShowAlert) ? "1" : "0", m_INIpath);
                }

                ReadWriteINIfile.SaveSectionValue("Power List", "Show ASAP", (general.bShowASAP) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Show Expired", (general.bShowExpire) ? "1" : "0", m_INIpath);
                // The STAT, ASAP and routine times are numeric fields written through ToString.
                // Use Hours, written just after, is their companion flag.
                ReadWriteINIfile.SaveSectionValue("Power List", "STAT Time", (general.STATtm).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "ASAP Time", (general.ASAP_Tm).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Routine Time", (general.RoutineTm).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Use Hours", (general.useHours) ? "1" : "0", m_INIpath);
                // The selected dashboard view goes to its own Dashboard View section, written from
                // SelectViewIndex as it is held.
                ReadWriteINIfile.SaveSectionValue("Dashboard View", "Selected View", (general.SelectViewIndex), m_INIpath);
                // The collaborate flag is always written, but the remote alert host and port below
                // are written only while it is on. Turning it off leaves those two entries
                // untouched in this save.
                ReadWriteINIfile.SaveSectionValue("Power List", "Collaborate and Share", (general.bCollaborateShare) ? "1" : "0", m_INIpath);
                if (general.bCollaborateShare)
                {
                    ReadWriteINIfile.SaveSectionValue("Power List", "Remote Alert Server Host", (general.alertRemoteIP), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Remote Alert Server Port", (general.alertRemotePort), m_INIpath);
                }
                // Peer review, DICOM retrieve and study confidential are plain flags from general,
                // written like the other Power List switches.
                ReadWriteINIfile.SaveSectionValue("Power List", "Peer Review", (general.bPeerReview) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("Power List", "Enable Dicom Retrieve", (general.bDicomRetrieve) ? "1" : "0", m_INIpath);

                ReadWriteINIfile.SaveSectionValue("Power List", "Study Confidential", (general.bStudyConfidential) ? "1" : "0", m_INIpath);

                //Order List:
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Add File", (general.bAddFile_Order) ? "1" : "0", m_INIpath);
                // Order-list classic options come from separate _Order fields of general, so the
                // order list can differ from the Power List entries of the same key names, which
                // sit in another section.
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Classic Picom Filer", (general.bClassicFiler_Order) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Classic Picom DOC", (general.bClassicDOC_Order) ? "1" : "0", m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Classic Picom SRI", (general.bClassicSRI_Order) ? "1" : "0", m_INIpath);
                // ButtonStartup_Order is a stored string here, whereas the Power List startup
                // button above came straight from comboStartup.
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "SearchButtonAtStartUp", general.ButtonStartup_Order, m_INIpath);
                // OrderMaxStudyNumber is a limit kept apart from the Power List NumStudy, which
                // was read from textMaxStudy.
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "NumStudy", (general.OrderMaxStudyNumber).ToString(), m_INIpath);

                // The scheduler window is stored as four separate entries, start and end followed
                // by their minute parts, each in its ToString form.
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Scheduler Start", (general.schedulerStart).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Scheduler End", (general.schedulerEnd).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Scheduler Start Minute", (general.schedulerStartM).ToString(), m_INIpath);
                ReadWriteINIfile.SaveSectionValue("OrderConfiguration", "Scheduler End Minute", (general.schedulerEndM).ToString(), m_INIpath);


                // The auto profile upload entry is written only while its checkbox is enabled. The
                // value written is general.bAutoUploadProfile, not the checkbox state itself.
                if (chkAutoUpdProfile.IsEnabled)
                {
                    ReadWriteINIfile.SaveSectionValue("Power List", "AutoProfileUploadLogoff", (general.bAutoUploadProfile) ? "1" : "0", m_INIpath);
                }
                // The LDAP domain is written as a string value under the local-machine registry
                // hive, not to the INI file.
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "LdapDomain", general.LDAPdomain, Registry.LocalMachine, RegistryValueKind.String);
                // IsChecked is a nullable bool, and comparing it with true turns an indeterminate
                // box into false.
                bool buffer_bool = (chkNotifyUpdates.IsChecked == true);
                // Only a change in the notify-updates choice clears the last version check, both
                // in the registry and in settings.lastCheckVersion, and writes NotifyUpdate.
                // Example: stored false and box ticked resets the check to 0 and writes "1". With
                // no change, NotifyUpdate is not rewritten.
                if (buffer_bool != settings.notifyUpdate)
                {
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "LastVersionCheck", string.Empty, Registry.LocalMachine, RegistryValueKind.String);
                    settings.lastCheckVersion = 0;
                    ReadWriteINIfile.SaveSectionValue("Power List", "NotifyUpdate", (buffer_bool) ? "1" : "0", m_INIpath);
                }
                // The in-memory flag is assigned only after the comparison. Assigning it first
                // would make the test above never see a change.
                settings.notifyUpdate = buffer_bool;

                // The whole appearance group, covering fonts, formats, status colours,
                // descriptions, active flags and search-field switches, is skipped when appearance
                // is null.
                if (appearance != null)
                {
                    //Power List:
                    ReadWriteINIfile.SaveSectionValue("Power List", "STAT Topmost Max", appearance.MaxSTATFixed.ToString(), m_INIpath);
                    // MaxSTATFixed is parsed back from its own string to refresh the shared
                    // settings copy. If that text is not an integer, int.Parse throws and the rest
                    // of the save is abandoned.
                    settings.MaxSTATFixed = int.Parse(appearance.MaxSTATFixed.ToString());
                    // Font size stores the selected item's text, but the time, date and unit
                    // formats below store the selected index. For example, picking the third date
                    // format writes "2". With no selection the index is -1, written as "-1",
                    // whereas a missing font size selection throws.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Font Size in Dashboard", ComboFontSize.SelectedItem.ToString(), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "StudyTimeFormat", comboTimeFormat.SelectedIndex.ToString(), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "StudyDateFormat", comboDateFormat.SelectedIndex.ToString(), m_INIpath);
                    // Military time is written as "1" only when the field equals true. Any other
                    // value gives "0".
                    ReadWriteINIfile.SaveSectionValue("Power List", "Use Military Time", (appearance.m_isMilitaryTime == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "UnitFormat", comboUnitFormat.SelectedIndex.ToString(), m_INIpath);
                    // Language is written as the string appearance holds.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Language", appearance.Language, m_INIpath);
                    //Dashboard_StatusColors:
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Confirmed", Functions.ConvertHexToIntString(settings.Study_Status_ConfirmedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Rpt Delivered", Functions.ConvertHexToIntString(settings.Study_Status_RptDeliverColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "In Progress", Functions.ConvertHexToIntString(settings.Study_Status_InprogressColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "STAT", Functions.ConvertHexToIntString(settings.Study_Status_STATColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Pending", Functions.ConvertHexToIntString(settings.Study_Status_PendingColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Reading", Functions.ConvertHexToIntString(settings.Study_Status_ReadingColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Read", Functions.ConvertHexToIntString(settings.Study_Status_ReadColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Rpt Created", Functions.ConvertHexToIntString(settings.Study_Status_RptCreatedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Rpt Signed", Functions.ConvertHexToIntString(settings.Study_Status_RptSignedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Rpt Delivered", Functions.ConvertHexToIntString(settings.Study_Status_RptDeliverColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "To be Confirmed", Functions.ConvertHexToIntString(settings.Study_Status_ToBeConfirmedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Edited", Functions.ConvertHexToIntString(settings.Study_Status_EditedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Confirmed", Functions.ConvertHexToIntString(settings.Study_Status_ConfirmedColor), m_INIpath);
                    // Retrieving and Untouched get colours here alongside the other study
                    // statuses. All of these keys share the Dashboard Status Colors section with
                    // the order colours further down.
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Retrieving", Functions.ConvertHexToIntString(settings.Study_Status_RetrievingColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Untouched", Functions.ConvertHexToIntString(settings.Study_Status_UntouchedColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "In Progress", Functions.ConvertHexToIntString(settings.Study_Status_InprogressColor), m_INIpath);
                    //Dashboard_StatusDesc:
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "STAT", m_StatusText_Study["STAT"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Pending", m_StatusText_Study["Pending"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Reading", m_StatusText_Study["Reading"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Read", m_StatusText_Study["Read"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Rpt Created", m_StatusText_Study["Rpt Created"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Rpt Signed", m_StatusText_Study["Rpt Signed"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Rpt Delivered", m_StatusText_Study["Rpt Delivered"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "To be Confirmed", m_StatusText_Study["To be Confirmed"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Edited", m_StatusText_Study["Edited"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Confirmed", m_StatusText_Study["Confirmed"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Retrieving", m_StatusText_Study["Retrieving"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Untouched", m_StatusText_Study["Untouched"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "In Progress", m_StatusText_Study["In Progress"], m_INIpath);
                    //Dashboard_StatusActive:
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "STAT", (appearance.bActiveSTAT) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Pending", (appearance.bActivePending) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Reading", (appearance.bActiveReading) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Read", (appearance.bActiveRead) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Rpt Created", (appearance.bActiveRptCreate) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Rpt Signed", (appearance.bActiveRptSign) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Rpt Delivered", (appearance.bActiveRptDel) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "To be Confirmed", (appearance.bActiveToConfirm) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Edited", (appearance.bActiveEdit) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Confirmed", (appearance.bActiveConfirm) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Active Status", "Untouched", (appearance.bActiveUntouch) ? "1" : "0", m_INIpath);

                    //Dashboard_StatusColors:
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "WNBack", Functions.ConvertHexToIntString(settings.WetNotes_Background), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "WNFore", Functions.ConvertHexToIntString(settings.WetNotes_Foreground), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Ordered", Functions.ConvertHexToIntString(settings.Order_Status_OrderColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Cancelled", Functions.ConvertHexToIntString(settings.Order_Status_CancelColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Images Ready", Functions.ConvertHexToIntString(settings.Order_Status_ImageReadyColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Open/Scheduled", Functions.ConvertHexToIntString(settings.Order_Status_OpenScheduleColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Arrived", Functions.ConvertHexToIntString(settings.Order_Status_ArriveColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Open/Scheduled", Functions.ConvertHexToIntString(settings.Order_Status_OpenScheduleColor), m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "Arrived", Functions.ConvertHexToIntString(settings.Order_Status_ArriveColor), m_INIpath);
                    //Dashboard_StatusDesc:
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Ordered", m_StatusText_Order["Ordered"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Cancelled", m_StatusText_Order["Cancelled"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Images Ready", m_StatusText_Order["Images Ready"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Open/Scheduled", m_StatusText_Order["Open/Scheduled"], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Arrived", m_StatusText_Order["Arrived"], m_INIpath);

                    //Dashboard_StudyFields:
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resPatientID"), (appearance.MRN_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resLastName"), (appearance.LN_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resFirstName"), (appearance.FN_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resOtherName"), (appearance.ON_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resDOB"), (appearance.DOB_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resSex"), (appearance.Sex_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resAltID"), (appearance.SSN_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resPriority"), (appearance.Priority_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resSource"), (appearance.Source_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resOwner"), (appearance.Owner_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resStatus"), (appearance.Status_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resACC#"), (appearance.Acc_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resOrder#"), (appearance.Order_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resDescription"), (appearance.Desc_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resReading"), (appearance.ReadPhy_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resReferring"), (appearance.ReferPhy_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resLocation"), (appearance.Location_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resRemarks"), (appearance.Remarks_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resReason"), (appearance.Reason_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resDiagnosis"), (appearance.Diagnosis_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resFollowUp"), (appearance.Followup_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resExamCode"), (appearance.Examcode_study == true) ? "1" : "0", m_INIpath);
                    // The prefix wildcard option is stored in the study search-field section,
                    // beside the field switches, under its own looked-up key.
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resPrefixWildCast"), (appearance.Prefix_Wildcard == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resTech"), (appearance.Tech_study == true) ? "1" : "0", m_INIpath);
                    // This entry takes its key from GetString with a number instead of a resource
                    // name. Five entries in the order section do the same.
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString(285), (appearance.Notes_study == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Study", Functions.GetString("resAgeRange"), (appearance.Age_Range == true) ? "1" : "0", m_INIpath);

                    //Dashboard_OrderFields:
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resPatientID"), (appearance.MRN_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resLastName"), (appearance.LN_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resFirstName"), (appearance.FN_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resDOB"), (appearance.DOB_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resSex"), (appearance.Sex_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resAltID"), (appearance.SSN_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resPriority"), (appearance.Priority_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resOwner"), (appearance.Owner_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resStatus"), (appearance.Status_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resACC#"), (appearance.Acc_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resOrder"), (appearance.Order_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resDescription"), (appearance.Desc_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resReferring"), (appearance.ReferPhy_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resLocation"), (appearance.Location_order == true) ? "1" : "0", m_INIpath);
                    // These five order keys come from numbered GetString lookups. Their text
                    // depends on that lookup in the same way as the named ones.
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString(182), (appearance.Billstatus_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString(176), (appearance.Department_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString(178), (appearance.VisitID_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString(180), (appearance.ProcID_Order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString(181), (appearance.StationAE_order == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Enable Search Fields For Order", Functions.GetString("resOrderSource"), (appearance.Source_order == true) ? "1" : "0", m_INIpath);
                }

                // Prior-matching settings are written only when priors is set. PriorNumber,
                // MatchBodyPartStart and MatchDescStart are passed through as the strings they
                // hold.
                if (priors != null)
                {
                    //Priors:
                    ReadWriteINIfile.SaveSectionValue("Power List", "NumPrior", priors.PriorNumber, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "MatchStudyChar", priors.MatchBodyPartStart, m_INIpath);
                    // Each prior-matching switch compares with true and writes "1" only then.
                    ReadWriteINIfile.SaveSectionValue("Power List", "MatchMod", (priors.isMatchMod == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "MatchStudy", (priors.isBodyPart == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "iMatchStudyDesc", priors.MatchDescStart, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "StudyDescMatch", (priors.isMatchDesc == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "DisplayPriorList", (priors.isDisplayPriorList == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Match Exam Code", (priors.isExamCode == true) ? "1" : "0", m_INIpath);

                    // Web link, timeline and dual XYT options are plain flags written after the
                    // matching switches.
                    ReadWriteINIfile.SaveSectionValue("Power List", "WebLink Exclude Priors", (priors.excludeWebLinkPriors == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Time Line Studies with Images only", (priors.timelineStudyImagesOnly == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Dual XYT", (priors.dualXYT == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "AIBasedPrior", (priors.AiBasedPrior == true) ? "1" : "0", m_INIpath);
                    // Relevance is written with ToString, while the AI flag beside it is stored as
                    // "1"/"0".
                    ReadWriteINIfile.SaveSectionValue("Power List", "AIBasedPriorRelevance", priors.AiBasedPriorRelevance.ToString(), m_INIpath);
                    // The modality match map is rebuilt by ConvertUIMapsToPriorsCompatible right
                    // before MatchModV2 is decided. Its keys and values are ulong.
                    Dictionary<ulong, ulong> matchModMap = this.ConvertUIMapsToPriorsCompatible();
                    if (priors.isMatchMod && matchModMap.Count == 0) // if incorrect/empty map has been specified and user trying to save with match mods on
                    {
                        // "-1" is the stored marker for modality matching switched on with no
                        // usable map. With matching off, even an empty map still goes through
                        // GetPrimaryAndRelevant.
                        ReadWriteINIfile.SaveSectionValue("Power List", "MatchModV2", "-1", m_INIpath);
                    }
                    else
                    {
                        // GetPrimaryAndRelevant turns the map into the string stored as
                        // MatchModV2.
                        ReadWriteINIfile.SaveSectionValue("Power List", "MatchModV2", priors.GetPrimaryAndRelevant(matchModMap), m_INIpath);
                    }
                    ReadWriteINIfile.SaveSectionValue("Power List", "Do not include newer studies", (priors.NotNewerStudy == true) ? "1" : "0", m_INIpath);
                    // Local cache is always written as "1". No value on the form feeds it.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Enable Local Cache", "1", m_INIpath);

                    // The prefetch flag is always written. The counts, status and QA hold setting
                    // below are written only while it is on, and switching it off does not rewrite
                    // them in this save.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Study", (priors.isPrefetch == true) ? "1" : "0", m_INIpath);
                    if (priors.isPrefetch)
                    {
                        ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Study Number", priors.PrefetchStudyNum, m_INIpath);
                        ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Threads Number", priors.PrefetchThreadNum, m_INIpath);
                        // A null unpack count is stored as "0", while the study and thread counts
                        // are passed through as held.
                        ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Unpacks Number", (priors.PrefetchUnpackNum == null) ? "0" : priors.PrefetchUnpackNum, m_INIpath);
                        ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Pre-compress Images", (priors.isPropel == true) ? "1" : "0", m_INIpath);

                        // The prefetch study status is stored as a string, next to the QA hold
                        // flag.
                        ReadWriteINIfile.SaveSectionValue("Power List", "Prefetch Study Status", priors.prefetchStudyStatus, m_INIpath);
                        ReadWriteINIfile.SaveSectionValue("Power List", "Include QAHOLD Studies", (priors.prefetchStudyQAHOLD == true) ? "1" : "0", m_INIpath);
                    }

                    // Streaming and unpack options are written whether or not prefetch is on,
                    // unlike the block above.
                    ReadWriteINIfile.SaveSectionValue("Power List", "DisableImgStreaming", (priors.DisableStreaming == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "PrefetchUnpackCTMR", (priors.unpackCTMR == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "PrefetchUnpack24bit", (priors.unpackUS == true) ? "1" : "0", m_INIpath);
                }

                // Follow-up titles come from m_followup, each under "FollowUpText " plus its key,
                // so key 2 becomes "FollowUpText 2". The highlight, colour and mandatory settings
                // below are read from StudyGridFollowUp.Instance, so the null check here gates
                // them without being their source.
                if (m_followup != null)
                {
                    //Followup:
                    foreach (int key in m_followup.Keys)
                        ReadWriteINIfile.SaveSectionValue("Dashboard_FollowUpTitle", "FollowUpText " + key.ToString(), m_followup[key], m_INIpath);

                    ReadWriteINIfile.SaveSectionValue("Power List", "Hightlight Critical Diagnosis follow-ups", ((StudyGridFollowUp.Instance).bHightlight == true) ? "1" : "0", m_INIpath);
                    // The critical diagnosis colour is written only while highlighting is on, in
                    // the colour's ToString form.
                    if ((StudyGridFollowUp.Instance).bHightlight == true)
                        ReadWriteINIfile.SaveSectionValue("Power List", "Critical Diagnosis Color", (StudyGridFollowUp.Instance).Color_CriticalDiag.ToString(), m_INIpath);

                    // Mandatory modalities are stored as the string held, and the mandatory mode
                    // as a "1"/"0" flag.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Mandatory modalities", (StudyGridFollowUp.Instance).modality_mandatory, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Followup mandatory mode", ((StudyGridFollowUp.Instance).isSign_mandatory == true) ? "1" : "0", m_INIpath);
                }

                // DeleteSectionValue is called on the whole section with a null key before the
                // loop rewrites the servers. The servers are numbered Server1, Server2 and so on
                // by loop position, not by dictionary key, so three entries become Server1 to
                // Server3.
                if (m_DICOMcollection != null)
                {
                    //DicomRetrieveSetting
                    ReadWriteINIfile.DeleteSectionValue("DICOM Retrieve Settings", null, m_INIpath);
                    // Keys.ToList is rebuilt on every pass, and position i follows the
                    // collection's enumeration order. The dictionary key itself is never written,
                    // only the server values.
                    for (int i = 0; i < m_DICOMcollection.Count; i++)
                    {
                        String keyname = m_DICOMcollection.Keys.ToList<String>()[i];

                        // A null value makes the next line throw, ending the save here.
                        PCLayoutINI.DicomRetrieve dicom = m_DICOMcollection[keyname];
                        // Each server is one semicolon-joined line of twelve fields in a fixed
                        // order: DICOM IP, port, AE, local AE, description, the three Picom
                        // values, remote, import, years back and retrieve AE.
                        String dicomdata = dicom.DicomIP + ";" + dicom.DicomPort + ";" + dicom.DicomAE + ";" + dicom.LocalAE + ";" + dicom.Desc + ";" +
                            dicom.PicomIP + ";" + dicom.PicomPort + ";" + dicom.PicomAE + ";" + dicom.Remote + ";" + dicom.Import + ";" + dicom.YearsBack + ";" + dicom.RetrieveAE;
                        ReadWriteINIfile.SaveSectionValue("DICOM Retrieve Settings", "Server" + (i + 1).ToString(), dicomdata, m_INIpath);
                    }
                    // The current server name is saved only when the list has a selection, from
                    // the selected item's ToString. Without a selection that entry is not
                    // rewritten.
                    if (ListViewDicom.SelectedItem != null) { ReadWriteINIfile.SaveSectionValue("Power List", "Current DICOM Server Name", ListViewDicom.SelectedItem.ToString(), m_INIpath); }
                    // The checkbox state is cast straight to bool for the hide year-back option.
                    ReadWriteINIfile.SaveSectionValue("Power List", "Make DICOM List Date Year back invisible", ((bool)chkHideDicomYearBack.IsChecked) ? "1" : "0", m_INIpath);

                    // NumDicomPrior is read from PCLayoutINI.PriorsSetting.Instance, not from
                    // priors, so it is saved even when priors is null.
                    ReadWriteINIfile.SaveSectionValue("Power List", "NumDicomPrior", PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber, m_INIpath);

                }


                // Export destinations are rebuilt the same way: DeleteSectionValue is called for
                // the section, then Server1 to ServerN are written by loop position.
                if (m_StudyExport != null)
                {
                    //StudyExport
                    ReadWriteINIfile.DeleteSectionValue("Destination Servers", null, m_INIpath);
                    for (int i = 0; i < m_StudyExport.Count; i++)
                    {
                        string serverEntry = String.Empty;
                        String keyname = m_StudyExport.Keys.ToList<String>()[i];
                        PCLayoutINI.StudyExport studyExport = m_StudyExport[keyname];
                        // Type 1 servers write an empty account ID and source and a status of 0.
                        // Other types write DescAcctID, DescSource and DescStatus. Both layouts
                        // have eleven fields, for example "1;<name>;<ip>;<port>;<AE>;<local
                        // AE>;<mode>;;;0;<group>" for type 1.
                        if (studyExport.Type == 1)
                        {
                            serverEntry = (int)studyExport.Type + ";" + studyExport.DescName + ";" + studyExport.IPaddress + ";" + studyExport.Port + ";" + studyExport.AETitle + ";" + studyExport.LocalAETitle + ";" + studyExport.TransmitMode.ToString() + ";;;0;" + studyExport.MenuGroup;
                        }
                        else
                        {
                            serverEntry = (int)studyExport.Type + ";" + studyExport.DescName + ";" + studyExport.IPaddress + ";" + studyExport.Port + ";" + studyExport.AETitle + ";" + studyExport.LocalAETitle + ";" + studyExport.TransmitMode.ToString() + ";" + studyExport.DescAcctID + ";" + studyExport.DescSource + ";" + studyExport.DescStatus + ";" + studyExport.MenuGroup;
                        }
                        // The entry key uses i + 1, so numbering starts at Server1.
                        ReadWriteINIfile.SaveSectionValue("Destination Servers", "Server" + (i + 1).ToString(), serverEntry, m_INIpath);

                        // LocalPush is set from cbLocalPush inside the loop, so it is assigned
                        // once per server with the same value. It is not written at all when the
                        // export collection is empty.
                        general.useLocalPush = (cbLocalPush.IsChecked == true) ? true : false;
                        ReadWriteINIfile.SaveSectionValue("Power List", "LocalPush", (general.useLocalPush == true) ? "1" : "0", m_INIpath);
                    }
                }

                // Dictation is used only for this null check. The values come from
                // PCLayoutINI.Dictation.Instance and PCLayoutINI.Report.Instance.
                if (Dictation != null)
                {
                    //Dictation Settings:
                    ReadWriteINIfile.SaveSectionValue("Power List", "DictStudyStatus", PCLayoutINI.Dictation.Instance.sDictStatus, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "FinalDictStudyStatus", PCLayoutINI.Dictation.Instance.sFinalDicStatus, m_INIpath);                                   
                    // The follow-up and prelim options are flags, while the final and dictation
                    // statuses above are stored as the strings held.
                    ReadWriteINIfile.SaveSectionValue("Power List", "ForceDictationFollowUp", (PCLayoutINI.Dictation.Instance.bForceDictationFollowUp == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "DisablePrelimDictOption", (PCLayoutINI.Dictation.Instance.bDisablePrelimDictOption == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "UpdateDictStatusInFollowUp", (PCLayoutINI.Dictation.Instance.bUpdateDictStatusInFollowUp == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "Play dictation in Windows default app", (PCLayoutINI.Dictation.Instance.bDicWinApp == true) ? "1" : "0", m_INIpath);
                    // The address and port for sending the accession number are written exactly as
                    // held.
                    ReadWriteINIfile.SaveSectionValue("Power List", "IPAddToSendAccessionNum", PCLayoutINI.Dictation.Instance.IPAddToSendAccessionNum, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Power List", "PortToSendAccessionNum", PCLayoutINI.Dictation.Instance.PortToSendAccessionNum, m_INIpath);

                    //Report Settings:
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "ReportExtension", (PCLayoutINI.Report.Instance.bTXT == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "SpeechMike", (PCLayoutINI.Report.Instance.bPhilipSpeechMic == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "PhyName", (PCLayoutINI.Report.Instance.bPhyName == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Push to record", (PCLayoutINI.Report.Instance.bPushRecord == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Include Prefix", (PCLayoutINI.Report.Instance.bPrefix == true) ? "1" : "0", m_INIpath);
                    // The prefix text is always written, even when Include Prefix is off.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Prefix", PCLayoutINI.Report.Instance.Prefix, m_INIpath);

                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "DictateName", (PCLayoutINI.Report.Instance.bDictateName == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "TranscribName", (PCLayoutINI.Report.Instance.bTranscribName == true) ? "1" : "0", m_INIpath);
                    // The reading physician title goes to ReportPatientData, not to
                    // Dashboard_ReportConfiguration like its neighbours.
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "ReadingPhyTitle", PCLayoutINI.Report.Instance.PhysicianName, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "TimeStamp", (PCLayoutINI.Report.Instance.bTimeStamp == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "SimpleTimeStamp", (PCLayoutINI.Report.Instance.bSimpleTimeStamp == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "NPI", (PCLayoutINI.Report.Instance.NPI == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "RefPhy", (PCLayoutINI.Report.Instance.bRefPhy == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "Notes", (PCLayoutINI.Report.Instance.bNotes == true) ? "1" : "0", m_INIpath);
                    // Notes and study description each have a flag and a separate title string,
                    // both written every time.
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "NotesTitle", PCLayoutINI.Report.Instance.sNotes, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "StudyDesc", (PCLayoutINI.Report.Instance.bStudyDesc == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "StudyDescTitle", PCLayoutINI.Report.Instance.sStudyDesc, m_INIpath);

                    //Diagnosis Code
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "ReportDiagnosticCode", (PCLayoutINI.Report.Instance.bDiagCode == true) ? "1" : "0", m_INIpath);
                    // Each diagnosis code title in ReportDiagCode becomes its own entry, with key
                    // and value as held. This step deletes nothing, so older keys remain in that
                    // section.
                    foreach (String key in PCLayoutINI.Report.Instance.ReportDiagCode.Keys)
                        ReadWriteINIfile.SaveSectionValue("Dashboard_ReportDiagnosticCodeTitle", key, PCLayoutINI.Report.Instance.ReportDiagCode[key], m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "UserProfileDiagnosticCode", (PCLayoutINI.Report.Instance.bDiagCodeUserProfile == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "OrderDiagnosticCode", (PCLayoutINI.Report.Instance.bDiagCodeOrder == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Mandatory modalities", PCLayoutINI.Report.Instance.modality_mandatory, m_INIpath);
                    // The mandatory modalities for diagnosis codes are written to the report
                    // section, separate from the follow-up ones saved earlier.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Diagnosis code mandatory mode", (PCLayoutINI.Report.Instance.isSign_mandatory == true) ? "1" : "0", m_INIpath);

                    //Institution
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "Institution", (PCLayoutINI.Report.Instance.bInstitute == true) ? "1" : "0", m_INIpath);
                    // The institution name is written even when the institution flag is off.
                    ReadWriteINIfile.SaveSectionValue("ReportPatientData", "InstitutionName", PCLayoutINI.Report.Instance.sInstitute, m_INIpath);

                    //Button Setting
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportButtons", "FollowUp", (PCLayoutINI.Report.Instance.bFollowup == true) ? "1" : "0", m_INIpath);
                    // The report buttons go to Dashboard_ReportButtons, and the DX copy option
                    // goes back to the configuration section.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportButtons", "Reason", (PCLayoutINI.Report.Instance.bReason == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "CopyDxCodeToRemarks", (PCLayoutINI.Report.Instance.bCopyDx == true) ? "1" : "0", m_INIpath);

                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "TemplateDownload", (PCLayoutINI.Report.Instance.btemplate == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "KeepStudyListOpen", (PCLayoutINI.Report.Instance.bStudyListOpen == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Split Screen in Reading Panel", (PCLayoutINI.Report.Instance.bSplitScreen == true) ? "1" : "0", m_INIpath);
                    // Self-reporting is stored inverted, like the reading-panel keys: bSelfreport
                    // true writes "0" to "Not use Self-reporting".
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Not use Self-reporting", (PCLayoutINI.Report.Instance.bSelfreport == true) ? "0" : "1", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use SRI", (PCLayoutINI.Report.Instance.bSRI == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use Dictation", (PCLayoutINI.Report.Instance.bDictation == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use Report Bank", (PCLayoutINI.Report.Instance.bReportBank == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Show No. Orders", (PCLayoutINI.Report.Instance.bReportNoOrder == true) ? "1" : "0", m_INIpath);

                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Close Report Panel upon Dictation/Signoff",
                        (PCLayoutINI.Report.Instance.bCloseReportPanel == true) ? "1" : "0", m_INIpath);
                    // The study status applied when VR is saved is stored as the string held.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Change study status when Save VR", PCLayoutINI.Report.Instance.SaveVRstatus, m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Delete all audio clips upon signing report",
                        (PCLayoutINI.Report.Instance.bDeleteVR == true) ? "1" : "0", m_INIpath);
                    // The self-report background colour is stored in its ToString form, not
                    // converted like the dashboard colours.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Self-report background color", PCLayoutINI.Report.Instance.rptBKColor.ToString(), m_INIpath);
                    // When Functions.CheckInstalledApp does not detect the named transcription
                    // application, the stored DNS flag comes from settings.bDNS_Setting. When it
                    // is detected, the panel's bDNS is written instead.
                    if (!Functions.CheckInstalledApp("Dragon"))
                    {
                        ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use DNS Transcription", (settings.bDNS_Setting) ? "1" : "0", m_INIpath);
                    }
                    else
                    {
                        ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use DNS Transcription", (PCLayoutINI.Report.Instance.bDNS == true) ? "1" : "0", m_INIpath);
                    }
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Use Dragon Medical One Transcription", PCLayoutINI.Report.Instance.bDM1 == true ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Close Viewers upon closing reading panel", (PCLayoutINI.Report.Instance.bCloseViewer == true) ? "1" : "0", m_INIpath);
                    // NotCreateAddendumn is always written as "0".
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "NotCreateAddendumn", "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Maximize Reading Panel", (PCLayoutINI.Report.Instance.bReadingPanelMax == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Show Image Viewer", (PCLayoutINI.Report.Instance.bShowImageViewer == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Show Most Recent Relavant Study Signed Report First", (PCLayoutINI.Report.Instance.bMostRecentPrior == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Warn XYZ Unread Images", (PCLayoutINI.Report.Instance.bWarnXYZUnread == true) ? "1" : "0", m_INIpath);
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Report Insights Review", (PCLayoutINI.Report.Instance.bReportInsightsReview == true) ? "1" : "0", m_INIpath);
                    // The report insights keyword is written as held, beside its review flag.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Report Insights Keyword", PCLayoutINI.Report.Instance.reportInsighstKeyword, m_INIpath);

                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "Explicit Addendum in SRI", (PCLayoutINI.Report.Instance.bExplicitSRIAddendumn == true) ? "1" : "0", m_INIpath);
                    // EmbeddedImgsRow is written from settings.EmbeddedImagesColumns.
                    ReadWriteINIfile.SaveSectionValue("Dashboard_ReportConfiguration", "EmbeddedImgsRow", settings.EmbeddedImagesColumns.ToString(), m_INIpath);
                }
            }
            catch (Exception ex)
            {
                // On any exception the user sees an error dialog with the exception message as
                // fine print. ShowDialog blocks until the dialog is closed, so the log entry is
                // written after that.
                SyroTec.Common.frmDialog dlg = new frmDialog("Error Saving settings, please try again");
                dlg.finePrint = ex.Message;
                dlg.ShowDialog();
                Logger.Instance.WriteException("SAVE Settings Error", ex);
            }

            // Save sits outside the try, so it runs after success and after a reported error
            // alike. An exception thrown by Save itself is not caught here.
            ReadWriteINIfile.Save(m_INIpath);
        }

    }
}
