/*
 * Rewrites an exported HTML report in place: it reads the whole file into one string, applies a
 * chain of exact, case-sensitive replacements, and writes the result back over the same path as
 * UTF-8. The bool overload picks one of two rule sets, and the int overload maps a report layout
 * number onto that choice. The first set deletes fixed empty DIV markup and zoom styles, then
 * squeezes out blank lines. The second swaps CSS comment markers so a different style block takes
 * effect, then applies substitutions from a filter file next to the assembly.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Reflection;


namespace SyroTec.Utils
{
	public class HTMLFileStripper
	{

		/// <summary>
		/// The private constructor leaves only the static methods for use.
		/// </summary>
		HTMLFileStripper ()
		{
		}

		public static void StripHTMLFile(string htmlfile, bool useV2)
		{
			//remove the div's and zoom
			string[] stripList = { 
				"<DIV id=section5 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section6 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section7 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section8 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section9 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section10 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section11 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section12 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section13 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section14 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section15 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section16 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section17 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section18 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section19 style=\"CLEAR: both\"></DIV>",
				"<DIV id=section20 style=\"CLEAR: both\"></DIV>",
				"<DIV id=icdbilling style=\"VERTICAL-ALIGN: baseline; TEXT-ALIGN: left; VISIBILITY: visible\"></DIV>",
				"<DIV id=ccTxt style=\"VERTICAL-ALIGN: baseline; TEXT-ALIGN: left; VISIBILITY: visible\"></DIV>",
				"<DIV id=ccTxt2 style=\"VERTICAL-ALIGN: baseline; TEXT-ALIGN: left; VISIBILITY: visible\"></DIV><BR>",
                "<DIV id=divembed><A onclick=\"EmbedImgClick(); return false;\" id=idembdimg class=skipme name=bkEmbd></A> </DIV><BR>",
				"<DIV id=sectionimage style=\"CLEAR: both\"></DIV>",
				"<DIV id=sectionimage style=\"CLEAR: both\">&nbsp;</DIV>",
				"<DIV id=divreorder>&nbsp;</DIV></DIV>",
				" style=\"ZOOM: 1.1\"",
				" style=\"ZOOM: 1.3\""
            };

			// Entries must match character for character, including attribute order, quotes and
			// case; the last entry spans three lines joined with Environment.NewLine, so it
			// matches only when the file uses the running platform's line endings.
			string[] stripList2 = {
				"style=\"-ms-zoom: 1.1;\"",
				"style=\"-ms-zoom: 1.3;\"",
				"<div id=\"addendumn1\" style=\"clear: both;\"> </div>",
				"<div id=\"addendumn2\" style=\"clear: both;\"> </div>",
				"<div id=\"addendumn3\" style=\"clear: both;\"> </div>",
				"<div id=\"addendumn4\" style=\"clear: both;\"> </div>",
				"<div id=\"addendumn5\" style=\"clear: both;\"> </div>",
				"<div id=\"addendumn6\" style=\"clear: both;\"> </div>",
				"<div id=\"section6\" style=\"clear: both;\"> </div>",
				"<div id=\"section7\" style=\"clear: both;\"> </div>",
				"<div id=\"section8\" style=\"clear: both;\"> </div>",
				"<div id=\"section9\" style=\"clear: both;\"> </div>",
				"<div id=\"section10\" style=\"clear: both;\"> </div>",
				"<div id=\"section11\" style=\"clear: both;\"> </div>",
				"<div id=\"section12\" style=\"clear: both;\"> </div>",
				"<div id=\"section13\" style=\"clear: both;\"> </div>",
				"<div id=\"section14\" style=\"clear: both;\"> </div>",
				"<div id=\"section15\" style=\"clear: both;\"> </div>",
				"<div id=\"section16\" style=\"clear: both;\"> </div>",
				"<div id=\"section17\" style=\"clear: both;\"> </div>",
				"<div id=\"section18\" style=\"clear: both;\"> </div>",
				"<div id=\"section19\" style=\"clear: both;\"> </div>",
				"<div id=\"section20\" style=\"clear: both;\"> </div>",
				"<div id=\"icdbilling\" style=\"text-align: left; vertical-align: baseline; visibility: visible;\">&nbsp;</div>",
				"<div id=\"sectionimage\" style=\"clear: both;\">&nbsp;</div>",
				"<div id=\"divreorder\">&nbsp;</div>",
				"<div id=\"divembed\">" + Environment.NewLine +
				"<a name=\"bkEmbd\" class=\"skipme\" id=\"idembdimg\" onclick=\"EmbedImgClick(); return false;\"></a>" + Environment.NewLine +
				"</div>"
            };
			
			string strippedContents = File.ReadAllText(htmlfile);

			if (useV2) {
				//remove the start and end of the PDF media query
				strippedContents = strippedContents.Replace("/*PREVIEW STYLES START*/", "/*PREVIEW STYLES START");
				strippedContents = strippedContents.Replace("/*PREVIEW STYLES END*/", "PREVIEW STYLES END*/");
				// The PDF markers get the opposite treatment: each becomes a self-contained
				// comment, so the styles between them are no longer commented out.
				strippedContents = strippedContents.Replace("/*PDF STYLES START", "/*PDF STYLES START*/");
				strippedContents = strippedContents.Replace("PDF STYLES END*/", "/*PDF STYLES END*/");

				//now load the filter file for the new substitution
				string filterfile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
										 "\\PatientStudyCentric" + "\\ReadingPanelView\\SRI\\" + "filters.txt";
				// Without the filter file, neither the substitutions nor stripList2 are applied;
				// only the marker swaps above take effect.
				if (File.Exists(filterfile)) {
					StringReader sr = new StringReader(File.ReadAllText(filterfile));
					// Any exception ends the filter loop at that line, but substitutions already
					// made are kept and stripList2 still runs; for instance, string.Replace
					// rejects the empty left side of a line that starts with a pipe.
					try {
						while (sr.Peek() > 0) {
							// A line such as old|new replaces every old with new; a line with no
							// pipe or more than one is skipped.
							string[] lineParts = sr.ReadLine().Split('|');
							if (lineParts.Count() == 2) {
								strippedContents = strippedContents.Replace(lineParts[0], lineParts[1]);
							}
						}
					}
					catch { }

					foreach (string strip in stripList2) {
						strippedContents = strippedContents.Replace(strip, "");
					}

				}
			}
			else {
				foreach (string strip in stripList) {
					strippedContents = strippedContents.Replace(strip, "");
				}
				// Replacing with null deletes the match, and longer runs go first: a run of 9
				// newlines loses 8 and keeps 1, while a run of 14 loses 8 and then the remaining
				// 6.
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine, null);
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine, null);
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine, null);
				// Runs of five down to two newlines just before </BODY> are removed; a single
				// newline there survives.
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + "</BODY>", "</BODY>");
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + "</BODY>", "</BODY>");
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + Environment.NewLine + "</BODY>", "</BODY>");
				strippedContents = strippedContents.Replace(Environment.NewLine + Environment.NewLine + "</BODY>", "</BODY>");
				// This matches only the uppercase tag.
				strippedContents = strippedContents.Replace ("</BODY>" + Environment.NewLine, "</BODY>");
			}


			File.WriteAllText(htmlfile, strippedContents, Encoding.UTF8);
		} 

		/// <summary>
		/// The report layouts above 1 are the V2 export.
		/// </summary>
		public static void StripHTMLFile(string htmlfile, int srMode)
		{
			// A layout of 2 or more takes the V2 path; 1, 0 and negative values use the first rule
			// set.
			StripHTMLFile(htmlfile, srMode > 1);
		}
	}
}
