/*
 * Drives the series and audit tabs of the study view window: adding files, selecting and deleting
 * series or report rows, and moving or copying selected series into another study or order. Each
 * series row carries a pipe-separated "filename" cell whose parts (object id, numeric object type,
 * file name) steer both the delete path and the associate path. The current selection is shared
 * through m_RecordCollection and m_HighlightRecord. The target of an association is splitStudy,
 * which the study and order grid record-activated handlers fill in, so a row must be activated
 * there before AssociateStudy passes its UID check. Deleting removes archive objects through the
 * pqr calls, then the local cached copy, then stamps the study's modified date and writes an audit
 * event, and finally prunes the in-memory DataView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Menus;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using MelbeMex.AppClass;
using MelbeMex.OrderCentric;
using MelbeMex.PatientStudyCentric;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using Winforms = System.Windows.Forms;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
	/// <summary>
	/// Interaction logic for frmViewUpdate.xaml
	/// </summary>
	public partial class frmViewUpdate : Window
	{
		#region FormLoad and Init

		/// <summary>
		/// Opens the add-file dialog with the current study's fields packed into an Order; if the
		/// dialog reports that it posted, the series list is reloaded from a fresh StudySeries
		/// query so the grid shows the new file.
		/// </summary>
		private void btnAddSeries_Click(object sender, RoutedEventArgs e)
		{
			AddFile Dlg = new AddFile(new Order
			{
				Owner = m_ViewUpdate.Owner,
				StudyInstanceUID = m_ViewUpdate.UID,
				MRN = m_ViewUpdate.MRN,
				DtSchedProcStepStartDate = m_ViewUpdate.StudyDateTime,
				AccessionNumber = m_ViewUpdate.Accession,
				OrderNumber = m_ViewUpdate.LinkedOrders,
				Sex = m_ViewUpdate.Sex,
				Birthdate = m_ViewUpdate.DOB,
				SchedProcStepDescription = m_ViewUpdate.DESC,
				Modality = m_ViewUpdate.Modality,
				ReferringPhysician = m_ViewUpdate.ReferMD,
				FirstName = m_ViewUpdate.Firstname,
				LastName = m_ViewUpdate.Lastname,
				MiddleInitial = m_ViewUpdate.MI,
				StudyStatus = m_ViewUpdate.Status,
			}, true, false, m_ViewUpdate.Source);
			ShowThenBringForward(Dlg);
			// The posted flag is read only after ShowThenBringForward returns.
			if (Dlg.m_afIsPosted)
			{
				int studyDate = m_ViewUpdate.iStudyDate;
				var studySeries = new StudySeries(m_ViewUpdate.Owner, m_ViewUpdate.UID, studyDate, m_ViewUpdate.StudyKey);
				m_SeriesDV = studySeries.SeriesDV;
				xamDataGrid_SeriesList.DataSource = m_SeriesDV;
			}
		}

		/// <summary>
		/// Marks every grid record selected, then captures the grid's selected records as the
		/// collection that delete and associate both work on.
		/// </summary>
		private void btnSelectAllSeries_Click(object sender, RoutedEventArgs e)
		{

			foreach (Record d in this.xamDataGrid_SeriesList.Records)
			{
				d.IsSelected = true;
			}
			m_RecordCollection = this.xamDataGrid_SeriesList.SelectedItems.Records;
		}

		private void btnDeleteSeries_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Nothing happens unless both a selection collection and a highlighted record
				// exist.
				if (m_RecordCollection == null || m_HighlightRecord == null)
				{
					return;
				}

				// With an empty selection, only the highlighted row is deleted.
				if ((m_RecordCollection.Count == 0))
				{
					m_RecordCollection.Add(m_HighlightRecord);
				}
				int ret = 0;
				int listCnt = 0;
				string lstStr = string.Empty;
				// This first pass only builds the confirmation text and deletes nothing. It lists
				// at most eight non-deleted rows, then appends an ellipsis line; with ten rows the
				// prompt shows eight entries plus "...".
				foreach (DataRecord dataRecord in m_RecordCollection)
				{
					if (listCnt >= 8)
					{
						lstStr += "\n...";
						break;
					}
					if (!dataRecord.IsDeleted)
					{
						// The filename cell splits on '|' into [0] object id, [1] numeric object
						// type and [2] file name; fewer than four parts abandons the whole delete
						// before any prompt is shown.
						string[] subStrings = dataRecord.Cells["filename"].Value.ToString().Split('|');
						string subStrFileDesc = dataRecord.Cells["filedesc"].Value.ToString();
						if (subStrings.Length < 4)
						{
							return;
						}
						if (!string.IsNullOrEmpty(lstStr))
						{
							lstStr = lstStr + "\n";
						}
						// Types 1, 6 and 17 are labelled "Series" and any other type "Report"; the
						// label only affects the prompt text.
						switch (Convert.ToInt16(subStrings[1]))
						{
							case 1:
							case 6:
							case 17:
								lstStr += "Series - " + subStrFileDesc;
								break;
							default:
								lstStr += "Report - " + subStrFileDesc;
								break;
						}
						listCnt++;
					}
				}
				// Every listed row was already deleted, so there is nothing to confirm.
				if (listCnt == 0)
					return;

				var stromsg = new SyroTec.Common.frmDialog(Functions.GetString("resDeleteQs"), string.Empty, false, false, true, "Yes", "No");

				stromsg.finePrint = lstStr;
				ShowThenBringForward(stromsg);

				// Second pass: the actual deletes. DeviceActived is set true here and reset only
				// at the end of this block.
				if (stromsg.IsOK)
				{
					Hashtable jsfTable = new Hashtable();
					Settings.settings.DeviceActived = true;
					// Three parallel lists record each row accepted for deletion. A row is added
					// before its delete call and removed again if that call fails, so index i in
					// all three lists describes the same row for the final DataView pruning.
					List<string> deletedRowName = new List<string>();
					List<string> deletedRowType = new List<string>();
					List<string> deletedRowFileName = new List<string>();

					int d1 = m_ViewUpdate.iStudyDate;
					foreach (DataRecord dataRecord in m_RecordCollection)
					{
						string subStrFileDesc = dataRecord.Cells["filedesc"].Value.ToString();
						string subStrObjectType = dataRecord.Cells["ObjectType"].Value.ToString();
						string subStrFileName = dataRecord.Cells["filename"].Value.ToString();
						
						string[] subStrings = subStrFileName.Split('|');
						// A malformed row or an invalid handle ends the loop; rows already
						// processed stay deleted.
						if (subStrings.Length < 4)
						{
							break;
						}
						string objStr = subStrings[0];
						short objType = Convert.ToInt16(subStrings[1]);
						string fileName = subStrings[2];

						if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
						{
							break;
						}
						deletedRowName.Add(subStrFileDesc);
						deletedRowType.Add(subStrObjectType);
						deletedRowFileName.Add(subStrFileName);

						// Types other than 1 and 6 are deleted as one whole object, while 1 and 6
						// go sub-file by sub-file; type 17, though labelled a series in the
						// prompt, takes this whole-object branch.
						if (objType != 6 && objType != 1)
						{
							// Several rows can share one object id. The first row whose delete
							// succeeds deletes the archive object, and the later rows only remove
							// their own cached file.
							if (jsfTable.ContainsKey(objStr))
							{
								Logger.Instance.WriteToLogInformation("Skipping OBJECTID, duplicate file:" + subStrFileDesc + " Date:" + m_ViewUpdate.StudyDate + " UID:" + m_ViewUpdate.UID);
								DeleteLocalFileFromCache(fileName);
								continue;
							}


							Logger.Instance.WriteToLogInformation("Report Delete file:" + subStrFileDesc + " Date:" + m_ViewUpdate.StudyDate + " UID:" + m_ViewUpdate.UID);
							ret = JalmetixQRC.ExternFunctions.pqr_DeleteStudyObject(Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID, d1, objStr);
							// A negative return is a failure: the error code is shown and logged,
							// and this row's entries are dropped from the three lists so it stays
							// in the grid.
							if (ret < 0)
							{
								//1st popup
								stromsg = new SyroTec.Common.frmDialog(Functions.GetString("resDelReportFailed") + ret.ToString(), "", false, false, false, "OK", "");
								ShowThenBringForward(stromsg);
								Logger.Instance.WriteToLogInformation("Report Delete file error code:" + ret.ToString());
								deletedRowName.RemoveAt(deletedRowName.Count - 1);
								deletedRowType.RemoveAt(deletedRowType.Count - 1);
								deletedRowFileName.RemoveAt(deletedRowFileName.Count - 1);
							}
							else
							{
								// The id is recorded only after a successful delete; the stored
								// value is never read, only the key.
								jsfTable[objStr] = 1;
								DeleteLocalFileFromCache(fileName);
							}
						}
						else
						{
							Logger.Instance.WriteToLogInformation("Series Delete file:" + subStrFileDesc + " Date:" + m_ViewUpdate.StudyDate + " UID:" + m_ViewUpdate.UID);

							// The file name part may join several sub-file names with '+';
							// "a.dcm+b.dcm", for example, gives two pqr_DeleteStudySubObject
							// calls.
							string[] subFiles = fileName.Split('+');
							bool subFailed = false;
							for (int i = 0; i < subFiles.Length; i++)
							{
								ret = JalmetixQRC.ExternFunctions.pqr_DeleteStudySubObject(Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID, Convert.ToInt32(d1), objStr, subFiles[i]);
								// A failed sub-file does not stop the loop; the remaining
								// sub-files are still tried, and one failure keeps the whole row
								// in the grid.
								if (ret < 0)
								{
									Logger.Instance.WriteToLogInformation("Image Delete file error code:" + ret.ToString());
									subFailed = true;
								}
								else
								{
									DeleteLocalFileFromCache(fileName);
								}
							}
							if (subFailed)
							{
								deletedRowName.RemoveAt(deletedRowName.Count - 1);
								deletedRowType.RemoveAt(deletedRowType.Count - 1);
								deletedRowFileName.RemoveAt(deletedRowFileName.Count - 1);
							}
						}
					}
					// Runs once after the loop, however many deletes succeeded; the audit event is
					// written only when the modified-date update reports success.
					if (UpdateModifiedDate(m_ViewUpdate)) //Update StudyRecord modifiedDate
					{
						//AuditTrail need Study UserPatientID
						AppClass.Common.AuditEvent(7, m_ViewUpdate.UID, d1.ToString(), "Series/Report Deleted", m_ViewUpdate.Owner);
					}
					else
						MessageBox.Show("Update study Modified Date failed after deleting study series!");
					// For each deleted row, removes the first live DataRow whose filedesc,
					// ObjectType and filename all match. Deleted and detached rows are skipped
					// because reading their values throws, and the break right after Remove is
					// required because enumerating Rows after the collection changes throws.
					for (int i = 0; i < deletedRowName.Count; i++)
					{
						foreach (DataRow dataRow in m_SeriesDV.Table.Rows)
						{
							if (dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
							{
								if (dataRow["filedesc"].ToString().Equals(deletedRowName[i]) && dataRow["ObjectType"].ToString().Equals(deletedRowType[i]) && dataRow["filename"].ToString().Equals(deletedRowFileName[i]))
								{
									try
									{
										m_SeriesDV.Table.Rows.Remove(dataRow);
										break;
									}
									catch (Exception) { break; }
								}
							}
						}
						// Commits the removal so the DataView no longer holds the row as a pending
						// change.
						m_SeriesDV.Table.AcceptChanges();
					}

					Settings.settings.DeviceActived = false;
				}
			}
			catch (Exception exc)
			{
				Logger.Instance.WriteException("Viewupdate btnDeleteSeries_Click error", exc);
			}
		}

		/// <summary>
		/// Builds the local copy's path and deletes it if present. Outside cache mode the path is
		/// the permanent path followed by owner~studydate~uid~file, so owner "A", date 123, uid "U"
		/// and file "f" give ...A~123~U~f. In cache mode the file name is appended directly to the
		/// path from GetCachePath. A missing file is ignored, and a delete error shows a dialog and
		/// is logged without being rethrown.
		/// </summary>
		private void DeleteLocalFileFromCache(string FileName)
		{
			string szdelPath = "";
			if (!Settings.settings.bCacheMode)//Not Cache mode
			{
				szdelPath = Settings.settings.PICOMONLINE_Permanent_Path + m_ViewUpdate.Owner + "~" + m_ViewUpdate.iStudyDate.ToString() + "~" + m_ViewUpdate.UID;
			}
			else//Cache mode
			{
				szdelPath = Functions.GetCachePath(Settings.settings.Hhandle_Query, m_ViewUpdate.Owner, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate);
			}
			if (!Settings.settings.bCacheMode)
			{
				szdelPath = szdelPath + "~" + FileName;
			}
			else
			{
				szdelPath += FileName;
			}

			if (File.Exists(szdelPath))
			{
				try
				{
					File.Delete(szdelPath);
				}
				catch (Exception exc)
				{
					SyroTec.Common.frmDialog stromsg = new SyroTec.Common.frmDialog(Functions.GetString("resDelReportFailedCache"), "", false, false, false, "OK", "");
					ShowThenBringForward(stromsg);
					Logger.Instance.WriteException("Report Delete Cache file error", exc);
				}
			}

		}


		/// <summary>
		/// Fills a study struct with the record's key fields and the server time split into two
		/// integers, yyyyMMdd for the date and HHmmss for the time, so 14:05:09 becomes 140509.
		/// Record.ModifiedDate is set before the update, so the record holds the new value even
		/// when the update fails. Returns true only when UpdateStudyStatus returns 0.
		/// </summary>
		private bool UpdateModifiedDate(StudyRecord Record)
		{
			JalmetixQRC.Structs.StudyStruct UpdateStudyStruct = new JalmetixQRC.Structs.StudyStruct();
			UpdateStudyStruct.szOwner = Record.Owner;
			UpdateStudyStruct.szInstanceUID = Record.UID;
			UpdateStudyStruct.szPatientID = Record.MRN;
			UpdateStudyStruct.iStudyDate = Record.iStudyDate;
			UpdateStudyStruct.iStudyTime = Record.iStudyTime;
			DateTime date1 = Functions.GetServerTime(null);
			UpdateStudyStruct.iModifiedDate = Convert.ToInt32(date1.ToString("yyyyMMdd"));
			UpdateStudyStruct.iModifiedTime = Convert.ToInt32(date1.ToString("HHmmss"));
			Record.ModifiedDate = date1.ToString();

			if (StudyCentricEvents.UpdateStudyStatus(UpdateStudyStruct, 0) != 0)
				return false;
			return true;
		}
		#endregion

		#region ShowViewUpdate

		/// <summary>
		/// Copies the active study-grid row into a fresh splitStudy, the target AssociateStudy
		/// uses; does nothing while m_IsUnlocked is false. splitStudy is replaced before the UID
		/// check, so a blank-UID row leaves a target without its UID set.
		/// </summary>
		private void xamDataGrid_Study_RecordActived(object sender, RecordActivatedEventArgs e)
		{
			if (!m_IsUnlocked) { return; }
			try
			{
				var xamDataGrid = sender as XamDataGrid;
				var rec = xamDataGrid.ActiveRecord as DataRecord;
				if (rec.RecordType != RecordType.DataRecord)
				{
					return;
				}
				splitStudy = new StudyRecord();
				string strUid = rec.Cells["InstanceUID"].Value.ToString();
				if (string.IsNullOrEmpty(strUid))
				{
					MessageBox.Show("Cannot operate due to blank Study UID in study.");
					return;
				}
				splitStudy.UID = strUid;
				splitStudy.Modality = rec.Cells["Modality"].Value.ToString();
				splitStudy.MRN = rec.Cells["MRN"].Value.ToString();
				splitStudy.Lastname = rec.Cells["LastName"].Value.ToString();
				splitStudy.Firstname = rec.Cells["FirstName"].Value.ToString();
				splitStudy.MI = rec.Cells["MiddleInitial"].Value.ToString();
				splitStudy.Sex = rec.Cells["Sex"].Value.ToString();
				splitStudy.Accession = rec.Cells["AccessionNumber"].Value.ToString();
				// A DBNull birth date leaves BirthDate unset. The StudyDate cast has no such
				// guard, so a null there raises an exception, which the catch below shows in a
				// message box.
				if (rec.Cells["Birthdate"].Value != DBNull.Value)
				{
					splitStudy.BirthDate = (DateTime)rec.Cells["Birthdate"].Value;
				}
				splitStudy.DESC = rec.Cells["ProcedureDesc"].Value.ToString();
				splitStudy.Examcode = rec.Cells["StudyID"].Value.ToString();
				splitStudy.ReferMD = rec.Cells["ReferringPhysician"].Value.ToString();
				splitStudy.SetStudyDateTime((DateTime)rec.Cells["StudyDate"].Value);
				splitStudy.weight = rec.Cells["WeightKg"].Value.ToString();
				splitStudy.height = rec.Cells["HeightCM"].Value.ToString();
				splitStudy.Reason = rec.Cells["Reason"].Value.ToString();
				splitStudy.Priority = rec.Cells["Priority"].Value.ToString();
				splitStudy.Diagnosis = rec.Cells["Diagnosis"].Value.ToString();
				splitStudy.Location = rec.Cells["Location"].Value.ToString();
				splitStudy.Owner = rec.Cells["Owner"].Value.ToString();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Viewupdate Error in xamDataGrid_Study_RecordActived: " + exc.Message);
			}
		}

		/// <summary>
		/// Same as the study-grid handler, but reads the order grid's column names and also
		/// captures the order number, alternate patient ID, other name and referring ID.
		/// </summary>
		private void xamDataGrid_OrderListAssoc_RecordActived(object sender, RecordActivatedEventArgs e)
		{
			if (!m_IsUnlocked) { return; }
			try
			{
				var xamDataGrid = sender as XamDataGrid;
				var rec = xamDataGrid.ActiveRecord as DataRecord;
				if (rec.RecordType != RecordType.DataRecord)
				{
					return;
				}
				splitStudy = new StudyRecord();
				splitStudy.order = rec.Cells["OrderNumber"].Value.ToString();
				string strUid = rec.Cells["StudyInstanceUID"].Value.ToString();
				if (string.IsNullOrEmpty(strUid))
				{
					MessageBox.Show("Cannot operate due to blank StudyInstanceUID in order.");
					return;
				}
				splitStudy.UID = strUid;
				splitStudy.Modality = rec.Cells["Modality"].Value.ToString();
				splitStudy.MRN = rec.Cells["MRN"].Value.ToString();
				splitStudy.Lastname = rec.Cells["LastName"].Value.ToString();
				splitStudy.Firstname = rec.Cells["FirstName"].Value.ToString();
				splitStudy.MI = rec.Cells["MiddleInitial"].Value.ToString();
				splitStudy.Sex = rec.Cells["Sex"].Value.ToString();
				splitStudy.Accession = rec.Cells["AccessionNumber"].Value.ToString();
				if (rec.Cells["BirthDate"].Value != DBNull.Value)
				{
					splitStudy.BirthDate = (DateTime)rec.Cells["BirthDate"].Value;
				}
				splitStudy.DESC = rec.Cells["SchedProcStepDescription"].Value.ToString();
				splitStudy.Examcode = rec.Cells["SchedProcStepID"].Value.ToString();
				splitStudy.ReferMD = rec.Cells["ReferringPhysician"].Value.ToString();
				splitStudy.SetStudyDateTime((DateTime)rec.Cells["SchedProcStepStartDate"].Value);
				splitStudy.SSNalt = rec.Cells["AltPatientID"].Value.ToString();
				splitStudy.weight = rec.Cells["WeightKg"].Value.ToString();
				splitStudy.height = rec.Cells["HeightCm"].Value.ToString();
				splitStudy.Reason = rec.Cells["ReasonForExam"].Value.ToString();
				string Priority = rec.Cells["[Priority]"].Value.ToString();
				// An empty order priority falls back to the priority of the study being viewed.
				if (String.IsNullOrEmpty(Priority)) { Priority = ViewUpdate.Priority; }
				splitStudy.Priority = Priority;
				splitStudy.Diagnosis = rec.Cells["admittingDiagnosis"].Value.ToString();
				splitStudy.Location = rec.Cells["SchedProcStepLocation"].Value.ToString();
				splitStudy.OtherName = rec.Cells["OtherName"].Value.ToString();
				splitStudy.ReferID = rec.Cells["ReferringNPI"].Value.ToString();
				splitStudy.Owner = rec.Cells["Owner"].Value.ToString();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Viewupdate Error in xamDataGrid_OrderListAssoc_RecordActived: " + exc.Message);
			}
		}

		/// <summary>
		/// Blocks the operation only when unreadStatus() is false and StatusID is not 1. The
		/// message is formatted with the operation name twice, as given and lowercased, and literal
		/// "\n" sequences become carriage returns.
		/// </summary>
		private bool checkUnreadStatus(string who)
		{
			if (!unreadStatus() && m_ViewUpdate.StatusID != 1)
			{
				var stromsg = new SyroTec.Common.frmDialog(string.Format(Functions.GetString("resAssocErrStatus"), who, who.ToLower()).Replace("\\n", "\r")
							, "", false, false, false, "OK", "");
				ShowThenBringForward(stromsg);
				return false;
			}
			return true;
		}


		private void btnAssociateStudy_Click(object sender, RoutedEventArgs e)
		{
			AssociateStudy();
		}

		/// <summary>
		/// Validation runs as a chain: the first failing check sets strError, later checks are
		/// skipped, and one dialog shows the error. The button passes copyFiles false, which moves
		/// the files rather than copying them.
		/// </summary>
		private void AssociateStudy(bool copyFiles = false)
		{
			//Check UID
			if (!checkUnreadStatus("Association")) { return; }
			string strError = string.Empty;
			if (string.IsNullOrEmpty(splitStudy.UID))
			{
				strError = Functions.GetString("resSelectOrder");
			}

			if (string.IsNullOrEmpty(strError))
			{
				//check series
				selectionCount = m_RecordCollection == null ? 0 : m_RecordCollection.Count;
				if (selectionCount == 0)
				{
					strError = Functions.GetString("resSelectSeries");
				}
			}

			if (string.IsNullOrEmpty(strError))
			{
				// If the target order already has a linked study, that study's status must pass
				// the UnReadStatus check.
				List<List<string>> resStudyPa = StudySeriesManagementOp.OrderHasLinkedStudy(splitStudy.UID, splitStudy.MRN);
				if (resStudyPa != null)
				{
					if (!JalmetixDataTrans.UnReadStatus(JalmetixDataTrans.GetStatusIdFromString(resStudyPa[0][0]), true))
					{
						strError = Functions.GetString("resAssocErrState");
					}
				}
			}

			if (!string.IsNullOrEmpty(strError))
			{
				var stromsg = new SyroTec.Common.frmDialog(strError, "", false, false, false, "OK", "");
				ShowThenBringForward(stromsg);
				return;
			}

			// A modality mismatch asks for confirmation; Cancel aborts before anything is locked.
			if (splitStudy.Modality != m_ViewUpdate.Modality)
			{
				var info = new SyroTec.Common.frmDialog(Functions.GetString("resAssocModality"), "", false, true, false, "OK", "", "Cancel");
				ShowThenBringForward(info);
				if (!info.IsOK) return;
			}

			if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
			{
				return;
			}

			Settings.settings.DeviceActived = true;

			//check image
			lblprogress.Content = "Validating.....";
			lblprogress.Refresh();
			// For each selected row, checks whether the target already holds an object of the
			// matching kind: a JPG sequence for type 1, an image otherwise. If it does, only .dcm
			// and .pdf files may join it; any other file aborts with a message and resets the
			// label and DeviceActived.
			foreach (DataRecord selrec in m_RecordCollection)
			{
				string[] subStrings = selrec.Cells["filename"].Value.ToString().Split('|');
				if (subStrings.Length < 4)
				{
					return;
				}
				short objType = Convert.ToInt16(subStrings[1]);
				string fileName = subStrings[2].ToLower();
				Logger.Instance.WriteToLogInformation("selected file is : " + fileName);

				StudySeriesManagementOp.ImageTypeMatch imageTypeMatch = StudySeriesManagementOp.IsJPGSequence;

				if (objType != 1)  // first type not jpgseq, look for imagetype only
				{
					Logger.Instance.WriteToLogInformation("object type is not image, " + objType.ToString() + " : looking for IMG");
					imageTypeMatch = StudySeriesManagementOp.IsImage;
				}
				else
					Logger.Instance.WriteToLogInformation("looking for JPG Sequence");


				Logger.Instance.WriteToLogInformation("target study : " + splitStudy.UID + " date: " + splitStudy.iStudyDate.ToString());

				if (StudySeriesManagementOp.HasImgJsfObject(splitStudy.Owner, splitStudy.UID, splitStudy.iStudyDate, imageTypeMatch))
				{
					// allow DCM

					if (!fileName.EndsWith(@".pdf"))
					{
						if (fileName.EndsWith(@".dcm")) { continue; } // can merge imgjsfseq with dcm

						// can merge imgjsfseq with imgjsfseq only
						SyroTec.Common.frmDialog stromsg = new SyroTec.Common.frmDialog(Functions.GetString("resForbidImgMix"), "", false, false, false, "OK", "");
						ShowThenBringForward(stromsg);
						lblprogress.Content = string.Empty;
						lblprogress.Refresh();
						Settings.settings.DeviceActived = false;
						return;
					}
					Logger.Instance.WriteToLogInformation(" allowing DCM ");
				}

			}

			lblprogress.Content = "Associating.....";
			lblprogress.Refresh();

			#region UnLock and Lock Study methods used to lock the study and perform a set of action
			// Locks the study before the background work; the UI continuation unlocks it.
			lockStudyBeforeThread();
			#endregion
			// Visibility is read here on the UI thread because the task body runs on a thread-pool
			// thread, where WPF controls cannot be accessed.
			bool orderListVisible = xamDataGrid_OrderList_Associate.Visibility == Visibility.Visible;
			try
			{
			// On a pool thread: sets the study UID from orders, snapshots the selection into a
			// list, then copies or moves the files. The splash screen is closed and the window
			// re-raised through Dispatcher.Invoke because they belong to the UI thread.
			Task.Factory.StartNew(() =>
			{
				string dirname = Functions.GetCachePath(Settings.settings.Hhandle_Query, ViewUpdate.Owner, ViewUpdate.UID, ViewUpdate.iStudyDate);

				StudySeriesManagementOp.SetSUIDFromOrders(m_ViewUpdate.Owner, m_ViewUpdate.accountID, m_ViewUpdate.iStudyDate.ToString(), splitStudy, this, copyFiles);
				SyroTec.Common.JalmetixSplashScreen thumbnailSplashScreen = new SyroTec.Common.JalmetixSplashScreen(null);
				List<Record> Records = new List<Record>();
				foreach (Record rec in this.m_RecordCollection)
				{
					Records.Add(rec);
				}
				StudySeriesManagementOp.AssociateStudyOrigin origin = StudySeriesManagementOp.AssociateStudyOrigin.study;
				if (copyFiles)
				{
					StudySeriesManagementOp.CopyStudyFiles(origin, m_ViewUpdate, Records, splitStudy, m_JPEGObj, lblprogress, dirname, this);
				}
				else
				{
					if (orderListVisible) { origin = StudySeriesManagementOp.AssociateStudyOrigin.order; }
					StudySeriesManagementOp.ChangeAndMoveStudyFiles(origin, m_ViewUpdate, Records , splitStudy, m_JPEGObj, lblprogress, this);
				}

				this.Dispatcher.Invoke(new Winforms.MethodInvoker(() =>
					{
						thumbnailSplashScreen.Close();
						// Turning Topmost off and back on pushes the window to the front again.
						this.Topmost = false;
						this.Topmost = true;
						this.Activate();
					}));
			}, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(task =>
			{
				// This continuation runs on uiScheduler. IsCompleted is also true for a faulted
				// task, so the series reload, label update and unlock happen either way. The
				// source study is deleted only for a move that did not fault and that selected
				// every series, for example 5 selected out of 5.
				if (task.IsCompleted)
				{
					SetSeriesData(m_ViewUpdate.Owner,m_ViewUpdate.UID, m_ViewUpdate.iStudyDate, m_ViewUpdate.StudyKey);
					//Call for study deletion if all the images are associated
					if (!copyFiles && !task.IsFaulted && m_totalSeriesNumber == selectionCount)
					{
						StudySeriesManagementOp.DeleteStudyAfterMerge(m_ViewUpdate, ViewUpdate);
					}
					lblprogress.Content = "Done...";
					// The event is raised only when it has a subscriber, passing ViewUpdate.
					if (this.GridWithConstFilterEvent != null)
						this.GridWithConstFilterEvent(this.ViewUpdate);
					Settings.settings.DeviceActived = false;
					unLockStudyAfterThread();
				}
			}, uiScheduler)
			.ContinueWith(this.CloseWindowOnDeleteStudy, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
		}
			catch
			{

			}
		}
		
		/// <summary>
		/// Runs after the UI continuation completes and closes the window through the exit handler
		/// when the selection count equals the total series count.
		/// </summary>
		private void CloseWindowOnDeleteStudy(Task task)
		{
			if(m_totalSeriesNumber == selectionCount)
			{
				
				this.Dispatcher.Invoke(new Winforms.MethodInvoker(()=>btnexit_Click(this, new RoutedEventArgs())));
				
			}
		}

		#endregion

		/// <summary>
		/// Switches to the audit tab: clears the other grids' data sources and filter combos, hides
		/// the tab buttons, then loads the study's audit trail.
		/// </summary>
		private void navAudit_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				using (new WaitCursor())
				{
					//Reset Variables and DataSource
					{
						currentNavLabel = activeNavigationLabel.Audit;
						xamDataGrid_SeriesList.DataSource = null;
						xamDataGrid_OrderList_Associate.DataSource = null;
						xamDataGrid_LinkStudy.DataSource = null;
						xamDataGrid_OrderList.DataSource = null;
						xamDataGrid_findRefphy.DataSource = null;
					}
					//Added to reset previous choices
					ComboOrderFilter.SelectedIndex = -1;
					ComboOrderFilterAssociate.SelectedIndex = -1;

					// Updating Button Visibility
					{
						ShowHideButton(false);
					}

					#region Function Used for Database actions
					xamDataGrid_AuditList.FontSize = Settings.settings.Font_Size;

					AuditTrailModel auditTrailModel = new AuditTrailModel(m_ViewUpdate.Owner, m_ViewUpdate.UID, false);
					xamDataGrid_AuditList.DataSource = auditTrailModel.AuditTrailDV;
					FieldSortDescription SortDirection = new FieldSortDescription();
					SortDirection.Direction = ListSortDirection.Descending;
					SortDirection.FieldName = "AccessDate";
					// Existing sort fields are cleared so that descending AccessDate, newest
					// first, is the only sort.
					this.xamDataGrid_AuditList.FieldLayouts["FieldLayout"].SortedFields.Clear();
					xamDataGrid_AuditList.FieldLayouts["FieldLayout"].SortedFields.Add(SortDirection);
					m_OrderRec = false;

					#endregion


				}
			}
			catch (Exception exc)
			{
				Logger.Instance.WriteException("Viewupdate navAudit_MouseDown error", exc);
			}


		}
	}
}
