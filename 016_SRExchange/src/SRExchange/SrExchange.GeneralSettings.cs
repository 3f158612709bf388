using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZTable;
using static ZTable.OB.GAMethodStrings;

namespace SRExchange
{
	public partial class SrExchange : IDisposable {

		/// <summary>
		/// Each value is reset before it is read, so a second call does not keep values from an
		/// earlier file. Lists and values noted below as "kept" are not reset when their key is
		/// empty.
		/// </summary>
		private void ReadGeneralSettings()
		{
			int intValue = 0;
			double dblValue = 0.0;

			// A non-numeric plurality stays 0, and values above 3 are capped, so "5" becomes 3.
			// There is no lower bound, so "-2" is stored as -2.
			string stringValue = iniFile.GetValue("Plurality", "General");
			_plurality = 0;
			if (int.TryParse(stringValue, out intValue))
			{
				if (intValue > 3)
				{
					intValue = 3;
				}
				_plurality = intValue;
			}

			// Any positive number collapses to 1, so "7" gives 1. Zero and negative numbers are
			// stored as parsed, and text that does not parse leaves 0.
			stringValue = iniFile.GetValue("MixedOB", "General");
			PPSettings.MixedOB = 0;
			if (int.TryParse(stringValue, out intValue))
			{
				if (intValue > 0)
				{
					intValue = 1;
				}
				PPSettings.MixedOB = intValue;
			}

			strAssignedGA = iniFile.GetValue("AssignedGA", "General");

			// Only the exact text "1" turns the coronary tree on; "true" or "2" leave it false.
			stringValue = iniFile.GetValue("CoronaryTree", "General");
			coronaryTree = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				coronaryTree = true;
			}

