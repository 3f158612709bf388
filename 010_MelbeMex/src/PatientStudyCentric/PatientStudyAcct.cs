/*
 * Loads a patient row into a StudyRecord and writes a study editor's changes back to the Patient,
 * Study and Acct_Mgr tables. GetPatient reads one Patient row by its key. UpdateTables acts on the
 * caller's changed flags, running the patient, study and account sections in that order. It stops
 * at the first reported error, after showing a dialog through the UI dispatcher. When an edited
 * MRN matches an existing patient, the user chooses whether to attach the study to that patient,
 * after which the study row is relinked and an old patient left with no studies is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SyroTec.Common;
using MelbeMex;
using MelbeMex.AppClass;
using SyroTec.Settings;
using SyroTec.Utils;
using Structs = SyroTec.Utils.JalmetixQRC.Structs;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using static MelbeMex.AppClass.PCLayoutINI;


namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Holds only static members, so every call works from its arguments plus the shared
    /// column-name arrays below.
    /// </summary>
    public class PatientStudyAcct
    {
        /// <summary>
        /// Order matters: GetPatient reads result rows by index in this order, and the Patient
        /// update in UpdateTables supplies its values in this same order, so adding or moving a
        /// column means changing both places.
        /// </summary>
        static string[] PatientCols = new string[] { "MRN", "LastName", "FirstName", "MiddleInitial", "Birthdate", "Sex", "WeightKg", "HeightCm", "SSN", "FullName", "OtherPatientName" };
        static string[] PatientKeyCols = new string[] { "PatientKey" };
        /// <summary>
        /// Matched by position to the four values written in the Acct_Mgr update: referring
        /// physician name, email, phone and fax.
        /// </summary>
        static string[] AcctCols = new string[] { "Name", "Email", "Telephone", "Fax" };

        // Keeps the message box on top of other windows.
        private const int MB_TOPMOST = 0x40000;

        /// <summary>
        /// Gets a PatientRecord from the key
        /// </summary>
        /// <param name="patientKey">Patient Key</param>
        /// <param name="record">return record</param>
        /// <returns>true on success</returns>
        public static Boolean GetPatient(string patientKey, StudyRecord record)
        {
            // The catch rethrows, so a failed query or an unparsable birth date reaches the caller
            // as an exception rather than as a false result.
            try
            {
                // patientKey is used exactly as given, so the caller must pass the key in the form
                // the SQL helper expects; UpdateTables passes it already run through
                // Functions.AddQuote.
                List<List<string>> list = SQL.Select_Stmt_Ext(new string[] { "Patient" }, "prdatabase", PatientCols, new string[] { "PatientKey" }, new string[] { patientKey }, "", "", "");

                // No match leaves the record untouched and returns false.
                if (list == null || list.Count == 0)
                {
                    return false;
                }
                else
                {
                    // Each full row overwrites the same fields, so if several rows come back, the
                    // last complete one wins.
                    foreach (List<string> row in list)
                    {
                        // A row shorter than PatientCols stops the loop; fields already copied
                        // from earlier rows stay, and the method still returns true.
                        if (row.Count() < PatientCols.Count())
                        {
                            break;
                        }
                        record.MRN = row[0];
                        record.Lastname = Functions.ConvertToUnicode(row[1]);
                        record.Firstname = Functions.ConvertToUnicode(row[2]);
                        record.MI = Functions.ConvertToUnicode(row[3]);
                        // The birth date must match this exact text layout with milliseconds; any
                        // other layout throws FormatException.
                        record.BirthDate = DateTime.ParseExact(row[4], "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                        record.Sex = settings.GetSexLetter(row[5]);
                        record.WeightKg = row[6];
                        record.HeightCM = row[7];
                        // Index 8 (SSN) is skipped; only the indexes assigned here are copied into
                        // the record.
                        record.Fullname = Functions.ConvertToUnicode(row[9]);
                        record.OtherName = Functions.ConvertToUnicode(row[10]);
                    }
                    // The lowercase weight and height fields are the ones UpdateTables later
                    // writes back, so they are seeded from the loaded values.
                    record.weight = record.WeightKg;
                    record.height = record.HeightCM;

                    // Carets become commas for display, so a stored "DOE^JOHN" reads "DOE,JOHN".
                    record.Fullname = record.Fullname.Replace("^", ",");
                    record.OtherName = record.OtherName.Replace("^", ",");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Returns the value for an unquoted numeric column, or "null" when it is empty or not a number.
        /// </summary>
        private static string SqlNumber(string value)
        {
            // An empty string gives the literal text null, which the caller places unquoted in the
            // statement.
            if (value == "")
            {
                return "null";
            }
            decimal number;
            // Float style with the invariant culture accepts "72.5" or "1e3" but rejects "72,5",
            // and a null value goes straight to the null result.
            if (value != null && decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                // The caller's original text is returned, not a reformatted number, so "72.50"
                // stays "72.50".
                return value;
            }
            return "null";
        }

        /// <summary>
        /// Saves edits in up to three independent sections chosen by patientChanged, studyChanged
        /// and acctChanged. It returns false after showing an error, and true otherwise.
        /// patientChanged is cleared when the user declines to attach to an existing patient.
        /// useNewPatient reports that the study now belongs to a different, already stored patient.
        /// Dialogs are raised through dispatcher because this may run off the UI thread.
        /// </summary>
        public static Boolean UpdateTables(StudyRecord upRecord, ref Boolean patientChanged, Boolean studyChanged, Boolean acctChanged, StudyRecord ori_Record, Boolean bOrderRec, System.Windows.Threading.Dispatcher dispatcher, Window parentWin, out Boolean useNewPatient)
        {
            string err;
            useNewPatient = false;
            Boolean ret = true;
            try
            {
                err = "";
                // The patient key is Owner and MRN joined by a tilde, e.g. owner "A" and MRN "123"
                // give A~123. It is passed through AddQuote once here and reused for the count,
                // GetPatient, the insert and the study relink.
                string where = Functions.AddQuote(upRecord.Owner + "~" + upRecord.MRN);
                
                // The count is taken before checking patientChanged; it decides between updating
                // the existing row and inserting a new one.
                int iNumMatch = SQL.Select_Stmt_Count(new string[] { "Patient" }, "prdatabase", new string[] { "PatientKey" }, new string[] { where }, "");

                bool bNeedInsertPatientRec = false;
                if (patientChanged && string.IsNullOrEmpty(err)) // Only update something that's changed
                {
                    string lastName = Functions.ConvertUnicodeToANSI(upRecord.Lastname);
                    // Each name part is capped at 32 characters after ANSI conversion; these
                    // capped values feed the update and fullName.
                    lastName = lastName.Length > 32 ? lastName.Substring(0, 32) : lastName;

                    string firstName = Functions.ConvertUnicodeToANSI(upRecord.Firstname);
                    firstName = firstName.Length > 32 ? firstName.Substring(0, 32) : firstName;

                    string mi = Functions.ConvertUnicodeToANSI(upRecord.MI);
                    mi = mi.Length > 32 ? mi.Substring(0, 32) : mi;

                    // Builds "Last, First" plus ", MI" only when an initial exists: "Doe", "John",
                    // "" gives "Doe, John"; with "Q" it gives "Doe, John, Q".
                    string fullName = lastName + ", " + firstName + (mi == "" ? "" : ", " + mi);

                    String sex = string.Empty;
                    // GetSexInt returns -99 for a value it cannot map; sex then stays empty and is
                    // sent as an empty, unquoted value.
                    int intSex = settings.GetSexInt(upRecord.Sex);
                    if (intSex != -99)
                    {
                        sex = intSex.ToString();
                    }

                    if (iNumMatch > 0)
                    {
                        // The key already exists but the MRN was edited, so the new MRN belongs to
                        // another stored patient and the user must decide whether to attach the
                        // study to it.
                        if (upRecord.MRN != ori_Record.MRN)
                        {
                            StudyRecord previousRecord = new StudyRecord();
                            // Loads the existing patient by the same key for the prompt; the
                            // result is not checked, so on no match the prompt shows default
                            // fields.
                            GetPatient(where, previousRecord);
                            bool dialogRet = false;

                            string msg = string.Format("Record with this Patient ID already exists... \n\nPatient ID: {0} \nName: {1} \nSex: {2} \nDOB: {3} \n\nWould You Like to Associate Study with This Patient?",
                                previousRecord.MRN, previousRecord.Fullname, previousRecord.Sex, previousRecord.DOB);
                             
                            // Dispatcher.Invoke is synchronous, so dialogRet is set by the time
                            // the branch below reads it.
                            dispatcher.Invoke(new MethodInvoker(() =>
                            {
                                frmDialog dialog = new frmDialog(msg, "", false, false, true, "Yes", "No", "");
                                dialog.ShowDialog();
                                dialogRet = dialog.IsOK;
                            }), null);
                            if (dialogRet)
                            {
                                // Yes: take the stored patient's details, write no patient row,
                                // and mark the study for relinking to this key.
                                upRecord.CopyPatientInfo(previousRecord);
                                bNeedInsertPatientRec = true;
                                useNewPatient = true;
                            }
                            else
                            {
                                // No: restore the original patient fields and clear patientChanged
                                // so the caller knows no patient change was saved; the study is
                                // not relinked.
                                upRecord.CopyPatientInfo(ori_Record);
                                patientChanged = false;
                                useNewPatient = false;
                            }
                        }
                        else
                        {
                            // Same MRN, so the existing row is updated in place; values follow
                            // PatientCols order, with weight and height unquoted through
                            // SqlNumber.
                            ret = SQL.Update_Stmt(new string[] { "Patient" }[0], "prdatabase", PatientCols, new string[] {Functions.AddQuote(upRecord.MRN),
                                                Functions.AddQuote(lastName) ,
                                                Functions.AddQuote(firstName) ,
                                                Functions.AddQuote(mi) ,
                                                Functions.AddQuote(upRecord.DOB) ,
                                                sex ,

                                                SqlNumber(upRecord.weight)  ,
                                                SqlNumber(upRecord.height)  ,

                                                                Functions.AddQuote(upRecord.SSNalt) ,
                                                                Functions.AddQuote(fullName),
                                                                Functions.AddQuote(upRecord.OtherName.Replace('^', ','))  }
                                                            , new string[] { "PatientKey" }, new string[] { where }, out err);
                        }
                    }
                    else
                    {
                        // New key: inserts a patient row whose PatientKey is the Owner~MRN key,
                        // with RegistrationDate in local time; weight and height are not part of
                        // this insert.
                        string[] cols = new string[] { "LastName", "FirstName", "MiddleInitial", "MRN", "Sex", "RegistrationDate", "PatientKey", "Owner", "Fullname", "OtherPatientName", "Birthdate" };
                        // These name values are converted from upRecord again rather than taken
                        // from the 32-character capped copies; only fullName uses the capped
                        // parts.
                        string[] vals = new string[] {
                            Functions.AddQuote(Functions.ConvertUnicodeToANSI(upRecord.Lastname)) ,
                            Functions.AddQuote(Functions.ConvertUnicodeToANSI(upRecord.Firstname)) ,
                            Functions.AddQuote(Functions.ConvertUnicodeToANSI(upRecord.MI)) ,
                            Functions.AddQuote(upRecord.MRN) ,
                            sex ,
                            Functions.AddQuote(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) ,
                            where ,
                            Functions.AddQuote(upRecord.Owner) ,
                            Functions.AddQuote(fullName),
                            Functions.AddQuote(Functions.ConvertUnicodeToANSI(upRecord.OtherName.Replace('^',',')))  ,
                            Functions.AddQuote(upRecord.DOB)  };

                        string returnVal = string.Empty;
                        SQL.Insert_Stmt(new string[] { "Patient" }[0], "prdatabase", cols, vals, out returnVal);
                        // A new patient row means the study must be pointed at it.
                        bNeedInsertPatientRec = true;
                    }

                    // err holds the update's error text; on error the later study and account
                    // sections are skipped.
                    if (!string.IsNullOrEmpty(err))
                    {
                        dispatcher.Invoke(new MethodInvoker(() =>
                        {
                            frmDialog dialog = new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Patient") + err, "", false, false, false, "OK", "", "");
                            if (parentWin != null)
                            {
                                dialog.Owner = parentWin;
                            }

                            dialog.ShowDialog();
                        }), null);
                        return false;
                    }

                    // Relinks the study identified by the original owner and InstanceUID to the
                    // current MRN and key. ModifiedDate is UTC with milliseconds and is quoted by
                    // hand.
                    if (bNeedInsertPatientRec)
                    {
                        SQL.Update_Stmt(new string[] { "Study" }[0], "prdatabase", new string[] {  "MRN", "PatientKey", "ModifiedDate" }
                            , new string[] {   Functions.AddQuote(upRecord.MRN) , where,   "'" + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + "'" }
                            , new string[] { "Owner", "InstanceUID" }, new string[] { Functions.AddQuote(upRecord.Owner), Functions.AddQuote(ori_Record.UID) }, out err);

                        if (!string.IsNullOrEmpty(err))
                        {
                            dispatcher.Invoke(new MethodInvoker(() =>
                            {
                                frmDialog dialog = new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Study") + err, "", false, false, false, "OK", "", "");
                                if (parentWin != null)
                                {
                                    dialog.Owner = parentWin;
                                }

                                dialog.ShowDialog();
                            }), null);
                            return false;
                        }
                        else
                        {
                            // The audit entry is written only after the relink reports no error.
                            Common.AuditEvent(8, ori_Record.UID, Convert.ToString(ori_Record.iStudyDate), "Info Changed", ori_Record.Owner);
                        }
                    }
                }

                if (studyChanged)
                {
                    string note2 = "";
                    string note1 = "";
                    string szPriv = string.Empty;
                    // Optional stamp " [user,timestamp]" appended to any note that changed.
                    if (GeneralSetting.Instance.bInsertTimeInNotes)
                    {
                        szPriv = " [" + settings.UserNameForRemarks + "," + Functions.GetTimeStampDefaultFormat(DateTime.Now) + "]";
                    }
                    // With private notes, note1 and note2 are kept separately; a note over 1024
                    // characters is cut to leave room for the stamp. For example, a 1100-character
                    // note with a 30-character stamp keeps 994 characters, then gets the stamp to
                    // reach 1024.
                    if (Functions.IsSupportPrivateNotes())
                    {
                        note1 = upRecord.Note1.Trim();
                        note2 = upRecord.Note2.Trim();
                        if (note2.Length > 1024)
                        {
                            note2 = note2.Substring(0, 1024 - szPriv.Length);
                        }
                        if (note1.Length > 1024)
                        {
                            note1 = note1.Substring(0, 1024 - szPriv.Length);
                        }
                        // The trimmed, possibly cut note is compared to the original, so the stamp
                        // is added only when the text really differs.
                        if (!note1.Equals(ori_Record.Note1))
                        {
                            note1 = note1 + szPriv;
                        }
                        if (!note2.Equals(ori_Record.Note2))
                        {
                            note2 = note2 + szPriv;
                        }
                    }
                    else
                    {
                        // Without private notes, one long note is split: the first 1024 minus
                        // stamp-length characters go to note1 and the rest to note2. For example,
                        // 1500 characters with no stamp give 1024 plus 476.
                        string fullNote1 = upRecord.Note1.Trim();
                        if (fullNote1.Length + szPriv.Length > 1024)
                        {
                            note2 = fullNote1.Substring(1024 - szPriv.Length);
                            if (note2.Length > 1024)
                            {
                                note2 = note2.Substring(0, 1024 - szPriv.Length);
                            }
                            note1 = fullNote1.Substring(0, 1024 - szPriv.Length);
                        }
                        else
                        {
                            note1 = fullNote1;
                        }
                        // A changed note stamps both halves; the second half is stamped only if
                        // the split produced one.
                        if (!note1.Equals(ori_Record.Note1))
                        {
                            note1 = note1 + szPriv;
                            if (!string.IsNullOrEmpty(note2))
                            {
                                note2 = note2 + szPriv;
                            }
                        }
                    }
                    // The status text is mapped to its real status and then to the numeric ID
                    // written into the study struct and compared with ori_Record.StatusID below.
                    uint iStatus = JalmetixDataTrans.GetStatusIDAsInt(Common.ConvertStatusToRealStatus(upRecord.Status));
                    string src = upRecord.Source;

                    if (bOrderRec)
                    {
                        // Order records have the QA hold marker removed from the source, and the
                        // cleaned source is written back to upRecord so the caller sees it too.
                        src = Common.RemoveQAholdInSource(src);
                        upRecord.Source = src;
                    }
                    // An edited modality is kept only if it appears in MODALITYLIST; otherwise the
                    // original modality is written.
                    string mdd = settings.MODALITYLIST.Contains(upRecord.Modality) ? upRecord.Modality : ori_Record.Modality;
                    Structs.StudyStruct upDatedrecord = new Structs.StudyStruct();

                    // Identity fields (owner, InstanceUID, file path) come from the original
                    // record so the native update finds the existing study even if upRecord
                    // changed.
                    upDatedrecord.szOwner = ori_Record.Owner;
                    upDatedrecord.szInstanceUID = ori_Record.UID;
                    upDatedrecord.szPatientID = upRecord.MRN;
                    upDatedrecord.iStudyDate = upRecord.iStudyDate;
                    upDatedrecord.iStudyTime = upRecord.iStudyTime;

                    // Modified date and time use server time packed as yyyyMMdd and HHmmss
                    // integers, e.g. 14:05:09 becomes 140509.
                    DateTime dt = Functions.GetServerTime(null);
                    upDatedrecord.iModifiedDate = Convert.ToInt32(dt.ToString("yyyyMMdd"));
                    upDatedrecord.iModifiedTime = Convert.ToInt32(dt.ToString("HHmmss"));

                    upDatedrecord.dwModality = (uint)JalmetixQRC_Patients.GetModalityValueFromString(mdd);
                    upDatedrecord.szFilesPath = ori_Record.filepath;
                    // Empty text fields are sent as a single space rather than an empty string, a
                    // pattern repeated for most string fields below.
                    upDatedrecord.szReadPhysEx = string.IsNullOrEmpty(upRecord.ReadingMD) ? " " : Functions.ConvertUnicodeToANSI(upRecord.ReadingMD);
                    upDatedrecord.szRefPhysEx = string.IsNullOrEmpty(upRecord.ReferMD) ? " " : Functions.ConvertUnicodeToANSI(upRecord.ReferMD);
                    upDatedrecord.szProcedureDescEx = string.IsNullOrEmpty(upRecord.DESC) ? " " : Functions.ConvertUnicodeToANSI(upRecord.DESC);
                    // Comma-separated linked orders become pipe-separated, so "A,B" is sent as
                    // "A|B".
                    upDatedrecord.szLinkedOrders = string.IsNullOrEmpty(upRecord.LinkedOrders.Replace(',', '|')) ? " " : upRecord.LinkedOrders.Replace(',', '|');
                    upDatedrecord.szAccessionNumber = string.IsNullOrEmpty(upRecord.Accession) ? " " : upRecord.Accession;
                    upDatedrecord.szStudyID = string.IsNullOrEmpty(upRecord.Examcode) ? " " : upRecord.Examcode;
                    upDatedrecord.szStudyType = string.IsNullOrEmpty(upRecord.Bodypart) ? " " : upRecord.Bodypart;
                    upDatedrecord.szSource = string.IsNullOrEmpty(src) ? " " : src;
                    upDatedrecord.szArchiveInfo = string.IsNullOrEmpty(upRecord.Followup) ? " " : Functions.ConvertUnicodeToANSI(upRecord.Followup);
                    upDatedrecord.Diagnosis = string.IsNullOrEmpty(upRecord.Diagnosis) ? " " : Functions.ConvertUnicodeToANSI(upRecord.Diagnosis);
                    upDatedrecord.Reason = string.IsNullOrEmpty(upRecord.Reason) ? " " : Functions.ConvertUnicodeToANSI(upRecord.Reason);
                    upDatedrecord.Priority = upRecord.Priority;
                    upDatedrecord.Location = string.IsNullOrEmpty(upRecord.Location) ? " " : upRecord.Location;
                    // A non-numeric image count throws here and lands in the outer catch.
                    upDatedrecord.inImages = (upRecord.Images == "" ? 0 : int.Parse(upRecord.Images));
                    // The follow-up date is set only when its text is present; otherwise the
                    // struct keeps its default.
                    if (!string.IsNullOrEmpty(upRecord.Followupdate))
                        upDatedrecord.iFollowupDate = Convert.ToInt32(upRecord.FollowupDateTime.ToString("yyyyMMdd"));
                    upDatedrecord.szSSN = string.IsNullOrEmpty(upRecord.SSNalt) ? " " : upRecord.SSNalt;
                    // Weight and height are parsed with the current culture and default to 0 when
                    // empty.
                    upDatedrecord.fWeight = string.IsNullOrEmpty(upRecord.weight) ? 0 : (float)Convert.ToDecimal(upRecord.weight);
                    upDatedrecord.fHeight = string.IsNullOrEmpty(upRecord.height) ? 0 : (float)Convert.ToDecimal(upRecord.height);
                    upDatedrecord.szTech = string.IsNullOrEmpty(upRecord.Technologist) ? " " : Functions.ConvertUnicodeToANSI(upRecord.Technologist);
                    upDatedrecord.dwOnlineStatus = 1;
                    upDatedrecord.dwActionStatus = iStatus;
                    upDatedrecord.szNotes1Ex = note1;
                    upDatedrecord.szNotes2Ex = note2;
                    // With PlaceUserNameRemark on and a changed status, remarks are prefixed with
                    // "[user]" unless they already start with it. The user name is capped at 64
                    // characters.
                    if (GeneralSetting.Instance.PlaceUserNameRemark)
                    {
                        if (iStatus != ori_Record.StatusID)
                        {
                            string userNameString = settings.UserNameForRemarks.Length > 64 ? settings.UserNameForRemarks.Substring(0, 64) : settings.UserNameForRemarks;
                            string userStr = "[" + userNameString + "]";
                            // For user "tech1", "Ready" becomes "[tech1]Ready", while
                            // "[tech1]Ready" is kept as is.
                            if (upRecord.Remarks.IndexOf(userStr) != 0)
                            {
                                if (!string.IsNullOrEmpty(upRecord.Remarks))
                                {
                                    upDatedrecord.szRemarks = userStr + upRecord.Remarks;
                                }
                                else
                                {
                                    // Empty remarks get the bare "[user]" only when the original
                                    // was also empty; if the user cleared existing remarks, a
                                    // space is written so they stay cleared.
                                    if (upRecord.Remarks.Equals(ori_Record.Remarks))
                                    {
                                        upDatedrecord.szRemarks = userStr;
                                    }
                                    else
                                    {
                                        upDatedrecord.szRemarks = " ";
                                    }
                                }
                            }
                            else
                            {
                                upDatedrecord.szRemarks = upRecord.Remarks;
                            }
                        }
                        else
                        {
                            upDatedrecord.szRemarks = string.IsNullOrEmpty(upRecord.Remarks) ? " " : upRecord.Remarks;
                        }
                    }
                    else
                    {
                        upDatedrecord.szRemarks = string.IsNullOrEmpty(upRecord.Remarks) ? " " : upRecord.Remarks;
                    }
                    // The final remarks, prefix included, are copied back so the caller's record
                    // matches what was saved.
                    upRecord.Remarks = upDatedrecord.szRemarks;
                    // The refer ID is cut twice for two fields: an ID over 64 characters is cut to
                    // 63 for szReferIdEx, then anything over 32 is cut to 31 for szReferId. A
                    // 40-character ID gives 40 and 31.
                    string referId = string.IsNullOrEmpty(upRecord.ReferID) ? " " : upRecord.ReferID;
                    if (referId.Length > 64)
                    {
                        referId = referId.Substring(0, 63);
                    }
                    upDatedrecord.szReferIdEx = referId;
                    // Apostrophes are removed from the ordering physician, and a value over 80
                    // characters is cut to 79.
                    string orderPhy = string.IsNullOrEmpty(upRecord.OrderPhysician) ? " " : upRecord.OrderPhysician.Replace("'", "");
                    if (orderPhy.Length > 80)
                    {
                        orderPhy = orderPhy.Substring(0, 80 - 1);
                    }
                    upDatedrecord.szOrderPhysician = orderPhy;
                    if (referId.Length > 32)
                    {
                        referId = referId.Substring(0, 31);
                    }
                    upDatedrecord.szReferId = referId;
                    upDatedrecord.szReaderID = string.IsNullOrEmpty(upRecord.ReaderID) ? " " : upRecord.ReaderID;
                    // Modalities and dose are filled only when the feature is enabled; otherwise
                    // the struct defaults stand, and an unparsable dose also leaves the default.
                    if (settings.IsSupportModalities)
                    {
                        upDatedrecord.szModalities = string.IsNullOrEmpty(upRecord.Modalities) ? " " : upRecord.Modalities;
                    }
                    if (settings.IsSupportDose)
                    {
                        float temp = 0;
                        if (float.TryParse(upRecord.Dose, out temp))
                        {
                            upDatedrecord.fDose = temp;
                        }
                    }
                    // dwSize carries the marshaled size of StudyStruct for the native side.
                    upDatedrecord.dwSize = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Structs.StudyStruct)));
                    // A negative result means the study update failed; the dialog appends err,
                    // which holds only what the patient or relink steps left in it.
                    if (StudyCentricEvents.UpdateStudyStatus(upDatedrecord, 47) < 0)
                    {
                        dispatcher.Invoke(new MethodInvoker(() =>
                        {
                            frmDialog dialog = new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Study") + err, "", false, false, false, "OK", "", "");
                            if (parentWin != null)
                            {
                                dialog.Owner = parentWin;
                            }

                            dialog.ShowDialog();
                        }), null);
                        return false;
                    }
                    else
                    {
                        // Notes are saved in a separate call, only after the study update
                        // succeeds, using the final stamped note1 and note2.
                        StudyCentricEvents.UpdateNotes(upRecord, note1, note2);
                    }
                }


                // Account details are saved only when a referring account ID exists; the row is
                // matched by account ID, account type and owner.
                if (acctChanged && !string.IsNullOrEmpty(upRecord.refer1AcctID))
                {
                    ret = SQL.Update_Stmt(new string[] { "Acct_Mgr" }[0], "AcctMgr", AcctCols,
                        new string[] { Functions.AddQuote(Functions.ConvertUnicodeToANSI(upRecord.ReferMD)),
                                        Functions.AddQuote(upRecord.Refer1Email),
                                        Functions.AddQuote(upRecord.Refer1Phone),
                                        Functions.AddQuote(upRecord.Refer1Fax)
                        },
                        new string[] { "AccountID", "AccountType", "Owner" },
                        new string[] { Functions.AddQuote(upRecord.refer1AcctID), "3", Functions.AddQuote(upRecord.Owner) }
                                      , out err);

                    if (!string.IsNullOrEmpty(err))
                    {
                        dispatcher.Invoke(new MethodInvoker(() =>
                        {
                            frmDialog dialog = new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Account Manager") + err, "", false, false, false, "OK", "", "");
                            dialog.ShowDialog();
                        }), null);
                        return false;
                    }
                }

                // After a relink, if no study remains under the original owner and MRN, that old
                // patient is deleted through the native handle (when the handle validates) and the
                // removal is audited.
                if (bNeedInsertPatientRec)
                {
                    if (SQL.Select_Stmt_Count(new string[] { "Study" }, "prdatabase", new string[] { "Owner", "MRN" },
                        new string[] { Functions.AddQuote(ori_Record.Owner), Functions.AddQuote(ori_Record.MRN) }, "") == 0)
                    {
                        if (JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                        {
                           JalmetixQRC.ExternFunctions.pqr_smgdb_DeletePatient(settings.Hhandle.GetHandle, ori_Record.Owner, ori_Record.MRN );
                        }
                        Common.AuditEvent(8, ori_Record.UID, Convert.ToString(ori_Record.iStudyDate), "Deleted Orphan Patient Entry", ori_Record.Owner);
                    }
                }

            }
            catch (Exception exc)
            {
                // Any exception, including parse failures above, shows a topmost message box
                // directly and makes the method return false; patientChanged and useNewPatient
                // keep whatever values were set before the failure.
                System.Windows.Forms.MessageBox.Show("Error in UpdateTables:" + exc.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions)MB_TOPMOST);

                ret = false;
            }

            // ret is true unless the patient update or the account update returned false; the
            // error-dialog paths have already returned false.
            return ret;
        }
    }
}
