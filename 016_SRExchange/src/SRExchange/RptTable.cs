/*
 * Holds one report table's layout as read from an INI template section, and turns it into a filled
 * DataTable for output. Create or CreateNewDefaultTable picks the class from the style token, and
 * ParseStyle sends the section to the matching ReadStyle routine. That routine reads keys "001",
 * "002", … until one is empty, and each line's first token (COL, TRW, WID, BRD, HEU, CSS, TRE)
 * chooses a parser that fills columnHeaders, groupCols, cells, columnWidths and borderOffsets.
 * CreateTable later dispatches on style to a CreateTableV1–V4 or CreateTableBio builder. Those
 * builders read the parsed layout together with the live report entries and format each cell
 * through FormatTableCell. The fixed GA and prior-exam tables are built straight from SrExchange
 * state, with no template.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Data;
using System.ComponentModel;
using System.Windows.Controls;

namespace SRExchange
{
	/// <summary>
	/// One table definition. Styles STYL001 and STYL002 are built as this class; STYL003, STYL004
	/// and STYLBIO are built as RptTableExt by CreateEx.
	/// </summary>
	public class RptTable
	{
		public string tableName { get; internal set; }
		public string tableCSS { get; internal set; }
		public string style { get; internal set; }
		/// <summary>
		/// Flat list of header captions. For grouped styles it joins every group's '~'-separated
		/// labels in group order.
		/// </summary>
		public List<string> columnHeaders { get; internal set; }
		/// <summary>
		/// Width strings taken from the WID line, one per column in order; builders apply a width
		/// only to columns whose index is below this count.
		/// </summary>
		public List<string> columnWidths { get; internal set; }

		//cell contents collection is an elongated ARRAY where dictionary index is of rows starting at 0, and dictionary contents are labels, and report obs name/display format
		public List<int> borderOffsets { get; internal set; }
		/// <summary>
		/// Column groups for styles 2, 3, 4 and BIO. Each holds its source section, its '~'-joined
		/// labels and one cell per sub-column.
		/// </summary>
		public virtual List<RptTableGrpCol> groupCols { get; internal set; }
		/// <summary>
		/// Outer key is the row and inner key is the column within that row. SourceSections reads
		/// rows by keys 0 to Count-1, so row keys must run contiguously from 0.
		/// </summary>
		public Dictionary<uint, Dictionary<uint, RptTableCell>> cells { get; internal set; }
		public RptBase locationRef { get; internal set; }
		/// <summary>
		/// Texts from the TRE line; only the first '^'-part of each '~'-separated item is kept, and
		/// empty ones are dropped.
		/// </summary>
		public List<string> rangeExceptions { get; internal set; }

		/// <summary>
		/// Style tokens looked for among the '|'-separated fields of a style line. Each one picks
		/// both the parser in ParseStyle and the builder in CreateTable.
		/// </summary>
		public const string TOKENSTYLE1 = "STYL001";
		public const string TOKENSTYLE2 = "STYL002";
		public const string TOKENSTYLE3 = "STYL003";
		public const string TOKENSTYLE4 = "STYL004";
		public const string TOKENSTYLEBIO = "STYLBIO";

		/// <summary>
		/// Exchange used to resolve names to report objects and to raise assertions during parsing.
		/// </summary>
		protected SrExchange srExch;

		/// <summary>
		/// Every collection starts empty and non-null, so the parsers and builders can add to them
		/// without null checks; borderOffsets only gets an initial capacity of two.
		/// </summary>
		internal RptTable(SrExchange srx, string _style)
		{
			srExch = srx;
			cells = new Dictionary<uint, Dictionary<uint, RptTableCell>>();
			groupCols = new List<RptTableGrpCol>();
			columnHeaders = new List<string>();
			tableName = String.Empty;
			style = _style;
			locationRef = null;
			columnWidths = new List<string>();
			borderOffsets = new List<int>(2);
			rangeExceptions = new List<string>();
		}

		/// <summary>
		/// Takes the last '|'-field starting with "STYL" as the style. For "TBL|x|STYL003" that is
		/// "STYL003". With no such field the style is null and a plain RptTable is returned.
		/// </summary>
		public static RptTable Create(string styleLine, SrExchange srx = null)
		{
			string prop = styleLine.Split('|').LastOrDefault(t => t.StartsWith("STYL"));
			return CreateEx(prop, srx);
		}

		/// <summary>
		/// A null exchange falls back to SrExchange.current. Styles 3, 4 and BIO get the
		/// RptTableExt subclass, which ReadStyleBIO relies on when it casts this.
		/// </summary>
		protected static RptTable CreateEx(string _style, SrExchange srx)
		{
			if (srx == null)
				srx = SrExchange.current;
			if (_style == RptTable.TOKENSTYLE3 || _style == RptTable.TOKENSTYLE4 || _style == RptTable.TOKENSTYLEBIO)
				return new RptTableExt(srx, _style);
			else
				return new RptTable(srx, _style);
		}

		/// <summary>
		/// Set only by CreateNewDefaultTable. It makes SourceSections return designerSourceSections
		/// instead of scanning the cells.
		/// </summary>
		internal bool isNew;
		internal List<RptSection> designerSourceSections;

		/// <summary>
		/// Collects each distinct section that a cell refers to, in the order first met while
		/// walking rows and then columns. The type checks are exact, so a cell whose object is an
		/// RptEntry contributes its realSection. When isNew is set, the returned list is
		/// designerSourceSections itself, so a caller that adds to the result changes that field.
		/// </summary>
		public virtual List<RptSection> SourceSections()
		{
			if (isNew)
				return designerSourceSections;
			//gather only unique report sections as relevant to this table config
			List<RptSection> ss = new List<RptSection>();

			// Rows and columns are looked up by keys 0 through Count-1, so a gap in the keys would
			// throw KeyNotFoundException here.
			for (uint j = 0; j < cells.Count; j++)
			{
				for (uint k = 0; k < cells[j].Count; k++)
				{
					RptSection rse = null;
					Type t = cells[j][k].obj.GetType();
					if (t == typeof(RptSection))
						rse = (cells[j][k].obj as RptSection);
					else if (t == typeof(RptFindingSection))
						rse = (cells[j][k].obj as RptFindingSection);
					else if (t == typeof(RptEntry))
						rse = ((RptEntry)cells[j][k].obj).realSection;

					if ((rse != null) && !ss.Contains(rse))
					{
						// Each newly added section is asserted to be a measurement section;
						// duplicates are not asserted again.
						rse.srExch.Assert(rse.secType == RptSection.SectType.measurment,
							"Section " + rse.section + " in table [TBL_" + tableName + "] is not a MEASUREMENT section.");
						ss.Add(rse);
					}
				}
			}
			return ss;
		}

		#region parse_line
		/// <summary>
		/// Checks the tokens in the fixed order 1, 2, 3, 4, BIO and runs only the first match. A
		/// line with none of them reads nothing.
		/// </summary>
		public void ParseStyle(string line, string sect, Ini iniFile)
		{
			string[] sSty = line.Split('|');
			if (sSty.Contains(RptTable.TOKENSTYLE1))
			{
				ReadStyle001(sect, iniFile);
				return;
			}

			if (sSty.Contains(RptTable.TOKENSTYLE2))
			{
				ReadStyle002(sect, iniFile);
				return;
			}
			if (sSty.Contains(RptTable.TOKENSTYLE3))
			{
				ReadStyle003(sect, iniFile);
				return;
			}
			if (sSty.Contains(RptTable.TOKENSTYLE4))
			{
				ReadStyle004(sect, iniFile);
				return;
			}
			if (sSty.Contains(RptTable.TOKENSTYLEBIO))
			{
				ReadStyleBIO(sect, iniFile);
			}
		}

		/// <summary>
		/// Style 1 gives one cell per '~'-separated item of a TRW line. Each item is resolved to a
		/// report object, and if that fails the raw text is kept as a label.
		/// </summary>
		private void ReadStyle001(string sect, Ini iniFile)
		{
			// for backward compatibility.. table style 1 handling
			this.style = RptTable.TOKENSTYLE1;
			uint row = 0;
			while (true)
			{
				//row is base zero because this is col. header loop
				string iter = string.Format("{0:D3}", row + 1);
				// Keys are the 1-based row number padded to three digits, so row 0 reads key
				// "001". The first missing or empty key ends the section.
				string line = iniFile.GetValue(iter, sect);
				if (string.IsNullOrEmpty(line))
					break;
				string[] data = line.Split('|');
				// In a COL line, field 4 holds the '~'-separated headers, which replace any
				// earlier ones.
				if (data[0] == "COL")
					this.columnHeaders = new List<string>(data[4].Split('~'));
				else if (data[0] == "TRW")
				{
					// A TRW line is accepted only after headers exist, so the COL line has to come
					// before any TRW line.
					srExch.Assert(columnHeaders != null && columnHeaders.Count > 0, "Failed creating table " + sect);
					if (cells == null)
						cells = new Dictionary<uint, Dictionary<uint, RptTableCell>>();
					// Field 5 holds the formats that pair by position with the cells in field 4. A
					// cell with no matching format keeps its default format.
					string[] format = data[5].Split('~');
					uint col = 0;
					Dictionary<uint, RptTableCell> map = new Dictionary<uint, RptTableCell>();
					foreach (string cell in data[4].Split('~'))
					{
						RptTableCell cellVal = new RptTableCell();
						cellVal.obj = srExch.GetRptBase(cell);
						if (cellVal.obj == null)
							cellVal.obj = cell; //if nothing matched in the INI, then just the label
						if (format.Count() > col)
							cellVal.format = format[col];
						map.Add(col, cellVal);
						col++;
					}
					// The row key is one less than the line index because the COL line takes index
					// 0. A TRW line read under key "002" becomes row 0.
					cells.Add(row - 1, map);
				}
				else if (data[0] == "WID")
					ParseWIDLine(data);
				else if (data[0] == "BRD")
					ParseBRDLine(data);
				row++;
			}
		}

		/// <summary>
		/// Style 2 groups columns. The COL line lists one '~'-joined label set per group, and each
		/// TRW line names one source section per group followed by one format set per group.
		/// </summary>
		private void ReadStyle002(string sect, Ini iniFile)
		{
			style = RptTable.TOKENSTYLE2;
			int colGrps = 0;
			uint row = 0;
			//hold on to the source sections for review later
			List<string> sSource = new List<string>();
			while (true)
			{
				//row is base zero because this is col. header loop
				string iter = string.Format("{0:D3}", row + 1);
				string line = iniFile.GetValue(iter, sect);
				if (string.IsNullOrEmpty(line))
					break;
				// On TRW lines '^' is treated as a field separator too, so "TRW|a|b|c|S1^S2|f1|f2"
				// splits the same way as the all-'|' form.
				if (line.StartsWith("TRW") && line.Contains("^"))
					line = line.Replace("^", "|");

				string[] data = line.Split('|');
				if (data[0] == "COL")
				{
					columnHeaders = new List<string>();

					// Reads fields from 4 up to the first one containing "STYL0". For
					// "COL|a|b|c|X~Y|Z|STYL002" that gives two groups and the headers X, Y, Z.
					for (int strcol = 4; strcol < data.Count(); strcol++)
					{
						if (data[strcol].Contains("STYL0"))
							break;
						sSource.Add(data[strcol]);
						columnHeaders.AddRange(data[strcol].Split('~'));
						colGrps++;
					}
				}
				else if (data[0] == "TRW")
				{
					srExch.Assert(columnHeaders != null && columnHeaders.Count > 0, "Failed creating table " + sect);
					if (cells == null)
						cells = new Dictionary<uint, Dictionary<uint, RptTableCell>>();
					if (groupCols == null)
						groupCols = new List<RptTableGrpCol>();
					uint rowItem = 0;
					Dictionary<uint, RptTableCell> map = new Dictionary<uint, RptTableCell>();
					// With colGrps = 2, fields 4 and 5 name the sections and fields 6 and 7 hold
					// their formats. strcol + colGrps picks the format set that goes with each
					// section.
					for (int strcol = 4; strcol < 4 + colGrps; strcol++)
					{
						string[] format = data[strcol + colGrps].Split('~');

						RptTableGrpCol tcol = new RptTableGrpCol();
						tcol.cells = new List<RptTableCell>();
						tcol.sourceSect = (srExch.GetRptBase(data[strcol]) as RptSection);
						//create column groups from ordered defs. and repl.
						string[] labels = sSource[strcol - 4].Split('~');
						for (int r = 0; r < labels.Count(); r++)
						{
							RptTableCell realCell = new RptTableCell();
							realCell.obj = tcol.sourceSect;
							if (realCell.obj == null)
								realCell.obj = data[strcol]; //if nothing matched in the INI, then just the label
							realCell.format = format[r];
							tcol.cells.Add(realCell);
							// Row cells are numbered straight across all groups, so group 1's
							// cells continue from where group 0's ended.
							map.Add(rowItem, realCell);
							rowItem++;
						}
						tcol.LabelsForDesigner = sSource[strcol - 4];
						groupCols.Add(tcol);
					}
					cells.Add(row - 1, map);
					// The saved COL label sets are cleared after the first TRW line, so a second
					// TRW line without a fresh COL line would fail at sSource[strcol - 4].
					sSource.Clear();
				}
				else if (data[0] == "WID")
					ParseWIDLine(data);
				else if (data[0] == "BRD")
					ParseBRDLine(data);
				row++;
			}
		}

		/// <summary>
		/// Used by styles 3, 4 and BIO. Each field from 4 up to the first one containing "STYL"
		/// becomes one empty group column, and its '~' labels are appended to columnHeaders.
		/// Returns the group count that the TRW parsers need.
		/// </summary>
		private int ParseCOLLineV3(string[] tokens)
		{
			// note: here the ordinal numbering, 01 02 through ... , identifies the table column groups
			int columnGroups = 0;
			for (int col = 4; col < tokens.Count(); col++)
			{
				if (tokens[col].Contains("STYL"))
					break;
				RptTableGrpCol tcol = new RptTableGrpCol();
				tcol.cells = new List<RptTableCell>();
				this.groupCols.Add(tcol);
				this.columnHeaders.AddRange(tokens[col].Split('~'));
				this.groupCols.Last().LabelsForDesigner = tokens[col];
				columnGroups += 1;
			}
			return columnGroups;
		}

		/// <summary>
		/// Unlike the other line types, widths are read from field 1, and they are appended to any
		/// widths already stored.
		/// </summary>
		private void ParseWIDLine(string[] tokens)
		{
			string[] Widths = tokens[1].Split('~');
			foreach (string w in Widths)
			{
				columnWidths.Add(w);
			}
		}

		/// <summary>
		/// Field 4 holds '^'-separated integers such as "2^5". Any part that does not parse,
		/// including an empty one, throws.
		/// </summary>
		private void ParseBRDLine(string[] tokens)
		{
			string[] bo = tokens[4].Split('^');
			int ofs = 0;
			for (int i = 0; i < bo.Count(); i++)
			{
				ofs = 0;
				if (!Int32.TryParse(bo[i], out ofs))
					throw (new System.Exception("Invalid Border Offset"));
				borderOffsets.Add(ofs);
			}
		}

		private void ParseTRELine(string[] tokens)
		{
			string[] Exceptions = tokens[4].Split('~');
			for (int i = 0; i < Exceptions.Count(); i++)
			{
				string[] vals = Exceptions[i].Split('^');
				if (vals == null || vals.Count() == 0)
					continue;
				var txt = vals[0];
				if (string.IsNullOrEmpty(txt))
					continue;
				rangeExceptions.Add(txt);
			}
		}

		/// <summary>
		/// Items are '~'-separated "target^css" pairs. Item 0 with target "ts" sets the table-wide
		/// CSS, and item i with target "td" sets group i-1, so the item position maps onto the
		/// group columns shifted by one.
		/// </summary>
		private void ParseCSSLine(string[] tokens)
		{
			string[] csses = tokens[4].Split('~');
			for (int i = 0; i < csses.Count(); i++)
			{
				// each i represents a column of its own, and the first col of the table has the table wide css, according to 'TBL_CSS_nn'
				string[] vals = csses[i].Split('^');
				if (vals == null || vals.Count() == 0)
					continue;
				var tgt = vals[0];
				if (string.IsNullOrEmpty(tgt))
					continue;
				if (tgt == "ts")
					tableCSS = vals[1];
				else if (tgt == "td")
					groupCols[i - 1].CSS = vals[1];
			}
		}

		/// <summary>
		/// Style 3: field 4 lists '^'-separated section names and field 5+k holds group k's
		/// formats. Group k takes the k-th section of the combined list, which is the sections
		/// already referenced by cells followed by the sections named on this line.
		/// </summary>
		private void ParseTRWLineV3(string[] tokens, int iColGrpHdr, uint index)
		{
			// note: here the ordinal numbering, 01 02 through ... , identifies the table columns
			string[] paras = tokens[4].Split('^');
			uint colNum = 0;
			Dictionary<uint, RptTableCell> map = new Dictionary<uint, RptTableCell>();
			//create source sections collection from ordered list of possible sources from the template itself
			List<RptSection> SecToCopy = SourceSections();
			RptSection rptB;
			foreach (string para in paras)
			{
				rptB = (srExch.GetRptBase(para) as RptSection);
				if (rptB != null)
					SecToCopy.Add(rptB);
			}
			int colPos = 0;
			for (int k = 0; k < iColGrpHdr; k++)
			{
				string[] formats = tokens[5 + colPos].Split('~');
				//create column groups from ordered defs. and repl.
				for (int r = 0; r < formats.Count(); r++)
				{
					RptTableCell cellVal = new RptTableCell();
					//two sources, updated from this particular line, or from any prior row, should be cumulative.
					groupCols[k].sourceSect = SecToCopy[k];
					groupCols[k].cells.Add(cellVal);
					cellVal.format = formats[r];
					map.Add(colNum, cellVal);
					colNum++;
				}
				colPos++;
			}
			// Same numbering as style 1: the TRW line read under "002", which is index 1, becomes
			// row 0.
			cells.Add(index - 1, map);
		}

		/// <summary>
		/// Style 4 takes section i from field 4 straight into group i. An unresolved name leaves
		/// that group's source as it was but still advances the group index.
		/// </summary>
		private void ParseTRWLineV4(string[] tokens, int iColGrpHdr, uint index)
		{
			// note: here the ordinal numbering, 01 02 through ... , identifies the table columns
			string[] paras = tokens[4].Split('^');
			uint colNum = 0;
			Dictionary<uint, RptTableCell> map = new Dictionary<uint, RptTableCell>();
			//create source sections collection from ordered list of possible sources from the template itself
			List<RptSection> SecToCopy = SourceSections();
			RptSection rptB = null;
			int secIx = 0;
			foreach (string para in paras)
			{
				rptB = (srExch.GetRptBase(para) as RptSection);
				if (rptB != null)
				{
					if (SecToCopy.Count == 0)    // the very first run on the table, the very first source section, just add to the list
					{
						SecToCopy.Add(rptB);
					}
					else if (SecToCopy.Count > 0 && SecToCopy[0].SectionID != rptB.SectionID)
					{
						// another section, only add unique sections after the first
						SecToCopy.Add(rptB);
					}
					groupCols[secIx].sourceSect = rptB as RptSection;
				}
				secIx++;
			}
			int colPos = 0;
			for (int k = 0; k < iColGrpHdr; k++)
			{
				// Field 5+k gives group k one empty cell per '~'-separated format, and the cells
				// are appended to the group as well as to this row.
				string[] formats = tokens[5 + colPos].Split('~');
				//create column groups from ordered defs. and repl.
				for (int r = 0; r < formats.Count(); r++)
				{
					RptTableCell cellVal = new RptTableCell();
					//two sources, updated from this particular line, or from any prior row, should be cumulative.
					groupCols[k].cells.Add(cellVal);
					cellVal.format = formats[r];
					map.Add(colNum, cellVal);
					colNum++;
				}
				colPos++;
			}
			cells.Add(index - 1, map);
		}

		/// <summary>
		/// BIO rows: field 4 holds one entry ID per group and field 5+k holds group k's formats.
		/// Every cell in group k points at the entry named for group k, and an empty ID gives blank
		/// cells.
		/// </summary>
		private void ParseTRWLineBIO(string[] tokens, int iColGrpHdr)
		{
			srExch.Assert(columnHeaders != null && columnHeaders.Count > 0, "Failed creating table ");
			if (cells == null)
				cells = new Dictionary<uint, Dictionary<uint, RptTableCell>>();

			string[] catNames = tokens[4].Split('~'); //first row is simply the unique list of category names belonging in the following group
			uint col = 0;
			Dictionary<uint, RptTableCell> map = new Dictionary<uint, RptTableCell>();
			for (uint k = 0; k < groupCols.Count; k++)
			{
				string[] fmt = tokens[5 + (int)k].Split('~');

				//cell contents collection is an elongated ARRAY where dictionary index is of rows starting at 0, and dictionary contents are labels, and report obs name/display format
				for (int r = 0; r < fmt.Count(); r++)
				{
					string cellID = catNames[k];
					RptTableCell realCell = new RptTableCell();
					if (!string.IsNullOrEmpty(cellID))
					{
						// First throws if no entry in the main OB set has this ID.
						RptEntry re = srExch.mainOB.rptAllEntries.First(rp => rp.entryID == cellID);
						realCell.obj = re;
						realCell.format = fmt[r];
					}
					else
					{
						realCell.obj = String.Empty;
						realCell.format = String.Empty;
					}
					map.Add(col, realCell);
					col++;
				}
				// The key is the current row count, so each Add appends at the next free index.
				cells.Add((uint)cells.Count, map);
			}
		}

		/// <summary>
		/// Each line must start with COL, TRW, WID or BRD, and any other token throws. The COL line
		/// has to come first, because the TRW parser needs its group count.
		/// </summary>
		private void ReadStyle003(string sect, Ini iniFile)
		{
			uint index = 0;
			int iColGrpHdr = 0;
			while (true)
			{
				//row is base zero because this is col. header loop
				string iter = string.Format("{0:D3}", index + 1);
				string line = iniFile.GetValue(iter, sect);
				if (string.IsNullOrEmpty(line))
					break;
				string[] tokens = line.Split('|');
				if (tokens[0] == "COL")
					iColGrpHdr = ParseCOLLineV3(tokens);
				else if (tokens[0] == "TRW")
					ParseTRWLineV3(tokens, iColGrpHdr, index);
				else if (tokens[0] == "WID")
					ParseWIDLine(tokens);
				else if (tokens[0] == "BRD")
					ParseBRDLine(tokens);
				else
					throw (new System.Exception("Bad Template spec, unrecognized token"));
				index += 1;
			}
		}

		/// <summary>
		/// Same loop as style 3, with style 4's TRW parser and an added HEU line that sets
		/// per-group match strings.
		/// </summary>
		void ReadStyle004(string sect, Ini iniFile)
		{
			uint index = 0;
			int iColGrpHdr = 0;
			while (true)
			{
				//row is base zero because this is col. header loop
				string iter = string.Format("{0:D3}", index + 1);
				string line = iniFile.GetValue(iter, sect);
				if (string.IsNullOrEmpty(line))
					break;
				string[] tokens = line.Split('|');
				if (tokens[0] == "COL")
					iColGrpHdr = ParseCOLLineV3(tokens);
				else if (tokens[0] == "TRW")
					ParseTRWLineV4(tokens, iColGrpHdr, index);
				else if (tokens[0] == "HEU")
				{
					// Reads fields from 1 up to, but not including, the last field. Each field is
					// read as '~'-separated pairs of a 1-based group number and a match string, so
					// "2~RT" sets groupCols[1].MatchString to "RT". An odd item count throws at
					// gc[j + 1].
					for (int i = 1; i < tokens.Length - 1; i++)
					{
						string[] gc = tokens[i].Split('~');
						for (int j = 0; j < gc.Length; j++, j++)
						{
							int col = int.Parse(gc[j]);
							groupCols[col - 1].MatchString = gc[j + 1];
						}
					}
				}
				else if (tokens[0] == "WID")
					ParseWIDLine(tokens);
				else if (tokens[0] == "BRD")
					ParseBRDLine(tokens);
				else
					throw (new System.Exception("Bad Template spec, unrecognized token"));
				index += 1;
			}
		}

		/// <summary>
		/// Fills the RptTableExt source list first and then reads the numbered lines. Besides the
		/// usual tokens it accepts CSS and TRE lines.
		/// </summary>
		void ReadStyleBIO(string sect, Ini iniFile)
		{
			uint index = 0;
			int iColGrpHdr = 0;
			RptTableExt tbl = this as RptTableExt;
			// An optional "Location" key gives '|'-separated section names. Names that do not
			// resolve are skipped.
			string line = iniFile.GetValue("Location", sect);
			if (!string.IsNullOrEmpty(line))
				foreach (string loc in line.Split('|'))
				{
					RptSection rpt = srExch.GetRptSection(loc);
					if (rpt != null)
						tbl._sourceSections.Add(rpt);
				}

			//default to the defined groups, yet we support definition of specific locations to pull from
			if (tbl._sourceSections.Count() == 0)
				foreach (var grp in srExch.mainOB.rptAllGroups)
					tbl._sourceSections.Add(grp.rptSection);

			while (true)
			{
				//row is base zero because this is col. header loop
				string iter = string.Format("{0:D3}", index + 1);
				line = iniFile.GetValue(iter, sect);
				if (string.IsNullOrEmpty(line))
					break;
				string[] tokens = line.Split('|');
				if (tokens[0] == "COL")
					iColGrpHdr = ParseCOLLineV3(tokens);
				else if (tokens[0] == "TRW")
					ParseTRWLineBIO(tokens, iColGrpHdr);
				else if (tokens[0] == "WID")
					ParseWIDLine(tokens);
				else if (tokens[0] == "BRD")
					ParseBRDLine(tokens);
				else if (tokens[0] == "CSS")
					ParseCSSLine(tokens);
				else if (tokens[0] == "TRE")
					ParseTRELine(tokens);
				else
					throw (new System.Exception("Bad Template spec, unrecognized token"));
				index += 1;
			}
		}

		#endregion parse_line

		#region Create Tables From Templates

		/// <summary>
		/// Builds a placeholder table for the designer, filling it with designer source sections
		/// and sample cells whose object is "*CHANGEME*". isNew makes later SourceSections calls
		/// return that designer list.
		/// </summary>
		public static RptTable CreateNewDefaultTable(string tableName, string style, SrExchange srx)
		{
			RptTable dTable = CreateEx(style, srx);
			dTable.tableName = tableName;
			dTable.isNew = true;
			dTable.designerSourceSections = new List<RptSection>();
			if (style == TOKENSTYLEBIO)
			{
				// BIO placeholders: every group's section is a designer source. The six headers
				// match two groups of four and two labels, and row 0 holds six cells in the same
				// order.
				foreach (var grp in srx.mainOB.rptAllGroups)
					dTable.designerSourceSections.Add(grp.groupSection);
				dTable.columnHeaders.Add("One");
				dTable.columnHeaders.Add("Two");
				dTable.columnHeaders.Add("Three");
				dTable.columnHeaders.Add("Four");
				dTable.columnHeaders.Add("2.One");
				dTable.columnHeaders.Add("2.Two");
				// The two column groups of the header, as a loaded BIO table has them.
				RptTableGrpCol grpCol = new RptTableGrpCol();
				grpCol.LabelsForDesigner = "One~Two~Three~Four";
				dTable.groupCols.Add(grpCol);
				grpCol = new RptTableGrpCol();
				grpCol.LabelsForDesigner = "2.One~2.Two";
				dTable.groupCols.Add(grpCol);
				Dictionary<uint, RptTableCell> dict = new Dictionary<uint, RptTableCell>();
				RptTableCell cell = new RptTableCell();
				cell.format = "$L$";
				cell.obj = "*BIOMETRY A GROUP 1*";
				dict.Add(0, cell);
				cell = new RptTableCell();
				cell.format = "$V$ $U$";
				cell.obj = "*CHANGEME*";
				dict.Add(1, cell);
				cell = new RptTableCell();
				cell.format = "$G$";
				cell.obj = "*CHANGEME*";
				dict.Add(2, cell);
				cell = new RptTableCell();
				cell.format = "$P$";
				cell.obj = "*CHANGEME*";
				dict.Add(3, cell);

				cell = new RptTableCell();
				cell.format = "$L$";
				cell.obj = "*BIOMETRY A Group 2*&";
				dict.Add(4, cell);
				cell = new RptTableCell();
				cell.format = "$V$ $U$";
				cell.obj = "*CHANGEME*";
				dict.Add(5, cell);
				dTable.cells.Add(0, dict);
			}
			else
			{
				// Other styles offer every measurement section of the exchange as a designer
				// source.
				dTable.designerSourceSections.AddRange(srx.rptSections.Where(rpt => rpt.secType == RptSection.SectType.measurment));
				// Styles 2–4 get two group columns with one cell each. Style 4 puts a "MATCH"
				// column between them and three widths, one per group.
				if (style == TOKENSTYLE2 || style == TOKENSTYLE3 || style == TOKENSTYLE4)
				{
					RptTableGrpCol tcol = new RptTableGrpCol();
					tcol.LabelsForDesigner = "New Col1";
					RptTableCell cell = new RptTableCell();
					cell.format = "$V$ $U$ $R$";
					cell.obj = "*CHANGEME*";
					tcol.cells.Add(cell);
					dTable.groupCols.Add(tcol);
					if (style == TOKENSTYLE4)
					{
						// placeholder for e.g. right vs left kidney
						tcol = new RptTableGrpCol();
						tcol.LabelsForDesigner = "Match Col";
						tcol.MatchString = "MATCH";
						cell = new RptTableCell();
						cell.format = "$V$ $U$ $R$";
						cell.obj = "*CHANGEME*";
						tcol.cells.Add(cell);
						dTable.groupCols.Add(tcol);
						dTable.columnWidths = new List<string> { "10", "10", "10" };
					}
					tcol = new RptTableGrpCol();
					tcol.LabelsForDesigner = "New Col2";
					cell = new RptTableCell();
					cell.format = "$V$ $U$ $R$";
					cell.obj = "*CHANGEME*";
					tcol.cells.Add(cell);
					dTable.groupCols.Add(tcol);
				}
				else if (style == TOKENSTYLE1)
				{
					dTable.columnHeaders.Add("Column One");
					dTable.columnHeaders.Add("Column Two");
					Dictionary<uint, RptTableCell> dict = new Dictionary<uint, RptTableCell>();
					RptTableCell cell = new RptTableCell();
					cell.format = "$V$ $U$ $R$";
					cell.obj = "*CHANGEME*";
					dict.Add(0, cell);
					cell = new RptTableCell();
					cell.format = "$V$ $U$ $R$";
					cell.obj = "*CHANGEME*";
					dict.Add(1, cell);
					dTable.cells.Add(0, dict);
				}
			}
			return dTable;
		}

		public static int MAXRPTCOLUMNS = 10;
		/// <summary>
		/// Returns the per-table cell format list, kept in ExtendedProperties under "format". It is
		/// created on first use, so later calls with the same table share and change one list.
		/// </summary>
		public static List<TableCellFmt> GetTableCellFmts(DataTable dt)
		{
			List<TableCellFmt> cellFmts = null;
			if (dt.ExtendedProperties.ContainsKey("format"))
				cellFmts = dt.ExtendedProperties["format"] as List<TableCellFmt>;
			else
			{
				cellFmts = new List<TableCellFmt>();
				dt.ExtendedProperties.Add("format", cellFmts);
			}
			return cellFmts;
		}

		/// <summary>
		/// Replaces each placeholder in the format with the entry's data, then trims the result and
		/// collapses double spaces. For example, "$V$ $U$ $R$" with value "12", unit "mm" and an
		/// empty range gives "12 mm  ", which becomes "12 mm". An empty or null format yields an
		/// empty string.
		/// </summary>
		public static string FormatTableCell(RptEntry re, string format, DataTable dt = null)
		{
			string strCell = string.Empty;
			if (string.IsNullOrEmpty(format))
				return strCell;
			// Calculated and MOB entries use menuString as their label instead of rptText.
			string label = re.rptText;
			if (re.controlType == RptEntry.ControlType.calculated || re.entryType == RptEntry.EntryType.MOB)
				label = re.menuString;
			strCell = format;
			strCell = strCell.Replace("$L$", label);
			strCell = strCell.Replace("$U$", re.unitRange);
			strCell = strCell.Replace("$V$", re.inputValue);
			strCell = strCell.Replace("$R$", re.GetRangeText(includeUnits: false));
			strCell = strCell.Replace("$G$", re.GA != null ? re.GA : string.Empty);
			strCell = strCell.Replace("$P$", re.percentile.HasValue ? re.percentile.ToString() : string.Empty);
			strCell = strCell.Trim().Replace("  ", " ").Trim();
			// assuming a $V$ format string, and the forma string is designed for the EFW column, check the %tile and make it bold if out of range
			if (dt != null)
			{
				if (format.Contains("$V$"))
				{
					List<TableCellFmt> cellFmts = GetTableCellFmts(dt);
					TableCellFmt fnt = cellFmts.FirstOrDefault(c => c.linkedObj == (object)strCell);
					if (re.IsOutOfRange() != 0)
					{
						if (fnt == null)
						{
							fnt = new TableCellFmt((object)strCell, TableCellFmt.FontWeight.bold, TableCellFmt.Alignment.left, TableCellFmt.FontStyle.normal);
							cellFmts.Add(fnt);
						}
						else
							fnt.fontWeight = TableCellFmt.FontWeight.bold;
					}
					else if (fnt != null)
					{
						cellFmts.Remove(fnt);
					}
				}
			}
			return strCell;
		}

		/// <summary>
		/// Returns the first row whose text equals menuString or is empty, so an empty cell counts
		/// as a free row to reuse. With ColumnOffset -1 every column is searched in order;
		/// otherwise only that column ordinal is searched. An empty table returns null.
		/// </summary>
		public static DataRow FindExistingRow(DataTable dt, string menuString,
			int ColumnOffset = -1)
		{
			if (dt.Rows.Count == 0)
				return null;
			foreach (DataColumn col in dt.Columns)
			{
				if (ColumnOffset == -1 || ColumnOffset == col.Ordinal)
				{
					foreach (DataRow row in dt.Rows)
					{
						string val = row[col.Ordinal].ToString();
						if (val == menuString || val == string.Empty)
							return row;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Three columns built from the first sub-report's sub-reports. A disabled section or
		/// missing levels give a table with no columns.
		/// </summary>
		public static DataTable CreateTableDef(Report rptSec)
		{
			DataTable table = new DataTable(rptSec.rptText);
			if (!rptSec.rptEnabled || rptSec.subReports == null || rptSec.subReports.Count == 0 ||
				rptSec.subReports.First().subReports == null || rptSec.subReports.First().subReports.Count == 0)
				return table;
			string[] headers = { "Measurement", "Value", "Normal Range" };
			foreach (string h in headers)
			{
				// Column names take the form "index:caption", such as "0:Measurement", which keeps
				// them unique even when captions repeat.
				DataColumn col = new DataColumn(table.Columns.Count.ToString() +
					":" + h);
				col.Caption = h;
				table.Columns.Add(col);
			}

			int iCol = 0;
			// Filled column by column. The first format pass adds one row per sub-report, and
			// later passes write into the same rows by position.
			foreach (string f in new string[] { "$L$", "$V$", "$R$" })
			{
				int iRow = 0;
				foreach (Report rep in rptSec.subReports.First().subReports)
				{
					while (table.Rows.Count <= iRow)
						table.Rows.Add(table.NewRow());
					DataRow row = table.Rows[iRow];
					string strVal = string.Empty;
					RptEntry re = rep.linkedEntry;
					if (re != null)
					{
						// Both branches format the same way. The net effect is that an entry is
						// written when it has either an input value or report text.
						if (re.controlType == RptEntry.ControlType.inputbox && !string.IsNullOrEmpty(re.inputValue))
							strVal = FormatTableCell(re, f, table);
						else if (!string.IsNullOrEmpty(re.rptText))
							strVal = FormatTableCell(re, f, table);
					}
					row[iCol] = strVal;
					iRow++;
				}
				iCol++;
			}
			return table;
		}
		/// <summary>
		/// Like CreateTableDef, but it uses rptSec's own sub-reports, has no enabled check, and
		/// adds a fourth column. Each column also carries a width.
		/// </summary>
		public static DataTable CreateTableOB(Report rptSec)
		{
			DataTable table = new DataTable(rptSec.rptText);
			if (rptSec.subReports == null || rptSec.subReports.Count == 0)
				return table;
			int iCol = 0;
			string[] headers = { "Measurement", "Value", "GA", "%tile"};
			var widths = new string[] { "1.5*", "2.5*", "*", "*" };
			foreach (string h in headers)
			{
				DataColumn col = new DataColumn(table.Columns.Count.ToString() +
					":" + h);
				col.Caption = h;
				col.ExtendedProperties.Add("width", widths[iCol]);
				table.Columns.Add(col);
				iCol++;
			}

			iCol = 0;
			// Column 1 uses "$V$ $R$ $U$", so value, range and unit share one cell.
			foreach (string f in new string[] { "$L$", "$V$ $R$ $U$", "$G$", "$P$" })
			{
				int iRow = 0;
				foreach (Report rep in rptSec.subReports)
				{
					while (table.Rows.Count <= iRow)
						table.Rows.Add(table.NewRow());
					DataRow row = table.Rows[iRow];
					string strVal = string.Empty;
					RptEntry re = rep.linkedEntry;
					if (re != null)
					{
						if (re.controlType == RptEntry.ControlType.inputbox && !string.IsNullOrEmpty(re.inputValue))
							strVal = FormatTableCell(re, f, table);
						else if (!string.IsNullOrEmpty(re.rptText))
							strVal = FormatTableCell(re, f, table);
					}
					row[iCol] = strVal;
					iRow++;
				}
				iCol++;
			}
			return table;
		}
		/// <summary>
		/// Appends a row and writes the fields into columns 0, 1, 2 and so on in order.
		/// </summary>
		static void AddRow(DataTable dt, IEnumerable<string> flds)
		{
			int iCol = 0;
			DataRow dr = dt.NewRow();
			dt.Rows.Add(dr);
			foreach (var fld in flds)
			{
				dr[iCol] = fld;
				iCol++;
			}
		}
		/// <summary>
		/// Builds the fixed GA/EDD summary: an optional LMP row, one ultrasound row per fetus, an
		/// optional stated GA/EDD row, and a footer when an assigned EDD exists. "NoTableEndHeader"
		/// is always set. Without a main OB report the table has no columns.
		/// </summary>
		public static DataTable CreateTableGA(SrExchange srExch)
		{
			DataTable table = new DataTable("Gestational Age");
			table.ExtendedProperties.Add("NoTableEndHeader", "1");
			Report rptSec = srExch.mainOB?.report;
			if (rptSec == null)
				return table;
			int iCol = 0;
			foreach (string h in new string[] { string.Empty, "GA", "EDD", "Details" })
			{
				DataColumn col = new DataColumn(table.Columns.Count.ToString() +
					":" + h);
				col.Caption = h;
				table.Columns.Add(col);
				iCol++;
			}

			bool isEarly = false;
			// The LMP row appears only when an LMP exists. If the current OB has an ultrasound GA
			// or EDD for fetus A, the row is limited to first-trimester studies; otherwise it is
			// always shown.
			if (srExch.LMP.HasValue)
			{
				if (srExch.currentOB != null && (srExch.currentOB.GAbyUS_A != null || srExch.currentOB.EDDbyUS_A != null))
					isEarly = ZTable.OB.IsFirstTrimester(srExch.studyDate, srExch.LMP.Value);
				else
					isEarly = true;
			}
			if (isEarly)
			{
				string LMPCD = string.Empty;
				// GA by LMP comes first from the exchange, then from the current OB, and is
				// otherwise computed from the study date and the LMP.
				if (srExch.GAbyLMP.HasValue)
					LMPCD = srExch.GAbyLMP.HasValue ? ZTable.GA.GetString(srExch.GAbyLMP.Value) : string.Empty;
				else if (srExch.currentOB != null)
					LMPCD = srExch.currentOB.GAbyLMP.HasValue ? ZTable.GA.GetString(srExch.currentOB.GAbyLMP.Value) : string.Empty;
				if (string.IsNullOrEmpty(LMPCD))
					LMPCD = ZTable.OB.CalcLMPCD(srExch.studyDate, srExch.LMP);
				string EDDbyLMP = string.Empty ;
				if (srExch.EDDbyLMP.HasValue)
					EDDbyLMP = srExch.EDDbyLMP.Value.ToString(srExch.dateFormat);
				else if (srExch.currentOB != null && srExch.currentOB.EDDbyLMP.HasValue && (srExch.studyDate - srExch.currentOB.EDDbyLMP.Value).Days < 28)
					EDDbyLMP = srExch.currentOB.EDDbyLMP.Value.ToString(srExch.dateFormat);
				if (string.IsNullOrEmpty(EDDbyLMP))
				{
					DateTime lmpDate = ZTable.OB.CalcEDDByGA(srExch.studyDate, LMPCD);
					// DateTime.MinValue from the computation means no EDD, and the cell is left
					// empty.
					EDDbyLMP = lmpDate.Equals(DateTime.MinValue) ? string.Empty : lmpDate.ToString(srExch.dateFormat);
				}
				AddRow(table, new string[] { "LMP", LMPCD, EDDbyLMP, string.Empty });
			}
			if (rptSec.subReports != null && rptSec.subReports.Count > 0)
			{
				{
					for (int iFetus = 0; iFetus < srExch.plurality; iFetus++)
					{
						// 65 is 'A', so fetuses are labelled A, B, C and so on. A single fetus is
						// just "Fetus", and with more than one fetus the labels become "Fetus A",
						// "Fetus B" and so on.
						var fetusA = Convert.ToChar(65 + iFetus);
						string group = "Biometry";
						string fetus = "Fetus";
						if (srExch.plurality > 1)
						{
							group += " " + fetusA.ToString();
							fetus += " " + fetusA.ToString();
						}
						var bioRep = rptSec.subReports.FirstOrDefault(rep => rep.rptText.Equals(fetus, StringComparison.CurrentCultureIgnoreCase));
						// For fetus A, a sub-report titled plain "Fetus" is used when no "Fetus A"
						// report exists.
						if (bioRep == null && fetus == "Fetus A")
							bioRep = rptSec.subReports.FirstOrDefault(rep => rep.rptText.Equals("Fetus", StringComparison.CurrentCultureIgnoreCase));
						string ga = string.Empty;
						Report subRep = rptSec.GetSubReport(fetus, "GA BY US");
						if (subRep != null)
							ga = subRep.GA;
						DateTime? edd = null;
						// An EDD by US sub-report is used if its text parses as a date. Only when
						// that sub-report is missing is the EDD computed from the GA.
						subRep = rptSec.GetSubReport(fetus, "EDD BY US");
						if (subRep != null)
						{
							DateTime d;
							if (DateTime.TryParse(subRep.inputValue, out d))
								edd = d;
						}
						else if (!string.IsNullOrEmpty(ga))
							edd = ZTable.OB.CalcEDDByGA(srExch.studyDate, ga);
						List<string> PartialFlds = new List<string>();
						if (bioRep != null && bioRep.subReports != null)
						{
							foreach (var field in new string[] { "BPD", "HC", "AC", "FL", "CRL" })
							{
								if (bioRep.subReports.Any(r => r.rptText == field && !string.IsNullOrEmpty(r.inputValue)))
									PartialFlds.Add(field);
							}
						}
						string partial = string.Empty;
						// The note needs at least two filled measurements; with BPD and HC filled
						// it reads "Based on BPD,HC", and one measurement alone gives no note.
						if (PartialFlds.Count > 1)
							partial = "Based on " + String.Join(",", PartialFlds);

						string[] fields = {
							fetus + " US",
							ga,
							edd.HasValue ? edd.GetValueOrDefault().ToString(srExch.dateFormat) : null,
							partial
						};
						AddRow(table, fields);
					}
				}
			}
			if (srExch.currentOB != null)
			{
				if (srExch.currentOB.GAbyModality != null || srExch.currentOB.EDDbyModality != null)
				{
					AddRow(table, new string[] { "Stated GA and EDD",
						srExch.currentOB.GAbyModality != null ? ZTable.GA.GetString(srExch.currentOB.GAbyModality.Value) : string.Empty,
						srExch.currentOB.EDDbyModality != null ? srExch.currentOB.EDDbyModality.Value.ToString(srExch.dateFormat) : string.Empty,
						string.Empty});
				}
			}
			// The same footer is stored in three forms: plain text under "footer", HTML under
			// "footerHTML", and a WPF Paragraph with bold, italic and underlined runs under
			// "footerRTF".
			if (!string.IsNullOrEmpty(srExch.strAssignedGA) && srExch.AssignedEDD != null)
			{
				var strEDD = srExch.AssignedEDD.Value.ToString(srExch.dateFormat);
				string strEDDandGA = string.Format("The patient's Selected EDD is {0} with an Assigned GA of {1}.", strEDD, srExch.strAssignedGA);
				table.ExtendedProperties.Add("footer", strEDDandGA);
				strEDDandGA = string.Format("The patient's <b>Selected EDD</b> is <b><i><u>{0}</u></i></b> with an <b>Assigned GA</b> of <b><i><u>{1}</u></i></b>.", strEDD, srExch.strAssignedGA);
				table.ExtendedProperties.Add("footerHTML", strEDDandGA);
				Paragraph rtfPara = new Paragraph();
				rtfPara.Name = "tableFooter";
				Run run = new Run("The patient's ");
				rtfPara.Inlines.Add(run);
				run = new Run("Selected EDD") { FontWeight = FontWeights.Bold };
				rtfPara.Inlines.Add(run);
				run = new Run(" is ");
				rtfPara.Inlines.Add(run);
				run = new Run(strEDD) { FontWeight = FontWeights.Bold, FontStyle = FontStyles.Italic };
				System.Windows.Documents.Underline ul = new System.Windows.Documents.Underline(run);
				rtfPara.Inlines.Add(ul);
				run = new Run(" with an ");
				rtfPara.Inlines.Add(run);
				run = new Run("Assigned GA") { FontWeight = FontWeights.Bold };
				rtfPara.Inlines.Add(run);
				run = new Run(" of ");
				rtfPara.Inlines.Add(run);
				run = new Run(srExch.strAssignedGA) { FontWeight = FontWeights.Bold, FontStyle = FontStyles.Italic };
				ul = new System.Windows.Documents.Underline(run);
				rtfPara.Inlines.Add(ul);
				table.ExtendedProperties.Add("footerRTF", rtfPara);
			}
			return table;
		}
		/// <summary>
		/// With priorsTableVersion "2" the per-fetus row layout is used. Otherwise there is one row
		/// per prior exam, with an EFW and %tile column pair for each fetus.
		/// </summary>
		public static DataTable CreateTableGAPrior(SrExchange srExch, List<ZTable.OB> priorOBs)
		{
			if (srExch.priorsTableVersion == "2")
				return CreateTableGAPriorV2(srExch, priorOBs);

			DataTable dt = new DataTable("Prior Exams");
			if (priorOBs == null || priorOBs.Count == 0)
				return dt;
			List<string> columns = new List<string>() { "Exam Date", "GA" };
			// Widths are taken by column position, and there are eight of them.
			var widths = new string[] { "1.5*", "*", "*", "*", "*", "*", "*", "*" };
			if (srExch.plurality <= 1)
				columns.AddRange(new string[] { "Fetus EFW", "Fetus %tile" });
			else
				for (int i = 0; i < srExch.plurality; i++)
				{
					var str = string.Format("Fetus {0} EFW", Convert.ToChar(65 + i));
					columns.Add(str);
					str = string.Format("Fetus {0} %tile", Convert.ToChar(65 + i));
					columns.Add(str);
				}
			int iCol = 0;
			foreach (string h in columns)
			{
				DataColumn col = new DataColumn(dt.Columns.Count.ToString() +
					":" + h);
				col.Caption = h;
				col.ExtendedProperties.Add("width", widths[iCol]);
				dt.Columns.Add(col);
				iCol++;
			}

			// Fetus A's pair is always written, B's when plurality is above 1 and C's when it is
			// above 2.
			foreach (var row in priorOBs)
			{
				iCol = 0;
				DataRow dr = dt.NewRow();
				dt.Rows.Add(dr);
				dr[iCol] = row.StudyDate.ToString(srExch.dateFormat);
				iCol++;
				dr[iCol] = row.AssignedGA != null ? ZTable.GA.GetString(row.AssignedGA.Value) : string.Empty;
				iCol++;
				dr[iCol] = row.EFW_A != null ? row.EFW_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.EFW_Percent_A != null ? row.EFW_Percent_A.ToString() : string.Empty;
				iCol++;
				if (srExch.plurality > 1)
				{
					dr[iCol] = row.EFW_B != null ? row.EFW_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_Percent_B != null ? row.EFW_Percent_B.ToString() : string.Empty;
					iCol++;
				}
				if (srExch.plurality > 2)
				{
					dr[iCol] = row.EFW_C != null ? row.EFW_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_Percent_C != null ? row.EFW_Percent_C.ToString() : string.Empty;
					iCol++;
				}
			}
			return dt;
		}
		/// <summary>
		/// Gives each prior exam one row per fetus, up to three. Only fetus A's row shows the study
		/// date, and column 1 holds the fetus letter, which stays empty for a single fetus. Every
		/// fetus row repeats the exam's assigned GA.
		/// </summary>
		static DataTable CreateTableGAPriorV2(SrExchange srExch, List<ZTable.OB> priorOBs)
		{
			DataTable dt = new DataTable("Prior Exams");
			if (priorOBs == null || priorOBs.Count == 0)
				return dt;
			string[] columns = { "Study Date", " ", "GA", "FW", "FW%", "BPD", "FL", "HC", "AC", "HC/AC" };
			var widths = new string[] { "1.5*", "0.4*", "*", "*", "*", "*", "*", "*", "*", "*" };
			int iCol = 0;
			foreach (string h in columns)
			{
				DataColumn col = new DataColumn(dt.Columns.Count.ToString() +
					":" + h);
				col.Caption = h;
				col.ExtendedProperties.Add("width", widths[iCol]);
				dt.Columns.Add(col);
				iCol++;
			}

			foreach (var row in priorOBs)
			{
				iCol = 0;
				DataRow dr = dt.NewRow();
				dt.Rows.Add(dr);
				dr[iCol] = row.StudyDate.ToString(srExch.dateFormat);
				iCol++;
				dr[iCol] = srExch.plurality > 1 ? "A" : string.Empty;
				iCol++;
				dr[iCol] = row.AssignedGA != null ? ZTable.GA.GetString(row.AssignedGA.Value) : string.Empty;
				iCol++;
				dr[iCol] = row.EFW_A != null ? row.EFW_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.EFW_Percent_A != null ? row.EFW_Percent_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.BPD_A != null ? row.BPD_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.FL_A != null ? row.FL_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.HC_A != null ? row.HC_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.AC_A != null ? row.AC_A.ToString() : string.Empty;
				iCol++;
				dr[iCol] = row.HC_AC_Ratio_A != null ? row.HC_AC_Ratio_A.ToString() : string.Empty;
				iCol++;
				if (srExch.plurality > 1)
				{
					iCol = 0;
					dr = dt.NewRow();
					dt.Rows.Add(dr);
					dr[iCol] = string.Empty;
					iCol++;
					dr[iCol] = "B";
					iCol++;
					dr[iCol] = row.AssignedGA != null ? ZTable.GA.GetString(row.AssignedGA.Value) : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_B != null ? row.EFW_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_Percent_B != null ? row.EFW_Percent_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.BPD_B != null ? row.BPD_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.FL_B != null ? row.FL_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.HC_B != null ? row.HC_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.AC_B != null ? row.AC_B.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.HC_AC_Ratio_B != null ? row.HC_AC_Ratio_B.ToString() : string.Empty;
					iCol++;
				}
				if (srExch.plurality > 2)
				{
					iCol = 0;
					dr = dt.NewRow();
					dt.Rows.Add(dr);
					dr[iCol] = string.Empty;
					iCol++;
					dr[iCol] = "C";
					iCol++;
					dr[iCol] = row.AssignedGA != null ? ZTable.GA.GetString(row.AssignedGA.Value) : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_C != null ? row.EFW_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.EFW_Percent_C != null ? row.EFW_Percent_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.BPD_C != null ? row.BPD_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.FL_C != null ? row.FL_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.HC_C != null ? row.HC_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.AC_C != null ? row.AC_C.ToString() : string.Empty;
					iCol++;
					dr[iCol] = row.HC_AC_Ratio_C != null ? row.HC_AC_Ratio_C.ToString() : string.Empty;
					iCol++;
				}
			}
			return dt;
		}
		/// <summary>
		/// Style 1 builder: each row of cells becomes a table row unless it is filtered out.
		/// Literal cells are centred through the shared format list, and entry cells are formatted
		/// when the entry is enabled, selected and has a value.
		/// </summary>
		public static DataTable CreateTableV1(RptTable linkedTable)
		{
			DataTable table = new DataTable(linkedTable.tableName);
			if (linkedTable.borderOffsets.Count > 0)
				table.ExtendedProperties.Add("borderOffsets", linkedTable.borderOffsets);

			uint iCol = 0;
			foreach (string h in linkedTable.columnHeaders)
			{
				DataColumn col = new DataColumn(iCol.ToString() + ":" + h);
				col.Caption = h;
				if (linkedTable.columnWidths.Count > iCol)
					col.ExtendedProperties.Add("width", linkedTable.columnWidths[(int)iCol]);
				table.Columns.Add(col);
				iCol++;
			}

			// Stays true until any entry cell in any row is enabled. If no enabled entry is found
			// at all, every row added is removed at the end.
			bool retryNextAttempt = true;
			foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> row in linkedTable.cells)
			{
				bool hasContent = false;
				bool foundAValue = false;
				bool isValidContent = false;
				foreach (KeyValuePair<uint, RptTableCell> column in row.Value)
				{
					RptTableCell tCell = column.Value;
					if (tCell.obj is RptEntry)
					{
						RptEntry report = tCell.obj as RptEntry;
						hasContent = true;
						if (!report.rptEnabled)
							continue;
						retryNextAttempt = false;

						if (!report.selected)
							continue;
						var val = report.rptText;
						if (report.controlType == RptEntry.ControlType.inputbox ||
							report.controlType == RptEntry.ControlType.calculated)
							val = report.inputValue;
						if (string.IsNullOrEmpty(val))
							continue;
						isValidContent = true;
						break; // out of loop, we found one
					}
					else
					{
						if (!tCell.obj.ToString().Equals(string.Empty))
							foundAValue = true;
					}
				}

				// A row is kept when one of its entries is enabled, selected and has a value, or
				// when it has only literal cells and at least one is non-empty. A row of literal
				// labels next to empty entries is dropped.
				if (!isValidContent && ((foundAValue == false) || (hasContent == true)))
					continue;
				else
				{
					var newRow = table.NewRow();
					table.Rows.Add(newRow);
					iCol = 0;
					foreach (KeyValuePair<uint, RptTableCell> column in row.Value)
					{
						RptTableCell tCell = column.Value;
						string strCell = string.Empty;
						if (tCell.obj is RptEntry)
						{
							RptEntry report = tCell.obj as RptEntry;
							if (report.selected && report.rptEnabled)
							{
								var val = report.rptText;
								if (report.controlType == RptEntry.ControlType.inputbox ||
									report.controlType == RptEntry.ControlType.calculated)
									val = report.inputValue;
								if (!string.IsNullOrEmpty(val))
									strCell = FormatTableCell(report, tCell.format, table);
							}
						}
						else
						{
							strCell = tCell.obj.ToString();
							List<TableCellFmt> cellFmts = GetTableCellFmts(table);
							var fnt = cellFmts.FirstOrDefault(c => c.linkedObj == (object)strCell);
							if (fnt == null)
							{
								fnt = new TableCellFmt((object)strCell, TableCellFmt.FontWeight.normal, TableCellFmt.Alignment.center, TableCellFmt.FontStyle.normal);
								cellFmts.Add(fnt);
							}
							else
								fnt.alignment = TableCellFmt.Alignment.center;
						}

						// A row with more cells than headers raises an assertion, and its extra
						// cells are dropped.
						if (iCol >= table.Columns.Count)
						{
							SrExchange.current.Assert((iCol < table.Columns.Count),
								"Table " + linkedTable.tableName +
								" has a TRW entry with columns exceeded than the number of columns defined.");
							break;
						}
						newRow[(int)iCol] = strCell;
						iCol += 1;
					}
				}
			}

			//strip the table off the empty lines..
			if (retryNextAttempt)
				table.Rows.Clear();

			return table;
		}

		/// <summary>
		/// Style 2 builder: each usable group adds one column per label and is filled from its
		/// section's first sub-report entries, skipping dividers. A group whose section is missing,
		/// disabled or empty adds no columns at all.
		/// </summary>
		public static DataTable CreateTableV2(RptTable linkedTable)
		{
			DataTable table = new DataTable(linkedTable.tableName);
			if (linkedTable.borderOffsets.Count > 0)
				table.ExtendedProperties.Add("borderOffsets", linkedTable.borderOffsets);

			int iColHorz = 0;
			int iColGrp = 0;

			//report defs are one big story assembled from grouped defs. in right order
			foreach (RptTableGrpCol tcol in linkedTable.groupCols)
			{
				RptSection rse = tcol.sourceSect;
				if (rse == null || !rse.rptEnabled ||
					rse.report.subReports == null || rse.report.subReports.Count == 0 )
					continue;
				Report bio = rse.report.subReports[0];
				if (bio.subReports == null)
					continue;
				//get list of non-divider report
				var entries = bio.subReports.Where(x => x.sentenceType != Report.SentenceType.divider).ToList();
				if (entries.Count == 0)
					continue;
				string[] pairs = tcol.LabelsForDesigner.Split('~');

				foreach (string p in pairs)
				{
					DataColumn col = new DataColumn(table.Columns.Count.ToString() +
					":" + p);
					// Widths are indexed by the columns actually created, so a skipped group does
					// not use up a width.
					if (linkedTable.columnWidths.Count > iColGrp)
						col.ExtendedProperties.Add("width", linkedTable.columnWidths[(int)iColGrp]);
					col.Caption = p;
					table.Columns.Add(col);
					iColGrp += 1;
				}

				// Each cell of the group fills the next value column by position. The entries
				// become rows 0, 1, 2 and so on, shared across groups.
				for (int i = 0; i < tcol.cells.Count; i++)
				{
					RptTableCell fmt = tcol.cells[i];
					int iRow = 0;
					foreach (Report rep in entries)
					{
						while (table.Rows.Count <= iRow)
							table.Rows.Add(table.NewRow());
						DataRow row = table.Rows[iRow];
						string strVal = string.Empty;
						RptEntry re = rep.linkedEntry;
						if (re != null)
						{
							if (re.controlType == RptEntry.ControlType.inputbox && !string.IsNullOrEmpty(re.inputValue))
								strVal = FormatTableCell(re, fmt.format, table);
							else if (!string.IsNullOrEmpty(re.rptText))
								strVal = FormatTableCell(re, fmt.format, table);
						}
						row[iColHorz] = strVal;
						iRow++;
					}
					iColHorz++;
				}
			}
			return table;
		}

		/// <summary>
		/// Style 3 builder: the sub-reports of all source sections are laid out in one sequence and
		/// read across the rows. Each group column takes the next report, so with two groups and
		/// reports R1–R4 the rows are (R1, R2) and (R3, R4).
		/// </summary>
		public static DataTable CreateTableV3(RptTable linkedTable)
		{
			DataTable table = new DataTable(linkedTable.tableName);
			if (linkedTable.borderOffsets.Count > 0)
				table.ExtendedProperties.Add("borderOffsets", linkedTable.borderOffsets);

			int iCol = 0;
			foreach (string h in linkedTable.columnHeaders)
			{
				DataColumn col = new DataColumn(iCol.ToString() +
					":" + h);
				col.Caption = h;
				if (linkedTable.columnWidths.Count > iCol)
					col.ExtendedProperties.Add("width", linkedTable.columnWidths[(int)iCol]);
				table.Columns.Add(col);
				iCol++;
			}

			BindingList<Report> myReps = new BindingList<Report>();
			var secs = linkedTable.SourceSections().Distinct();
			foreach (RptSection rse in secs)
			{
				if (!rse.report.rptEnabled)
					continue; // skip the section

				if (rse.report.subReports != null && rse.report.subReports.Count() != 0 && rse.report.subReports.First().subReports != null)
					foreach (var subrep in rse.report.subReports.First().subReports)
					{
						myReps.Add(subrep);
					}
			}

			bool bAbort = false;
			var enumerator = myReps.GetEnumerator();
			if (enumerator != null && enumerator.MoveNext() == true)
			{
				while (!bAbort)
				{
					Report rep = enumerator.Current;
					// The fill ends at the first report without a linked entry, checked only where
					// a row starts.
					if (rep.linkedEntry == null)
						break;
					DataRow row = table.NewRow();
					table.Rows.Add(row);
					iCol = 0;
					foreach (RptTableGrpCol col in linkedTable.groupCols)
					{
						foreach (RptTableCell fmt in col.cells)
						{
							string strVal = string.Empty;
							RptEntry re = rep.linkedEntry;
							// Input and calculated entries need an input value, and other entries
							// must be selected and have report text.
							if (re.controlType == RptEntry.ControlType.inputbox ||
								re.controlType == RptEntry.ControlType.calculated)
							{
								if (!string.IsNullOrEmpty(re.inputValue))
									strVal = FormatTableCell(re, fmt.format, table);
							}
							else if (re.selected && !string.IsNullOrEmpty(re.rptText))
								strVal = FormatTableCell(re, fmt.format, table);
							row[iCol] = strVal;
							iCol++;
						}
						// When the reports run out partway through a row, the remaining group
						// columns of that row stay empty.
						if (!enumerator.MoveNext())
						{
							bAbort = true;
							break;
						}
						rep = enumerator.Current;
					}
					if (bAbort)
						break;
				}
			}
			return table;
		}

		/// <summary>
		/// Style 4 builder: for each source section, every entry goes to the group column whose
		/// MatchString ends its menu string, or else to the section's default group, the one with
		/// no match string. Entries with the same stripped menu text share a row.
		/// </summary>
		public static DataTable CreateTableV4(RptTable linkedTable)
		{
			DataTable table = new DataTable(linkedTable.tableName);
			if (linkedTable.borderOffsets.Count > 0)
				table.ExtendedProperties.Add("borderOffsets", linkedTable.borderOffsets);

			int iCol = 0;
			foreach (string h in linkedTable.columnHeaders)
			{
				DataColumn col = new DataColumn(iCol.ToString() +
					":" + h);
				col.Caption = h;
				if (linkedTable.columnWidths.Count > iCol)
					col.ExtendedProperties.Add("width", linkedTable.columnWidths[(int)iCol]);
				table.Columns.Add(col);
				iCol++;
			}

			var secs = linkedTable.SourceSections().Distinct();
			foreach (RptSection rse in secs)
			{
				var grp = rse.report?.subReports?.FirstOrDefault()?.subReports;
				if (grp == null || !rse.report.rptEnabled)
					continue; // skip the section

				// are we doing this grp?
				var cols = linkedTable.groupCols.Where((g) => (g.sourceSect == rse));
				if (cols.Count() == 0)
					continue;

				// defColOfs is the first column of the default group, found by adding up the cell
				// counts of the groups before it. It is the column searched when looking for an
				// existing row.
				var def = cols.FirstOrDefault((g) => string.IsNullOrEmpty(g.MatchString));
				int defColOfs = 0;
				foreach (var col in linkedTable.groupCols)
				{
					if (col == def)
						break;
					defColOfs += col.cells.Count;
				}

				foreach (var rep in grp)
				{
					if ((rep.linkedEntry == null) ||
						(rep.linkedEntry.controlType == RptEntry.ControlType.divider))
						continue;
					var menu = rep.linkedEntry.menuString;
					// For a menu string "Kidney RT" and a match string "RT", the entry goes to
					// that group and its row key becomes "Kidney".
					var repCol = cols.FirstOrDefault((g) => !string.IsNullOrEmpty(g.MatchString) && menu.EndsWith(g.MatchString));
					if (repCol == null)
						repCol = def;
					else
					{ // strip off what we don't need
						menu = menu.Replace(repCol.MatchString, String.Empty);
						menu = menu.TrimEnd(' ');
					}
					if (repCol != null)
					{
						DataRow row = FindExistingRow(table, menu, defColOfs);
						if (row == null)
						{ // start new row definition, first cell populated with table def. column 0
							row = table.NewRow();
							table.Rows.Add(row);
						}

						iCol = 0;
						// The entry's first column is the number of cells in all the groups before
						// repCol.
						foreach (var col in linkedTable.groupCols)
						{
							if (col == repCol)
								break;
							iCol += col.cells.Count;
						}
						foreach (var fmt in repCol.cells)
						{
							string strVal = string.Empty;
							RptEntry re = rep.linkedEntry;
							if (re.controlType == RptEntry.ControlType.inputbox ||
								re.controlType == RptEntry.ControlType.calculated)
							{
								if (!string.IsNullOrEmpty(re.inputValue))
									strVal = FormatTableCell(re, fmt.format, table);
							}
							else if (re.selected && !string.IsNullOrEmpty(re.rptText))
								strVal = FormatTableCell(re, fmt.format, table);
							row[iCol] = strVal;
							iCol++;
						}
					}
				}
			}
			return table;
		}

		/// <summary>
		/// BIO builder: for each source section with non-divider entries, every group column adds
		/// its label columns. Each entry row then gets one value per group, formatted by the
		/// group's cell whose object text equals the entry's ID.
		/// </summary>
		public static DataTable CreateTableBio(RptTable linkedTable)
		{
			DataTable table = new DataTable(linkedTable.tableName);
			if (linkedTable.borderOffsets.Count > 0)
				table.ExtendedProperties.Add("borderOffsets", linkedTable.borderOffsets);
			int iColHorz = 0;
			//report defs are one big story assembled from grouped defs. in right order
			foreach (RptSection rse in linkedTable.SourceSections())
			{
				if (rse.report.subReports == null || rse.report.subReports.Count == 0)
					continue;
				Report bio = rse.report.subReports[0];
				if (bio.subReports == null)
					continue;
				var entries = bio.subReports.Where(x => x.sentenceType != Report.SentenceType.divider).ToList();
				if (entries.Count == 0)
					continue;
				foreach (RptTableGrpCol tcol in linkedTable.groupCols)
				{
					foreach (string p in tcol.LabelsForDesigner.Split('~'))
					{
						DataColumn col = new DataColumn(table.Columns.Count.ToString() +
						":" + p);
						col.Caption = p;
						table.Columns.Add(col);
					}

					int iRow = 0;
					foreach (Report rep in entries)
					{
						while (table.Rows.Count <= iRow)
							table.Rows.Add(table.NewRow());
						DataRow row = table.Rows[iRow];
						string strVal = string.Empty;
						RptEntry re = rep.linkedEntry;
						if (re != null)
						{
							//find which of the entries in this col to use based on obj comparision of report type
							RptTableCell fmt = tcol.cells.FirstOrDefault(c => c.obj.ToString() == re.entryID);
							if (fmt != null)
							{
								if (re.controlType == RptEntry.ControlType.inputbox && !string.IsNullOrEmpty(re.inputValue))
									strVal = FormatTableCell(re, fmt.format, table);
								else if (!string.IsNullOrEmpty(re.rptText))
									strVal = FormatTableCell(re, fmt.format, table);
							}
						}
						row[iColHorz] = strVal;
						iRow++;
					}
					// The value index moves on by one for each group, while each group may add
					// several label columns.
					iColHorz += 1;
				}
			}
			return table;
		}

		/// <summary>
		/// Chooses the builder by style. A style that matches no token returns null instead of a
		/// table.
		/// </summary>
		public static DataTable CreateTable(RptTable linkedTable)
		{
			DataTable table = null;
			switch (linkedTable.style)
			{
				case RptTable.TOKENSTYLE1:
					table = CreateTableV1(linkedTable);
					break;
				case RptTable.TOKENSTYLE2:
					table = CreateTableV2(linkedTable);
					break;
				case RptTable.TOKENSTYLE3:
					table = CreateTableV3(linkedTable);
					break;
				case RptTable.TOKENSTYLE4:
					table = CreateTableV4(linkedTable);
					break;
				case RptTable.TOKENSTYLEBIO:
					table = CreateTableBio(linkedTable);
					break;
			}
			return table;
		}
		#endregion Create Tables From Templates
	}
}