			// A section name that starts with FNDG_ in any letter case, such as "fndg_wm", enables
			// wall motion. The NmSections check below enables perfusion analysis the same way.
			stringValue = iniFile.GetValue("WmSections", "General");
			wallMotion = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue.StartsWith("FNDG_", StringComparison.CurrentCultureIgnoreCase))
			{
				wallMotion = true;
			}
			stringValue = iniFile.GetValue("NmSections", "General");
			perfAnalysis = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue.StartsWith("FNDG_", StringComparison.CurrentCultureIgnoreCase))
			{
				perfAnalysis = true;
			}


			// Defaults to on; only the exact text "0" turns it off.
			stringValue = iniFile.GetValue("17EchoWm", "General");
			echo17WM = true;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				echo17WM = false;
			}

			// Any non-empty value other than "0" selects imperial units, so "1" and "yes" both
			// count.
			stringValue = iniFile.GetValue("HeightWeightInImperial", "General");
			_isUnitInImperial = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue != "0")
			{
				_isUnitInImperial = true;
			}

			// The reset writes _patientHeight, while a parsed value is written through
			// patientHeight. Weight below follows the same pattern.
			stringValue = iniFile.GetValue("Height", "General");
			_patientHeight = 0;
			if (double.TryParse(stringValue, out dblValue))
			{
				patientHeight = dblValue;
			}

			stringValue = iniFile.GetValue("Weight", "General");
			_patientWeight = 0;
			if (double.TryParse(stringValue, out dblValue))
			{
				patientWeight = dblValue;
			}


			// The stored BSA is rounded to two decimals, so 1.876 becomes 1.88.
			stringValue = iniFile.GetValue("BSA", "General");
			_BSA = 0;
			if (double.TryParse(stringValue, out dblValue))
			{
				_BSA = Math.Round(dblValue, 2);
			}

			// When the preference is on and both height and weight are positive, the calculated
			// BSA replaces the ini value. This step must therefore come after the height and
			// weight reads.
			if (prefCalculateBSA && patientHeight > 0 && patientWeight > 0)
			{
				_BSA = SrCalc.CalcBSA(this);
			}

			// The heart rate must be a whole number; "72.5" fails to parse and leaves 0.
			stringValue = iniFile.GetValue("HeartRate", "General");
			patientHRate = 0;
			if (int.TryParse(stringValue, out intValue))
			{
				patientHRate = intValue;
			}

			patientBP = iniFile.GetValue("BP", "General");

			patientLocation = iniFile.GetValue("PatientLocation", "General");
			List<string> temp = new List<string>();
			// The choices split on both '|' and '~', and an empty choice is appended when none is
			// present, so "ER|ICU" gives ER, ICU and "". An empty key keeps the previous list.
			stringValue = iniFile.GetValue("PatientLocationList", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				temp = stringValue.Split(new Char[] { '|', '~' }).ToList();
				if (!temp.Contains(string.Empty))
				{
					temp.Add(string.Empty);
				}
				patientLocationList = temp.ToArray();
			}


			// The Tech key is the fallback when Sonographer is empty.
			technician = iniFile.GetValue("Sonographer", "General");
			if (String.IsNullOrEmpty(technician))
			{
				technician = iniFile.GetValue("Tech", "General");
			}

			// Built the same way as the location list; the previous list is kept when the key is
			// empty.
			stringValue = iniFile.GetValue("SonographerList", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				temp = stringValue.Split(new Char[] { '|', '~' }).ToList();
				if (!temp.Contains(string.Empty))
				{
					temp.Add(string.Empty);
				}
				technicianList = temp.ToArray();
			}


			orderPhys = iniFile.GetValue("OrdrPhys", "General");
			// Built the same way as the location list; the previous list is kept when the key is
			// empty.
			stringValue = iniFile.GetValue("OrdrPhysList", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				temp = stringValue.Split(new Char[] { '|', '~' }).ToList();
				if (!temp.Contains(string.Empty))
				{
					temp.Add(string.Empty);
				}
				orderPhysList = temp.ToArray();
			}

            // Defaults to "normal"; only a non-empty value replaces it.
            NormalToken = "normal";
            stringValue = iniFile.GetValue("NormalToken", "General");
            if (!string.IsNullOrEmpty(stringValue))
            {
                NormalToken = stringValue;
            }

            PPSettings.showCC = true;// default so no need for else
			stringValue = iniFile.GetValue("ShowCC", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				PPSettings.showCC = false;
			}
            CC1 = iniFile.GetValue("CC1", "General");
			CC2 = iniFile.GetValue("CC2", "General");
			CC3 = iniFile.GetValue("CC3", "General");

			stringValue = iniFile.GetValue("HeaderCC", "General");
			PPSettings.headerCC = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.headerCC = true;
			}

            title = iniFile.GetValue("Title", "General");
			institution = iniFile.GetValue("Institution", "General");
			headerLine1 = iniFile.GetValue("HeaderLine1", "General");
			headerLine2 = iniFile.GetValue("HeaderLine2", "General");
			headerLine3 = iniFile.GetValue("HeaderLine3", "General");
			database = iniFile.GetValue("Database", "General");

            // In designer mode for the Vascular database, names that start with "Left" or "Right"
            // must be exactly "Left -" or "Right -". "Left Leg" is reported through Assert, while
            // "Left -" and "Arterial" pass.
            if (designerMode && database == "Vascular")
            {
                string er = iniFile.GetValue("MSMT_ECHO_DOPPLER", "General");
                if(er.StartsWith("Left") && !string.Equals(er, "Left -"))
                {
                    Assert(false, "Inifile error: MSMT_ECHO_DOPPLERmust use default name 'Left -' or something else");
                }
                er = iniFile.GetValue("MSMT_ECHO_2DMM", "General");
                if (er.StartsWith("Right") && !string.Equals(er, "Right -"))
                {
                    Assert(false, "Inifile error: MSMT_ECHO_2DMMmust use default name 'Right -' or something else");
                }
            }

			normalRangeText = iniFile.GetValue("MS_NORMAL_RANGE_HEADER_TEXT", "General");
			measurementsDBTable = iniFile.GetValue("RunMeasurementsFromDB", "General");

			stringValue = iniFile.GetValue("IndiSentence", "General");
			PPSettings.indiSentence = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.indiSentence = true;
			}

			PPSettings.fullLineBreaks = true;// default so no need for else
			stringValue = iniFile.GetValue("FullLineBreaks", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				PPSettings.fullLineBreaks = false;
			}

			// An empty value keeps the previous font size, and a non-numeric value stores -1.
			stringValue = iniFile.GetValue("MeasurementTableFontSize", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				int fontSize = 0;
				if (int.TryParse(stringValue, out fontSize))
				{
					measurementTableFontSize = fontSize;
				}
				else
				{
					measurementTableFontSize = -1;
				}
			}

			stringValue = iniFile.GetValue("Header3", "General");
			PPSettings.Header3 = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.Header3 = true;
			}

			stringValue = iniFile.GetValue("BorderlessTable", "General");
			PPSettings.borderlessTable = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.borderlessTable = true;
			}

			stringValue = iniFile.GetValue("HeaderlessTable", "General");
			PPSettings.headerlessTable = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.headerlessTable = true;
			}

			// Text is cut at the first tab only when that tab is past position 0, so "1\tX" gives
			// "1" and a leading tab is left in place. An empty result becomes "0".
			SplitSignby = iniFile.GetValue("SplitSignedBy", "General");
			int idx = SplitSignby.IndexOf("\t");// backward compatiable to srdesigner
			if (idx > 0)
			{
				SplitSignby = SplitSignby.Substring(0, idx);
			}
			if (string.IsNullOrEmpty(SplitSignby)) { SplitSignby = "0"; }

			FirstSignedby = iniFile.GetValue("FirstSignedBy", "General");
			firstsignedon = iniFile.GetValue("FirstSignedOn", "General");
			SecondSignedby = iniFile.GetValue("SecondSignedBy", "General");
			secondsignedon = iniFile.GetValue("SecondSignedOn", "General");
			PhysicianSuffix1 = iniFile.GetValue("FirstPhysician", "General");
			PhysicianSuffix2 = iniFile.GetValue("SecondPhysician", "General");

			// When the copy-priors button is off, the CopyPriors member is set to null.
			SSettings.CopyPriors = iniFile.GetValue("CopyPriorsBtn", "General") == "1" ? true : false;
			if (!SSettings.CopyPriors) { CopyPriors = null; }

            MarkImage = iniFile.GetValue("MarkImage", "General");
            MarkDescription = iniFile.GetValue("MarkDescription", "General");

			// In designer or preview mode any MarkImage counts as vascular. Otherwise
			// CorTree.VascularDiagramExist decides.
			vascular = false;
            if (!string.IsNullOrEmpty(MarkImage))
            {
                if (designerPreviewMode || designerMode) { vascular = true; }
                else {  vascular = CorTree.VascularDiagramExist(MarkImage); }
            }

			// Logos split on '|' only, with no empty entry added; an empty key leaves reportLogos
			// null.
			stringValue = iniFile.GetValue("ShowLogo", "General");
			reportLogos = null;
			if (!string.IsNullOrEmpty(stringValue))
			{
				reportLogos = stringValue.Split(new Char[] { '|' });
			}

			// Stays null unless the value parses as an integer.
			stringValue = iniFile.GetValue("SelectedLogo", "General");
			selectedLogo = null;
			if (int.TryParse(stringValue, out intValue))
			{
				selectedLogo = intValue;
			}


			stringValue = iniFile.GetValue("Defalut_ExpAllRoots", "General");
			SSettings.AutoExpandFindingsGlobal = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.AutoExpandFindingsGlobal = true;
			}

			// DateTime.Parse uses the current culture and throws on a non-empty value it cannot
			// read, unlike the TryParse reads above. CD and ETD are read the same way.
			stringValue = iniFile.GetValue("LMP", "General");
			LMP = null;
			if (!string.IsNullOrEmpty(stringValue))
			{
				LMP = DateTime.Parse(stringValue);
			}

			stringValue = iniFile.GetValue("CD", "General");
			CD = null;
			if (!string.IsNullOrEmpty(stringValue))
			{
				CD = DateTime.Parse(stringValue);
			}

			// ETDType is read only when ETD has a value; otherwise ETDtype keeps its previous
			// value.
			stringValue = iniFile.GetValue("ETD", "General");
			ETD = null;
			if (!string.IsNullOrEmpty(stringValue))
			{
				ETD = DateTime.Parse(stringValue);
				stringValue = iniFile.GetValue("ETDType", "General");
				ETDtype = ZTable.OB.GAMethodStrings.ETDType.unknown;
				// Enum.TryParse writes its out argument even when parsing fails (the enum's zero
				// value), so the unknown value assigned above does not survive a failed parse.
				Enum.TryParse<ETDType>(stringValue, out ETDtype);
			}

			// OB calculations stay enabled unless the value is exactly "1".
			stringValue = iniFile.GetValue("Disable_OB_Calculations", "General");
			enableOBCalculation = !(!string.IsNullOrEmpty(stringValue) && stringValue == "1");
			stringValue = iniFile.GetValue("Disable_OB_Graphs", "General");
			enableOBGraph = true;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				enableOBGraph = false;
			}

			// The list is cleared and then replaced by the split when the key has a value; an
			// empty key leaves it empty.
			stringValue = iniFile.GetValue("OB_Fields_EFW", "General");
			includeToEFWs.Clear();
			if (!string.IsNullOrEmpty(stringValue))
			{
				includeToEFWs = stringValue.Split(new Char[] { '|' }).ToList();
			}

			// Passes null as the default for a missing GAMethod key.
			_GAMethod = iniFile.GetValue("GAMethod", "General", null);

			stringValue = iniFile.GetValue("WilliamsEFW", "General");
			OBWilliamsEFW = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				OBWilliamsEFW = true;
			}

			stringValue = iniFile.GetValue("EFW_Anath_MC", "General");
			OB_EFW_Anath_MC = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				OB_EFW_Anath_MC = true;
			}
			stringValue = iniFile.GetValue("EFW_Anath_DI", "General");
			OB_EFW_Anath_DI = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				OB_EFW_Anath_DI = true;
			}

			// Classic wacky calculation is default. Turn off to enable New Logic
			stringValue = iniFile.GetValue("DisableClassicLogic", "General");
			wackyClassicLogic = true;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				wackyClassicLogic = false;
			}

			// The OB and OBX databases, in any letter case, force classic logic off whatever
			// DisableClassicLogic says.
			if (database?.ToLower() == "ob" || database.ToLower() == "obx")
			{
				wackyClassicLogic = false;
			}

			stringValue = iniFile.GetValue("Required_Measurements", "General");
			SSettings.reqMSMT = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.reqMSMT = true;
			}

			stringValue = iniFile.GetValue("Req_msmt_legacy_indicator", "General");
			SSettings.reqMSMT_Legacy = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.reqMSMT_Legacy = true;
			}

			stringValue = iniFile.GetValue("Required_Findings", "General");
			SSettings.reqFNDG = false;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.reqFNDG = true;
			}

			// Both ICD lists are cleared before AssignICDs appends to them, because that method
			// does not clear.
			ICDTable = iniFile.GetValue("RunICDfromDB", "General");
			stringValue = iniFile.GetValue("ICD", "General");
			ICDs.Clear();
			AssignICDs(stringValue, ICDs);
			ICDDefaults = iniFile.GetValue("ICD_Choices", "General");
			ICDDefaultValues.Clear();
			if (!string.IsNullOrEmpty(ICDDefaults))
			{
				AssignICDs(ICDDefaults, ICDDefaultValues);
			}

			SSettings.findingSectionCopy = false;
			stringValue = iniFile.GetValue("FindingSectionCopy", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.findingSectionCopy = true;
			}

			SPSettings.groupMeasurements = false;
			stringValue = iniFile.GetValue("GroupMeasurements", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SPSettings.groupMeasurements = true;
			}


			// Must be read before SectionalView, which can switch the hidden measurement table
			// back on.
			hideMeasurementTable = false;
			stringValue = iniFile.GetValue("HideMeasurementTable", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				hideMeasurementTable = true;
			}


			SSettings.showPreferences = false;
			stringValue = iniFile.GetValue("ShowPreferences", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.showPreferences = true;
			}

			SPSettings.sectionalView = false;
			stringValue = iniFile.GetValue("SectionalView", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SPSettings.sectionalView = true;
                // Sectional view needs the measurement table, so it overrides HideMeasurementTable
                // read above.
                hideMeasurementTable = false;
			}

			// The key only has to exist, even with an empty value, to show the account number.
			// AcctNumber is updated only in that case.
			SPSettings.ShowAcctNumber = iniFile.HasValue("Acct", "General");
			if (SPSettings.ShowAcctNumber) { AcctNumber = iniFile.GetValue("Acct", "General"); }

            PPSettings.embedImages = false;
            // chartImages is reset here, but outside designer mode is the only place it can be
            // turned back on.
            chartImages = false;  // chartImages extended embedImages
            stringValue = iniFile.GetValue("EmbedImages", "General");
            if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
            {
                PPSettings.embedImages = true;
            }

            // Outside designer mode, any parsed embed tag forces image embedding on, and any chart
            // tag forces chart images on. In designer mode both tag lists keep their previous
            // contents.
            if (!designerMode)
            {
                stringValue = iniFile.GetValue("EmbedImgTags", "General");
                embedImgTags.Clear();
                AssignEmbedImgTags(stringValue, embedImgTags);
                if (embedImgTags.Count > 0) { PPSettings.embedImages = true; }

                stringValue = iniFile.GetValue("ChartImages", "General");
                if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
                {
                    chartImages = true; // this is for file based report
                }

                stringValue = iniFile.GetValue("ChartImgTags", "General");
                chartImgTags.Clear();
                AssignEmbedImgTags(stringValue, chartImgTags);
                if (chartImgTags.Count > 0) { chartImages = true; } //  this is for fetching from S3
            }

            SSettings.EZIndications = false;
			stringValue = iniFile.GetValue("EZIndications", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.EZIndications = true;
			}

			SSettings.EZFindings = false;
			stringValue = iniFile.GetValue("EZFindings", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.EZFindings = true;
			}

			SSettings.ExportableTemplate = false;
			stringValue = iniFile.GetValue("ExportableTemplate", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.ExportableTemplate = true;
			}

			SSettings.EditOrder = false;
			stringValue = iniFile.GetValue("EditOrder", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				SSettings.EditOrder = true;
			}


			//<AutoEmbedSeriesDesc>Dup_Long</AutoEmbedSeriesDesc>
			//<AutoEmbedMaxImages>3</AutoEmbedMaxImages>
			stringValue = iniFile.GetValue("AutoEmbedSeriesDesc", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				// this replace the legacy embed desc Tag that will overwritten by the chart tool
				AutoEmbedSeriesDesc = stringValue;

				// An empty value gives 5 and a non-numeric value gives 1. Both limits apply only
				// when a series description is configured; otherwise the previous values are kept.
				stringValue = iniFile.GetValue("AutoEmbedMaxImages", "General");
				int value = 5;
				if (!string.IsNullOrEmpty(stringValue) && !int.TryParse(stringValue, out value))
				{
					value = 1;
				}
				AutoEmbedMaxImages = value;
			}

			////////////////////////////////////////////////
			///////// Extra INI setting for HTML //////////
			//////////////////////////////////////////////

			stringValue = iniFile.GetValue("FlatFNDG", "General");
			// Only the exact text "1" turns flat findings on.
			PPSettings.flatFNDG = (!string.IsNullOrEmpty(stringValue) && stringValue == "1") ? true : false;




			// The three custom-header lists are cleared together and filled in step, so index i in
			// each belongs to the same Misc entry.
			customHdrs.Clear();
			customHdrVals.Clear();
			customHdrValList.Clear();
			int miscIdx = 0;
			string miscKey = $"Misc{miscIdx + 1}";

			// Keys are read as Misc1, Misc2 and so on until the first missing one, so Misc1, Misc2
			// and Misc4 yield two headers.
			while (iniFile.HasValue(miscKey, "General"))
			{
				stringValue = iniFile.GetValue(miscKey, "General");
				customHdrs.Add(stringValue);

				// miscKey is reused for the value keys and is rebuilt for the next Misc key at the
				// end of the loop.
				miscKey = $"MiscVal{miscIdx + 1}";
				stringValue = iniFile.GetValue(miscKey, "General");
				customHdrVals.Add(stringValue);


				miscKey = $"MiscValList{miscIdx + 1}";
				stringValue = iniFile.GetValue(miscKey, "General");
				string[] Vals = null;
				// An empty entry is added to a value list that has none, so "A|B" gives A, B and an
				// empty choice, while "A||B" is kept as it is.
				if (!string.IsNullOrEmpty(stringValue))
				{
					temp = stringValue.Split(new Char[] { '|', '~' }).ToList();
					if (!temp.Contains(string.Empty))
					{
						temp.Add(string.Empty);
					}
					Vals = temp.ToArray();
				}
				// A null entry is added when there is no value list, which keeps the list aligned
				// with customHdrs.
				customHdrValList.Add(Vals);

				miscIdx = miscIdx + 1;
				miscKey = $"Misc{miscIdx + 1}";
			}


			stringValue = iniFile.GetValue("SignedUseTimestamp", "General");
			// Timestamps on signatures default on; only "0" turns them off.
			SPSettings.signUseTimestamp = true;
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				SPSettings.signUseTimestamp = false;
			}


			stringValue = iniFile.GetValue("HeaderHtWtBSA", "General");
			PPSettings.headerIncludesHWBSA = true; // default is on
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				PPSettings.headerIncludesHWBSA = false;
			}

			//<TabifyFindings>CVF_ADV_CARDIAC^5|CVF_ADV_PHASE^4`antiquewhite`white</TabifyFindings>
			//<TabifyFindings>field_name^column_number|</TabifyFindings>
			//<TabifyFindings>Every_Finding^5</TabifyFindings>
			//<TabifyFindings>Every_Finding|Every_Finding^5</TabifyFindings>
			stringValue = iniFile.GetValue("TabifyFindings", "General");
            // Each '|' entry splits on '^' into field, column count, table class, even class and
            // odd class, and missing or empty parts keep the defaults. "CVF_ADV_PHASE^4" gives 4
            // columns with default classes. A trailing '|' adds an entry with an empty field name.
            tabifyFindings = new List<TabifyFindingsInfo>();
			if (!string.IsNullOrEmpty(stringValue))
			{
				List<string> fndgs = new List<string>(stringValue.Split(new char[] { '|' }).ToArray());
				int columnCount = TabifyFindingsInfo.defaultColInt;
				string cssClass = TabifyFindingsInfo.defaultTable;
				string oddClass = TabifyFindingsInfo.defaultOdd;
				string evenClass = TabifyFindingsInfo.defaultEven;
				foreach (string s in fndgs)
				{
					// The defaults are restored for each entry so one entry's values do not carry
					// over to the next.
					columnCount = TabifyFindingsInfo.defaultColInt;
					cssClass = TabifyFindingsInfo.defaultTable; // default, no ';' belonw, report will look for individual css for each column
					oddClass = TabifyFindingsInfo.defaultOdd; // default, no ';' below, report will look for individual css for odd
					evenClass = TabifyFindingsInfo.defaultEven; // default, no ';' below, report will look for individual css for even
					string[] item = s.Split(new char[] { '^' });
					if (item != null && item.Count<string>() > 0)
					{
						int numValue = item.Count<string>();
						string findingField = item[0];
						if (numValue > 1 && !string.IsNullOrEmpty(item[1]))
						{
							// A failed int.TryParse sets columnCount to 0, so after the Assert the
							// entry is still added with 0 columns.
							if (!int.TryParse(item[1], out columnCount))
							{
								Assert(false, "Invalid column count in tabify Findings: " + s);
							}
						}

						if (numValue > 2 && !string.IsNullOrEmpty(item[2]))
						{
							cssClass = item[2];//as defined in the css file as ".table-row-5" 
						}

						if (numValue > 3 && !string.IsNullOrEmpty(item[3]))
						{
							evenClass = item[3]; // as defined in the css file as ".even-table-row"
						}

						if (numValue > 4 && !string.IsNullOrEmpty(item[4]))
						{
							oddClass = item[4]; //  as defined in the css file as ".odd-table-row"
						}

						tabifyFindings.Add(new TabifyFindingsInfo(findingField, columnCount, cssClass, evenClass, oddClass));
					}
				}
			}


			stringValue = iniFile.GetValue("Fndg_Format", "General");
            // The list is replaced on every read, and an empty key leaves it empty.
            findingFormats = new List<string>();
			if (!string.IsNullOrEmpty(stringValue))
			{
                findingFormats.AddRange(stringValue.Split(new Char[] { '|' }));
			}

			// Stores an empty string rather than null when the key is missing.
			stringValue = iniFile.GetValue("StudyHeaderExclude", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				studyHeaderExclude = stringValue;
			}
			else
			{
				studyHeaderExclude = string.Empty;
			}

			// The "v3" style sheet, compared trimmed and in any letter case, forces borderless
			// tables, overriding BorderlessTable read earlier.
			stringValue = iniFile.GetValue("StyleSheet", "General");
			if (!string.IsNullOrEmpty(stringValue))
			{
				styleSheet = stringValue;
				if (styleSheet.ToLower().Trim() == "v3")
				{
					PPSettings.borderlessTable = true;
				}
			}
			else
			{
				styleSheet = string.Empty;
			}


			TemplateName = iniFile.GetValue("TemplateName", "General");
			TemplateFacility = iniFile.GetValue("TemplateFacility", "General");

            /* This is for OB only */
			if (database.ToLower() == "ob" || database.ToLower() == "obx")
			{
                if (_plurality > 1)
                {
                    AdjustFetalPlurality();
                }

				stringValue = iniFile.GetValue("OBReportOrder", "General");
				if (!string.IsNullOrEmpty(stringValue))
				{
					OBReportOrders = stringValue;
					SPSettings.obFlatMode = true;
				}

				// The GA and priors table versions are read only for OB databases.
				gaVersion = iniFile.GetValue("GAVersion", "General");
				priorsTableVersion = iniFile.GetValue("PriorsTableVersion", "General");

			} //  end ob report  ini values

			// Any non-zero integer allows reload; a missing or non-numeric value keeps the
			// previous setting.
			stringValue = iniFile.GetValue("AllowReload", "General");
			if (!string.IsNullOrEmpty(stringValue) && int.TryParse(stringValue, out intValue))
			{
				allowReload = intValue != 0;
			}

			// Finding section copy forces auto-copy off. Otherwise auto-copy defaults on, and only
			// an exact "0" turns it off.
			if (SSettings.findingSectionCopy)
			{
				SSettings.AutoCopyFindingsToConclusion = false;
			}
			else
			{
				SSettings.AutoCopyFindingsToConclusion = true;
                stringValue = iniFile.GetValue("AutoCopyFindingsToConclusion", "General");
                if(!string.IsNullOrEmpty(stringValue) && stringValue == "0")
                {
                    SSettings.AutoCopyFindingsToConclusion = false;
                }
			}

			// Defaults to 8 rows when the value is missing or not an integer.
			stringValue = iniFile.GetValue("TableEndHeader", "General");
			if (!string.IsNullOrEmpty(stringValue) && int.TryParse(stringValue, out intValue))
			{
				PPSettings.showableEndHeaderRows = intValue;
			}
			else
			{
				PPSettings.showableEndHeaderRows = 8;
			}

			// An empty value falls back to "FOOTER_003".
			stringValue = iniFile.GetValue("Footer", "General");
			if (string.IsNullOrEmpty(stringValue))
			{
				footer = "FOOTER_003";
			}
			else
			{
				footer = stringValue;
			}

			// An empty value keeps the previous OBImageInclude.
			stringValue = iniFile.GetValue("OBImageInclude", "General");
            if (!string.IsNullOrEmpty(stringValue))
            {
                OBImageInclude = stringValue;
            }

            PPSettings.MultiLevelGroupPrint = false;
			stringValue = iniFile.GetValue("MultiLevelGroupPrint", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.MultiLevelGroupPrint = true;
			}


			PPSettings.MultiLevelCompact = false;
			stringValue = iniFile.GetValue("MultiLevelCompact", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.MultiLevelCompact = true;
			}


			PPSettings.IndentedProcedures = false;
			stringValue = iniFile.GetValue("IndentedProcedures", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.IndentedProcedures = true;
			}

			PPSettings.ParagraphConclusions = false;
			stringValue = iniFile.GetValue("ParagraphConclusions", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.ParagraphConclusions = true;
			}

			PPSettings.NumberedConclusions = false;
			stringValue = iniFile.GetValue("NumberedConclusions", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.NumberedConclusions = true;
			}

			PPSettings.SimpleConclusions = false;
			stringValue = iniFile.GetValue("SimpleConclusions", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "1")
			{
				PPSettings.SimpleConclusions = true;
			}

			// When no conclusion style is chosen and full line breaks are on, simple conclusions
			// become the default. This relies on fullLineBreaks being read earlier.
			if (!PPSettings.SimpleConclusions && !PPSettings.NumberedConclusions
				&& !PPSettings.ParagraphConclusions && PPSettings.fullLineBreaks)
			{
				PPSettings.SimpleConclusions = true; // default when full line breaks are on
			}

			// Defaults on; only "0" hides the wall motion score.
			showWallMotionScore = true;
			stringValue = iniFile.GetValue("ShowWMScore", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				showWallMotionScore = false;
			}

            SPSettings.EndoscopyImageEmbedding = false;
            stringValue = iniFile.GetValue("EndoscopyImageEmbedding", "General");
            if (!string.IsNullOrEmpty(stringValue)&& stringValue == "1")
            {
                SPSettings.EndoscopyImageEmbedding = true;
            }


            // All three header fields default on, and each is turned off only by an exact "0".
            PPSettings.showOrderProvider = true;
			PPSettings.showAccesionNo = true; // default to on
            PPSettings.showRefProvider = true;
			stringValue = iniFile.GetValue("ShowOrderProvider", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				PPSettings.showOrderProvider = false;
			}

			stringValue = iniFile.GetValue("ShowAccNo", "General");
			if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
			{
				PPSettings.showAccesionNo = false;
			}

            stringValue = iniFile.GetValue("ShowRefProvider", "General");
            if (!string.IsNullOrEmpty(stringValue) && stringValue == "0")
            {
                PPSettings.showRefProvider = false;
            }
        }// end read general settings ini file

		/// <summary>
		/// A null table means ICDs. Values are appended without clearing, and empty segments are
		/// skipped, so "I10||E11" adds I10 and E11.
		/// </summary>
		public void AssignICDs (string value, List<string> table = null)
        {
            if(table == null) { table = ICDs; }
            if (!string.IsNullOrEmpty(value))
            {
                string[] items = value.Split(new Char[] { '|' });
                foreach (string s in items)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        table.Add(s);
                    }
                }
            }
        }
		internal bool saveSectionView()
		{
			// very specific for
			// manually control test of managing measurement sections during the creation of Stress_Echo template
			if (designerMode && SPSettings.sectionalView == false)
			{
				SPSettings.sectionalView = true;
				SPSettings.groupMeasurements = true;
				return saveExpandToDo(true);
			}
			return false;
		}// end saveSectionView

		internal bool saveExpandToDo(bool isOn)
		{
			// Finds the preference entry by its text in any letter case.
			RptEntry entry = preferences.rptAllEntries.FirstOrDefault(e => e.rptText.Equals("Expand ToDo List", StringComparison.CurrentCultureIgnoreCase));
			if (entry == null)
			{
				// When the entry is missing, a new BRM entry is added to the first report group,
				// so rptGroups must contain at least one group. Only this path returns true.
				entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM, false);
				entry.menuString = "Preference";
				entry.selected = isOn;
				entry._rptText = "Expand ToDo List";
				prefExpandToDo = isOn;
				return true;
			}
			else
			{
				// When the entry exists, only its selection and prefExpandToDo change, and the
				// method returns false.
				entry.selected = isOn;
				prefExpandToDo = isOn;
				return false;
			}
		} // end saveExpandToDo


		
		/// <summary>
		/// Entries are separated by "$*$", with empty ones dropped, and are appended to Imgs
		/// without clearing it. The first '|' part becomes the key. With three or more parts the
		/// value is parts 1 and 2 joined by '|', so "T1|A|B" gives ("T1", "A|B"). Text with no '|'
		/// gives an empty value.
		/// </summary>
		internal void AssignEmbedImgTags(string value, List<KeyValuePair<string, string>> Imgs)
		{
			if (!string.IsNullOrEmpty(value))
			{
				string[] items = value.Split(new string[] { "$*$" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string s in items)
				{
					if (!string.IsNullOrEmpty(s))
					{
						string[] tmp = new string[2];
						if (s.Contains("|"))
						{
							tmp = s.Split(new Char[] { '|' });
						}
						else
						{
							tmp[0] = s;
							tmp[1] = string.Empty;
						}
						KeyValuePair<string, string> tagID = new KeyValuePair<string, string>("", "");
						if (tmp.Count() > 2)
						{
							tagID = new KeyValuePair<string, string>(tmp[0], tmp[1] + "|" + tmp[2]);
						}
						else
						{
							tagID = new KeyValuePair<string, string>(tmp[0], tmp[1]);
						}
						Imgs.Add(tagID);
					}
				}
			}
		}

		/// <summary>
		/// A null list means embedImgTags. Each pair is written as Key|Value| and pairs are joined
		/// by "$*$", so two pairs give "K1|V1|$*$K2|V2|". An empty list gives an empty string.
		/// </summary>
		internal string CreateEmbedImgTags(List<KeyValuePair<string, string>> Imgs = null)
		{
			if (Imgs == null) { Imgs = embedImgTags; }
			string result = string.Empty;


			foreach (KeyValuePair <string, string> pair in Imgs)
			{
				if (!string.IsNullOrEmpty(result)) { result += "$*$"; }
				result += pair.Key + "|" + pair.Value + "|";
			}

			return result;
		}
	} // end srexchange
}
