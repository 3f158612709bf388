/*
 * Builds HTML fragments for the report preview and pushes them into an embedded WebBrowser by
 * calling page-side script functions such as updateSection and clearSection. UpdateSignSec
 * composes the signature block. SetScriptForRptTable picks a renderer from the linked table's
 * style code and sends the markup to the named section. Other members open the conclusion
 * free-text editor and handle its close, pass section-launch requests to the LaunchSection
 * delegate, keep the diagnostic image list, and toggle read-only and spell-check on the scripting
 * helper. Every script call goes through webBrowserInvoke, which does nothing and returns false
 * until _pageLoadCompleted is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec;

namespace MelbeMex.PatientStudyCentric
{
	public partial class previewpage : Page, IDisposable, ILockableInterface
	{
		/// <summary>
		/// Takes one of three paths. When enableCC is set, the call is not initial and showCC is
		/// on, it fills the three CC sections. When enableCC is false, it builds the signature
		/// markup here. Otherwise it uses the markup from getSignby. Any exception inside is caught
		/// and discarded, so sections already sent to the page stay as they are.
		/// </summary>
		public void UpdateSignSec(bool enableCC, bool isInitial, DateTime signDate, string signedby)
		{
			// The "disable" value clears _EnableSignLink and any other value, including null, sets
			// it. The split-signature branch reads the flag to decide whether signedby may replace
			// the stored first signer.
			if (signedby == "disable")
			{
				_EnableSignLink = false;
			}
			else
			{
				_EnableSignLink = true;
			}

			StringBuilder sigScripting = new StringBuilder();
			try
			{
				if (enableCC && !isInitial && srexchange.PPSettings.showCC)
				{
					string cc1 = setCC(1, CCmode.LabelToText);
					webBrowserInvoke("updateSection", new object[] { "ccTxt", cc1 });

					string cc2 = setCC(2, CCmode.LabelToText);
					webBrowserInvoke("updateSection", new object[] { "ccTxt2", cc2 });

					string cc3 = setCC(3, CCmode.LabelToText);
					webBrowserInvoke("updateSection", new object[] { "ccTxt3", cc3 });
				}
				else if (!enableCC)
				{
					if (srexchange.PPSettings.fullLineBreaks)
					{
						sigScripting.Append(lineBreak);
					}

					// Opening tag for every signer name; each name is closed with "</span>". When
					// srMode is 1 the names are underlined, bold and in a serif font.
					string color = "<span>";
					if (srMode == 1)
					{
						string fontFamily = "Garamond, Century";
						color = "<span style='text-decoration: underline; FONT-SIZE:16; font-family: "
                            + fontFamily + ";font-weight:bold'>";
					}

					// Counts Message-type sections in _rpts. Only the split-signature addendum
					// branch reads it, to decide whether earlier amenders are listed.
					int reportCount = 0;
					var rptmsg = from x in _rpts where x.secType == SRExchange.RptSection.SectType.Message select x;
					if (rptmsg != null)
					{
						reportCount = rptmsg.Count();
					}
					string signlabel = Functions.GetString("resElecSignedBy");

					// Builds the bold label, a line break and the opening name span, so only the
					// name and "</span>" need appending.
					string htmlDNSString = string.Format("<b>{0}</b><br/>{1}", signlabel, color);
					// A SplitSignby of "0" selects the single-signer layout: the recorded signing
					// history first, then the current signer line.
					if (srexchange.SplitSignby == "0")
					{
						if (signedSRIs != null && signedSRIs.Count > 0)
						{
							// Walks signedSRIs from the last index down to 0. The first non-empty
							// entry uses the signed-by label, and every later one uses the
							// amended-by label. For example, with 3 entries, index 2 prints with
							// no tag, then indexes 1 and 0 print as amended with " [ADDENDUM]".
							// Once any entry prints, the current signer line below also uses the
							// amended-by label.
							for (int j = signedSRIs.Count - 1; j >= 0; j--)
							{
								if (!string.IsNullOrEmpty(signedSRIs[j].szSignedBy))
								{
									sigScripting.Append("<br/><br/>");
									sigScripting.Append(htmlDNSString);
									sigScripting.Append(signedSRIs[j].szSignedBy);
									sigScripting.Append("</span><br/>");
									// Strips "[" characters before getSignedTimeStamp formats the
									// stored stamp.
									string timestamp = signedSRIs[j].szSignedTimeStamp.Replace("[", "");
									string srttimestamp = getSignedTimeStamp(timestamp);
									sigScripting.Append(srttimestamp);
									if (j < signedSRIs.Count - 1)
									{
										sigScripting.Append(" [ADDENDUM]");
									}
									signlabel = Functions.GetString("resElecAmendedBy");
									htmlDNSString = string.Format("<b>{0}</b><br/>{1}", signlabel, color);
								}
							}
						}

						// With no signer name, an underscore rule is written so the block still
						// shows a blank signature line.
						sigScripting.Append("<br/><br/>");
						sigScripting.Append(htmlDNSString);
						if (!string.IsNullOrEmpty(signedby))
						{
							sigScripting.Append(signedby);
						}
						else
						{
							sigScripting.Append("__________________________");
						}
						sigScripting.Append("</span><br/>");

						if (srexchange.SPSettings.signUseTimestamp)
						{
							sigScripting.Append(Functions.GetTimeStampDefaultFormat(signDate));
						}

						if (_iReportEnum == settings.ReportEnum.Addendum)
						{
							sigScripting.Append(" [ADDENDUM]");
						}
					}
					else
					{
						// The split layout prints two physician lines from values stored on
						// srexchange.
						string FirstSignedby = srexchange.FirstSignedby;
						string firstsignedon = srexchange.firstsignedon;
						// Outside an addendum, a non-empty signedby replaces the stored first
						// signer, but only while the sign link is enabled.
						if (_iReportEnum != settings.ReportEnum.Addendum && !string.IsNullOrEmpty(signedby) && _EnableSignLink)
						{
							FirstSignedby = signedby;
						}

						string SecondSignedby = srexchange.SecondSignedby;
						string secondsignedon = srexchange.secondsignedon;
						// The "SignedForBoth" marker makes the first line show the second signer's
						// name, or settings.Full_Name when that is empty. The second line still
						// prints SecondSignedby or the underscore rule.
						if (FirstSignedby == "SignedForBoth")
						{
							if (!string.IsNullOrEmpty(SecondSignedby))
							{
								FirstSignedby = SecondSignedby;
							}
							else
							{
								FirstSignedby = settings.Full_Name;
							}
						}
						// A physician suffix is added to the label in parentheses, e.g. "<label>
						// (<suffix>)".
						if (!string.IsNullOrEmpty(srexchange.PhysicianSuffix1))
						{
							signlabel = String.Format("{0} ({1})", Functions.GetString("resElecSignedBy"), srexchange.PhysicianSuffix1);
						}

						htmlDNSString = string.Format("<b>{0}</b><br/>{1}", signlabel, color);
						sigScripting.Append(htmlDNSString);
						if (!string.IsNullOrEmpty(FirstSignedby))
						{
							sigScripting.Append(FirstSignedby);
						}
						else
						{
							sigScripting.Append("__________________________");
						}
						sigScripting.Append("</span><br/>");
						// A stored signing time takes precedence. signDate is used only when none
						// is stored and signUseTimestamp is on.
						if (!string.IsNullOrEmpty(firstsignedon))
						{
							sigScripting.Append(firstsignedon);
						}
						else if (srexchange.SPSettings.signUseTimestamp)
						{
							sigScripting.Append(Functions.GetTimeStampDefaultFormat(signDate));
						}

						sigScripting.Append("<br/><br/>");
						// The label is reset so the first physician's suffix does not carry over
						// to the second line.
						signlabel = Functions.GetString("resElecSignedBy");
						if (!string.IsNullOrEmpty(srexchange.PhysicianSuffix2))
						{
							signlabel = String.Format("{0} ({1})", Functions.GetString("resElecSignedBy"), srexchange.PhysicianSuffix2);
						}
						htmlDNSString = string.Format("<b>{0}</b><br/>{1}", signlabel, color);
						sigScripting.Append(htmlDNSString);
						if (!string.IsNullOrEmpty(SecondSignedby))
						{
							sigScripting.Append(SecondSignedby);
						}
						else
						{
							sigScripting.Append("__________________________");
						}
						sigScripting.Append("</span><br/>");
						if (!string.IsNullOrEmpty(secondsignedon))
						{
							sigScripting.Append(secondsignedon);
						}
						else if (srexchange.SPSettings.signUseTimestamp)
						{
							sigScripting.Append(Functions.GetTimeStampDefaultFormat(signDate));
						}
						// For an addendum with a signer, earlier amenders are listed before the
						// current one. The loop starts at Count-2, so the last entry is skipped,
						// and it runs only when there are Message sections and at least two
						// entries. The current amender's line always carries signDate, whatever
						// signUseTimestamp says.
						if (_iReportEnum == settings.ReportEnum.Addendum && !string.IsNullOrEmpty(signedby))
						{
							signlabel = Functions.GetString("resElecAmendedBy");
							htmlDNSString = string.Format("<b>{0}</b><br/>{1}", signlabel, color);
							if (reportCount > 0 && signedSRIs != null && signedSRIs.Count > 1)
							{
								for (int j = signedSRIs.Count - 2; j >= 0; j--)
								{
									if (!string.IsNullOrEmpty(signedSRIs[j].szSignedBy))
									{
										sigScripting.Append("<br/><br/>");
										sigScripting.Append(htmlDNSString);
										sigScripting.Append(signedSRIs[j].szSignedBy);
										sigScripting.Append("</span><br/>");
										string timestamp = signedSRIs[j].szSignedTimeStamp.Replace("[", "");
										string srttimestamp = getSignedTimeStamp(timestamp);
										sigScripting.Append(srttimestamp);
										sigScripting.Append(" [ADDENDUM]");
									}
								}
							}

							sigScripting.Append("<br/><br/>");
							sigScripting.Append(htmlDNSString);
							sigScripting.Append(signedby);
							sigScripting.Append("</span><br/>");
							sigScripting.Append(Functions.GetTimeStampDefaultFormat(signDate));
							sigScripting.Append(" [ADDENDUM]");
						}
					}

					// webBrowserInvoke returns false when the page has not finished loading or the
					// script threw. The update is then retried once after blocking the calling
					// thread for 50 ms, and the second result is ignored.
					if (!webBrowserInvoke("updateSection", new object[] { "idsign", sigScripting.ToString() }))
					{
						System.Threading.Thread.Sleep(50);
						webBrowserInvoke("updateSection", new object[] { "idsign", sigScripting.ToString() });
					}
				}
				else
				{
					// In this path getSignby supplies the whole signature markup.
					string sig = getSignby();
					sigScripting.Clear();
					sigScripting.Append(sig);
					if (!webBrowserInvoke("updateSection", new object[] { "idsign", sigScripting.ToString() }))
					{
						System.Threading.Thread.Sleep(50);
						webBrowserInvoke("updateSection", new object[] { "idsign", sigScripting.ToString() });
					}
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Drops the delegate references and the image list. AddStudyDiagnosticJPG recreates the
		/// list on its next call.
		/// </summary>
		void previewpage_Unloaded(object sender, RoutedEventArgs e)
		{
			LaunchSection = null;
			ConclHasFreeText = null;
			imagesFiles = null;
		}
		/// <summary>
		/// "embeded" images are rejected. Existing images whose type contains the given type are
		/// then filtered. Without deleteExisting, all of them are removed and newImgs are added.
		/// With deleteExisting, only those whose type and path match an entry in newImgs are
		/// removed, and nothing is added. The selected images are then re-sent to UpdateImage, with
		/// the second argument false for the OB database and true otherwise.
		/// </summary>
		public void AddStudyDiagnosticJPG(List<SRIimage> newImgs, string type, bool append = true, bool deleteExisting = false)
		{
			if (type == "embeded")
				throw new Exception("usage, use this only for diagnostic images");

			if (imagesFiles == null)
				imagesFiles = new List<SRIimage>();
			else
			{
				// Iterates over a copy so Remove can change imagesFiles without breaking the loop.
				SRIimage[] existingImgs = imagesFiles.ToArray();
				for (int idx = 0; idx < existingImgs.Length; ++idx)
				{
					SRIimage image = existingImgs[idx];
					// Contains is a substring test, so type "x" also matches an image of type
					// "xy".
					if (image.type.Contains(type))
					{
						if (!deleteExisting || newImgs.Exists((x) => x.type.Equals(image.type) && x.path.Equals(image.path)))
							imagesFiles.Remove(image);
					}
				}
			}

			if (!deleteExisting)
			{
				// Each image is inserted at index 0 in turn, so [a, b] ends up at the front as b,
				// a.
				foreach (var ni in newImgs)
					imagesFiles.Insert(0, ni);
			}

			if (srexchange.database.Equals("OB", StringComparison.CurrentCultureIgnoreCase))
				UpdateImage(new List<SRIimage>(from im in imagesFiles where im.selected select im), false, 0, "sectionimage");
			else
				UpdateImage(new List<SRIimage>(from im in imagesFiles where im.selected select im), true, 0, "sectionimage");
		}
		/// <summary>
		/// Needs a conclusion section in _rpts and a conclusion rptSection with at least one group.
		/// Opens the editor without blocking and owned by this page's window. SetReadOnlyEvent is
		/// raised now and balanced by UnSetReadOnlyEvent in the Closed handler.
		/// </summary>
		public void ConclusionFreeText()
		{
			var report = _rpts.FirstOrDefault(x => x.secType == SRExchange.RptSection.SectType.conclusion);
			var group = srexchange.rptSections.FirstOrDefault(x => x.secType == SRExchange.RptSection.SectType.conclusion).rptGroups[0];

			editfreetext = new SRIconclEditFreeText(report, group);
			editfreetext.Owner = Window.GetWindow(this);
			SetReadOnlyEvent?.Invoke(this, EventArgs.Empty);

			editfreetext.Closed += Editfreetext_Closed;
			editfreetext.Show();
		}

		/// <summary>
		/// Always lifts read-only and unsubscribes. Only on save does it re-render the conclusion
		/// section under its rptsecLookup id, report true to ConclHasFreeText unless the editor
		/// rebuilt the text, notify listeners and drop the editor reference.
		/// </summary>
		private void Editfreetext_Closed(object sender, EventArgs e)
		{
			UnSetReadOnlyEvent?.Invoke(this, EventArgs.Empty);
			if (sender is Window)
			{
				(sender as Window).Closed -= Editfreetext_Closed;
			}
			if (editfreetext.isSaved)
			{
				var report = _rpts.FirstOrDefault(x => x.secType == SRExchange.RptSection.SectType.conclusion);
				string sectionId = rptsecLookup[report];

				SetScriptForSection(sectionId, report);
				if (ConclHasFreeText != null)
				{
					if (!editfreetext.isReBuild)
					{
						ConclHasFreeText(true);
					}
					else
					{
						ConclHasFreeText(false);
					}
				}
				if (NotifyRptChanges != null)
				{
					NotifyRptChanges();
				}
				editfreetext = null;
			}
		}

		/// <summary>
		/// The flag is set even when no LaunchSection handler is attached. If no to-do has the menu
		/// string, "Findings" falls back to the first finding-type to-do. Any other name passes
		/// null to the handler.
		/// </summary>
		public void LaunchSectionEx(string name, bool forceRefresh = true)
		{
			launchSectionFromPreview = true;
			if (LaunchSection != null)
			{
				var todo = srexchange.toDos.FirstOrDefault(t => t.menuString == name);
				if (todo == null && name == "Findings") // exam findings maps to findings
				{
					todo = srexchange.toDos.FirstOrDefault(t => t.secType == SRExchange.RptSection.SectType.finding);
				}
				LaunchSection(todo, forceRefresh);
			}
		}

		/// <summary>
		/// Assumes ObjectForScripting holds an ObjectForScriptingHelper, whose inReadOnlyMode flag
		/// receives the value.
		/// </summary>
		public void SetScriptingToReadonly(bool readonlyval)
		{
			if (wbPreview != null)
			{
				((ObjectForScriptingHelper)wbPreview.ObjectForScripting).inReadOnlyMode = readonlyval;
			}
		}

		/// <summary>
		/// Targets the main preview browser.
		/// </summary>
		private bool webBrowserInvoke(string scriptName, object[] objects)
		{
			return webBrowserInvoke(scriptName, objects, wbPreview);
		}

		/// <summary>
		/// Returns false before the page has loaded so callers can retry. A null browser counts as
		/// success without doing anything. Exceptions are logged, shown in a dialog together with
		/// the script name and arguments, and return false.
		/// </summary>
		private bool webBrowserInvoke(string scriptName, object[] objects, System.Windows.Controls.WebBrowser wbBrow)
		{
			try
			{
				if (_pageLoadCompleted == false)
					return false;

				if (wbBrow == null)
					return true;

				if (objects == null)
				{
					wbBrow.InvokeScript(scriptName);
				}
				else
				{
					wbBrow.InvokeScript(scriptName, objects);
				}
			}
			catch (Exception e)
			{
				Logger.Instance.WriteException("webBrowserInvoke preview page update", e);
				var sMsg = scriptName;
				if (objects != null)
				{
					// The arguments are joined with " : " and cut to 80 characters, e.g.
					// "updateSection : idsign : <html…" keeps only its first 80.
					sMsg = scriptName + " : " + string.Join(" : ", objects);
					if (sMsg.Length > 80)
						sMsg = sMsg.Substring(0, 80);
				}

                SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Functions.GetString("resWebBrowserError"))
                {
					finePrint = e.Message + " : " + sMsg,
					ShowInTaskbar = true
				};
				dlg.ShowDialog();
				return false;
			}

			return true;
		}
		/// <summary>
		/// True only when srx is not null and its ICDTable is non-empty.
		/// </summary>
		public static bool HasICD(SRExchange.SrExchange srx)
		{
			if (srx == null)
				return false;
			return !string.IsNullOrEmpty(srx.ICDTable);
		}

		/// <summary>
		/// Clears the local flag and tells the scripting helper. It reaches the helper through
		/// wbPreview directly.
		/// </summary>
		public void TurnOffSpellCheck()
		{
			_isSpellCheck = false;
			((ObjectForScriptingHelper)wbPreview.ObjectForScripting).ProcessSpellCheck(false);
		}

		/// <summary>
		/// Returns null without touching the page when the id is empty or there are no tables.
		/// Otherwise it clears the section and renders the whole collection in the style of the
		/// first table: STYL001 entries, STYL003 columns, STYL004 column pairs, STYLBIO biometry,
		/// and anything else as sections. It then sends the markup and returns it.
		/// </summary>
		private StringBuilder SetScriptForRptTable(string sectionid, IEnumerable<SRExchange.Report> reportTables, string fetus = "")
		{
			if (string.IsNullOrEmpty(sectionid) || reportTables == null || reportTables.Count() <= 0)
			{
				return null;
			}

			webBrowserInvoke("clearSection", new object[] { sectionid });

			StringBuilder a = null;
			var firstRT = reportTables.First();
			if (firstRT.linkedTable.style == "STYL001")
			{
				a = SetScriptForRptTableRptEntry(reportTables);
			}
			else if (firstRT.linkedTable.style == "STYL003")
			{
				a = SetScriptForRptTableColumns(reportTables);
			}
			else if (firstRT.linkedTable.style == "STYL004")
			{
				a = SetScriptForRptTableColumnPair(reportTables);
			}
			else if (firstRT.linkedTable.style == "STYLBIO")
			{
				// With no fetus given, the last character of the report text mapped to this
				// section is used. Anything other than "B" or "C" becomes "A", e.g. text ending in
				// "C" gives C and text ending in "1" gives A.
				if (string.IsNullOrEmpty(fetus) && rptsecLookup.ContainsValue(sectionid))
				{
					SRExchange.Report sKey = rptsecLookup.FindKeyByValue(sectionid);
					if (sKey != null)
					{
						fetus = sKey.text.Last().ToString();
					}
				}

				if (fetus != "B" && fetus != "C")
				{
					fetus = "A";
				}
				a = SetScriptForRptTableBio(reportTables, fetus);
			}
			else
			{
				a = SetScriptForRptTableRptSection(reportTables);
			}

			webBrowserInvoke("updateSection", new object[] { sectionid, a.ToString() });
			return a;
		}

		/// <summary>
		/// Each table is converted with CreateTableV1. Only tables with rows are appended, and the
		/// builder returned by GenerateHTMLTable is carried forward.
		/// </summary>
		private StringBuilder SetScriptForRptTableRptEntry(IEnumerable<SRExchange.Report> reportTables)
		{
			StringBuilder a = new StringBuilder();
			if (srexchange.PPSettings.fullLineBreaks)
			{
				a.Append(lineBreak);
			}

			foreach (var item in reportTables)
			{
				DataTable itemTable = SRExchange.RptTable.CreateTableV1(item.linkedTable);
				if (itemTable.Rows.Count > 0)
				{
					a = GenerateHTMLTable(a, itemTable);
				}
			}
			return a;
		}

		/// <summary>
		/// Writes a title, the table opening and an optional header row. It then collects labels
		/// into left and right lists for generateOBFlatBiometryTable, which writes the body.
		/// </summary>
		private StringBuilder SetScriptForRptTableBio(IEnumerable<SRExchange.Report> reportTables, string fetus)
		{
			StringBuilder a = new StringBuilder();
			if (srexchange.PPSettings.fullLineBreaks)
			{
				a.Append(lineBreak);
			}

			if (reportTables == null || reportTables.Count() <= 0)
			{
				return a;
			}

			var rep = reportTables.First();

			string sFetus = "Fetus";
			string fetusNameAlert = "";
			var rptSection = rep.linkedRptBase as SRExchange.RptSection;
			if (rptSection != null)
			{
				// The section suffixes _0, _1 and _2 or the fetus letter choose the label. The "A"
				// case is tested first, so it wins. For a single pregnancy, fetus A keeps the
				// plain "Fetus" label with no letter in the title.
				if (rptSection.section.EndsWith("_0") || fetus == "A")
				{
					if (srexchange.plurality <= 1) // single
					{
						fetusNameAlert = "";
					}
					else if (srexchange.plurality > 1)
					{
						sFetus = "Fetus A";
						fetusNameAlert = " A";
					}

				}
				else if (rptSection.section.EndsWith("_1") || fetus == "B")
				{
					sFetus = "Fetus B";
					fetusNameAlert = " B";
				}
				else if (rptSection.section.EndsWith("_2") || fetus == "C")
				{
					sFetus = "Fetus C";
					fetusNameAlert = " C";
				}
			}

			var tableName = rep.linkedTable.tableName;
			// With srMode 3 the title is upper-cased.
			if (srMode == 3)
			{
				tableName = tableName.ToUpper();
			}

			a.Append("<p class='title'>" + tableName + fetusNameAlert + ":</p>");

			// When no CSS class is set, "samplecoll" is used for borderless tables and "sample"
			// otherwise. Borderless tables also get the rptSpacingBorderless attributes.
			string tableCSS = reportTables.First().linkedTable.tableCSS;
			if (string.IsNullOrEmpty(tableCSS))
			{
				tableCSS = srexchange.PPSettings.borderlessTable ? "samplecoll" : "sample";
			}

			if (srexchange.PPSettings.borderlessTable)
			{
				a.Append("<table " + rptSpacingBorderless + " class='" + tableCSS + "'>");
			}
			else
			{
				a.Append("<table " + rptSpacing + " class='" + tableCSS + "'>");
			}

			// The header row is written only when headers are allowed and at least one is
			// non-empty. Once written, empty headers still produce empty cells.
			if (!srexchange.PPSettings.headerlessTable && rep.linkedTable.columnHeaders != null && rep.linkedTable.columnHeaders.Count > 0)
			{
				if (rep.linkedTable.columnHeaders.Exists((ch) => !string.IsNullOrEmpty(ch)))
				{
					a.Append(tableRowStart);
					foreach (var item in rep.linkedTable.columnHeaders)
					{
						a.Append(measurementTableHeaderClosed + item + "</th>");
					}
					a.Append(tableRowEnd);
				}
			}

			var left = new List<string>();
			var right = new List<string>();
			List<string> currtbl = null;
			// maxItems is the number of '~'-separated labels in the first group column. Cells with
			// a column key below it go to left and the rest go to right. For example, "a~b~c"
			// gives 3, so columns 0–2 go left.
			int maxItems = rep.linkedTable.groupCols[0].LabelsForDesigner.Split(new[] { '~' }).Count();
			foreach (var row in rep.linkedTable.cells)
			{
				if (row.Value != null)
				{
					foreach (var col in row.Value)
					{
						if (col.Value != null && col.Value.obj != null)
						{
							currtbl = (uint)col.Key < maxItems ? left : right;

							// save column value
							var re = col.Value.obj as SRExchange.RptEntry;
							// Plain strings are added as they are. An entry adds its menuString
							// only if it is selected, has a non-empty inputValue and is not
							// already in the list.
							if (re == null && col.Value.obj is string)
							{
								currtbl.Add(col.Value.obj.ToString());
							}
							else
							{
								// The inner if/else belongs to the fetus test. For B or C, the
								// entry is looked up again by menuString in that fetus's
								// sub-report group. When rep has no subReports, rep becomes the
								// section's report and keeps that value for later cells and for
								// the body step below.
								if (fetus == "B" || fetus == "C")
									if (rep.subReports == null)
									{
										rep = (rep.linkedRptBase as SRExchange.RptSection).report;
										if (rep == null)
											continue;
									}
									else
									{
										var levelA = rep.subReports.FirstOrDefault(x => x.rptText.Equals(sFetus, StringComparison.CurrentCultureIgnoreCase));
										if (levelA == null)
											continue;

										var firstsub = (levelA.linkedRptBase as SRExchange.RptGroup);
										if (firstsub != null)
										{
											re = firstsub.rptEntries.FirstOrDefault(reg => reg.menuString == re.menuString) as SRExchange.RptEntry;
										}
									}

								if (re != null && !currtbl.Contains(re.menuString) && re.selected && !string.IsNullOrEmpty(re.inputValue))
								{
									currtbl.Add(re.menuString);
								}
							}
						}
					}
				}
			}

			// The body comes from the sub-report whose text matches the fetus label, compared
			// without regard to case. When rep has no sub-reports, the lookup uses
			// srexchange.mainOB instead.
			if (rep.subReports != null)
			{
				var fetusRep = rep.subReports.FirstOrDefault(x => x.rptText.Equals(sFetus, StringComparison.CurrentCultureIgnoreCase));
				if (fetusRep != null && fetusRep.subReports != null && fetus == "A")
				{
					generateOBFlatBiometryTable(a, fetusRep.subReports, TableDirection.None, left, right);
				}
				else if (fetusRep != null && fetusRep.subReports != null && fetus == "B")
				{
					generateOBFlatBiometryTable(a, fetusRep.subReports, TableDirection.None, left, right);
				}

				if (fetusRep != null && fetusRep.subReports != null && fetus == "C")
				{
					generateOBFlatBiometryTable(a, fetusRep.subReports, TableDirection.None, left, right);
				}
			}
			else
			{
				var sub = srexchange.mainOB.report.subReports.FirstOrDefault(x => x.rptText.Equals(sFetus, StringComparison.CurrentCultureIgnoreCase));
				if (sub != null && fetus == "A")
				{
					generateOBFlatBiometryTable(a, sub.subReports, TableDirection.None, left, right);
				}
				else if (sub != null && sub.subReports != null && fetus == "B")
				{
					generateOBFlatBiometryTable(a, sub.subReports, TableDirection.None, left, right);
				}

				if (sub != null && sub.subReports != null && fetus == "C")
				{
					generateOBFlatBiometryTable(a, sub.subReports, TableDirection.None, left, right);
				}
			}

			// Closes the table and opens a paragraph for the content that follows.
			a.Append("</table><p>");

			return a;
		}

		/// <summary>
		/// Works like the entry renderer but converts each table with CreateTableV4.
		/// </summary>
		private StringBuilder SetScriptForRptTableColumnPair(IEnumerable<SRExchange.Report> reportTables)
		{
			StringBuilder a = new StringBuilder();
			if (srexchange.PPSettings.fullLineBreaks)
			{
				a.Append(lineBreak);
			}

			foreach (var item in reportTables)
			{
				DataTable itemTable = SRExchange.RptTable.CreateTableV4(item.linkedTable);
				if (itemTable.Rows.Count > 0)
				{
					a = GenerateHTMLTable(a, itemTable);
				}
			}
			return a;
		}

		/// <summary>
		/// Adds width, background-color and color from the column's ExtendedProperties to the base
		/// style, separated by ';', and wraps the result in style='…'. For example,
		/// "text-align:left" with width "30%" gives "style='text-align:left;width:30%'". With no
		/// base style and no properties, the base value is returned unchanged.
		/// </summary>
		private string TableRowStyle(DataColumn dc, string style)
		{
			string tableCellStyle = style;
			if (dc.ExtendedProperties.ContainsKey("width"))
			{
				if (!string.IsNullOrEmpty(tableCellStyle))
					tableCellStyle += ";";

				string width = dc.ExtendedProperties["width"].ToString();
				tableCellStyle = tableCellStyle + "width:" + width;
			}

			if (dc.ExtendedProperties.ContainsKey("background"))
			{
				if (!string.IsNullOrEmpty(tableCellStyle))
					tableCellStyle += ";";

				string background = dc.ExtendedProperties["background"].ToString();
				tableCellStyle = tableCellStyle + "background-color:" + background;
			}

			if (dc.ExtendedProperties.ContainsKey("color"))
			{
				if (!string.IsNullOrEmpty(tableCellStyle))
					tableCellStyle += ";";

				string color = dc.ExtendedProperties["color"].ToString();
				tableCellStyle = tableCellStyle + "color:" + color;
			}

			if (!string.IsNullOrEmpty(tableCellStyle))
			{
                tableCellStyle = "style='" + tableCellStyle + "'";
            }

            return tableCellStyle;
		}
	}
}
