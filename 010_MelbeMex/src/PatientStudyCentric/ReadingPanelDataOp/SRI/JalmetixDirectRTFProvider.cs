/*
 * Turns an HTML report into a finished RTF file. VerifyServerSupport makes the first RTF from the
 * HTML through a native conversion call. ConvertHTMtoRTF then reads the HTML into
 * htmlFileContents, takes up to three CC text blocks from it and hands the HTML to the table
 * column remover. AddImagesToRTF runs ReformatWithRTFCodes over the RTF text, adds a page footer,
 * a logo and the report images, and writes the result over the same file. The reformatting is a
 * long chain of exact string replacements on RTF control words, so each step acts only where the
 * text matches character for character. When a page total is wanted, the footer carries a
 * {SECTIONPAGES} placeholder that SetActualPageCount later replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using SyroTec;
using System.IO;
using System.Reflection;
using System.Drawing;
using SyroTec.Utils;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;

namespace MelbeMex.PatientStudyCentric.ReadingPanelDataOp.SRI
{
    /// <summary>
    /// Pairs the native conversion in VerifyServerSupport with text-level RTF rewriting. The HTML
    /// contents and the table column remover live in fields between calls, so two reports converted
    /// at once on one instance would share that state.
    /// </summary>
    class JalmetixDirectRTFProvider : IRTFProvider
    {
        /// <summary>
        /// Chosen in the constructor or by InstantiateOBHelper. It receives the HTML in
        /// ConvertHTMtoRTF and strips a table column inside ReformatWithRTFCodes. Its concrete type
        /// also decides whether the measurement-column fix runs there: the mixed OB type skips it.
        /// </summary>
        protected SRI_TableColumnRemover tableColumnRemover;
        /// <summary>
        /// Raw HTML text set by ReadHTMLFile, then read by ExtractCCFromHTML and handed to the
        /// remover. A missing HTML file does not clear it, so it keeps its earlier value, which is
        /// null on a fresh instance.
        /// </summary>
        protected string htmlFileContents;
        /// <summary>
        /// Set only in the constructor. It is passed to StripTableOfExtraColumn and turns on the
        /// spacing replacements at the end of ReformatWithRTFCodes.
        /// </summary>
        public bool isTabifyMode { get; private set; }
        /// <summary>
        /// True when a positive font size was given. getFooter then leaves out the " of
        /// {SECTIONPAGES}" part, and RequiresActualPageCount reports false. The field is public and
        /// writable, so a change after construction affects the next footer built.
        /// </summary>
        public bool disablePageCount;

        /// <summary>
        /// For OB reports, borderlessTable and fontsize do not reach the remover, yet fontsize
        /// still sets disablePageCount for every report type. Example: fontsize 0 keeps the page
        /// total in the footer, while fontsize 10 removes it.
        /// </summary>
        public JalmetixDirectRTFProvider(bool isOB, bool isMixed, bool borderlessTable, int fontsize, bool tabifyMode)
        {
            if (isOB)
            {
                InstantiateOBHelper(isMixed);
            }
            else
            {
                tableColumnRemover = new SRI_TableColumnRemover(borderlessTable, fontsize);
            }
            disablePageCount = fontsize > 0;
            isTabifyMode = tabifyMode;
        }         
        
        /// <summary>
        /// Post-processes, in place, an RTF file that must already exist at rtffile;
        /// VerifyServerSupport is the member here that produces it. The HTML is read before the CC
        /// search and before the remover gets it, because ReformatWithRTFCodes, called inside
        /// AddImagesToRTF, uses the remover. The footer text goes into the RTF footer as raw RTF
        /// text.
        /// </summary>
        public void ConvertHTMtoRTF(string htmlfile, string rtffile, string footer, List<SRIimage> imagesFiles, string logopath, bool v1Legacy)
        {
            Logger.Instance.WriteToLogInformation("converting using Jalmetix");           
            // READ IN HTML FILE CONTENTS TO A STRING
            ReadHTMLFile(htmlfile);

            // extract CC1, CC2, CC3 from html file
            string[] ccLines = ExtractCCFromHTML();
            // The remover receives the HTML here, before AddImagesToRTF runs
            // StripTableOfExtraColumn.
            tableColumnRemover.SetHTMLFileContents(htmlFileContents);
            
            // ccLines is null when the first CC block was not found.
            AddImagesToRTF(rtffile, imagesFiles, logopath, footer, ccLines, v1Legacy);          
        }

		/// <summary>
		/// Loads the whole file into htmlFileContents as a side effect. The returned string is
		/// empty whether or not the file exists, so the contents must be read from the field.
		/// </summary>
		protected virtual string ReadHTMLFile(string htmlfile)
        {
			Logger.Instance.WriteToLogInformation("ReadHTMLFile");
			// A missing file is only logged. Nothing is thrown, and htmlFileContents keeps its
			// earlier value.
			if (!File.Exists(htmlfile))
            {
				Logger.Instance.WriteToLogInformation("html file does not exist");
				return string.Empty;
            }
			htmlFileContents = File.ReadAllText(htmlfile);
            return string.Empty;
        }        

        /// <summary>
        /// Returns the text of up to three CC blocks in a three-slot array, in the order ccTxt,
        /// ccTxt2, ccTxt3. Each block is found by its div opening text in either of two spellings.
        /// Its text is what lies between the first &lt;h2&gt; after the div and the closing tag, or
        /// between &lt;span&gt; and &lt;/span&gt; when no &lt;h2&gt; follows. A miss on the first
        /// block returns null. A miss on a later block returns the slots filled so far.
        /// </summary>
        private string[] ExtractCCFromHTML()
        {
			Logger.Instance.WriteToLogInformation("ExtractCCFromHTML");
			string ccLines = string.Empty;
            // Slots start empty, so a partial result holds empty strings rather than null entries.
            string[] result = new string[3];
            result[0] = "";
            result[1] = "";
            result[2] = "";
            try
            {
                // The match is exact text: the uppercase unquoted form is tried first, then the
                // lowercase quoted form.
                string match1 = "DIV id=ccTxt style";
                int indexOf = htmlFileContents.IndexOf(match1);
                if (indexOf == -1)
                {
                    match1 = "div id=\"ccTxt\" style";
                    indexOf = htmlFileContents.IndexOf(match1);
				    if (indexOf == -1)
                    {
					    Logger.Instance.WriteToLogInformation("did not find CC1");
					    return null;
                    }
                }
                string startMatch = "<h2>";
                // Remembers the div position so that the <span> fallback searches from the div.
                // After a failed <h2> search, indexOf is -1 and cannot serve as the start.
                int startMatchPos = indexOf;
                indexOf = htmlFileContents.IndexOf(startMatch, indexOf);
                if (indexOf == -1)
                {
                    startMatch = "<span>";
                    indexOf = htmlFileContents.IndexOf(startMatch, startMatchPos);
                    if (indexOf == -1)
                    {
                        Logger.Instance.WriteToLogInformation("did not find CC2");
                        return null;
                    }
                }
                string endMatch = "</h2>";
                // The </h2> search starts at the opening tag just found. When it fails, the
                // </span> search starts from that same tag position.
                startMatchPos = indexOf;
                int endMatchIndexOf = htmlFileContents.IndexOf(endMatch, indexOf);
                if (endMatchIndexOf == -1)
                {
                    endMatch = "</span>";
                    endMatchIndexOf = htmlFileContents.IndexOf(endMatch, startMatchPos);
                    if (endMatchIndexOf == -1)
                    {
                        Logger.Instance.WriteToLogInformation("did not find end CC1 Lines");
                        return null;
                    }
                }
                // Takes the text between the tags, without the tags. Example: for "<h2>Chest
                // pain</h2>" with indexOf at the '<' of <h2>, the start is indexOf + 4 and the
                // length stops at "</h2>", giving "Chest pain".
                string ccLine = htmlFileContents.Substring(indexOf + startMatch.Length, endMatchIndexOf - (indexOf + startMatch.Length));
                ccLines = ccLine;
                result[0] = ccLines;
                match1 = "DIV id=ccTxt2 style";
                indexOf = htmlFileContents.IndexOf(match1);
                if (indexOf == -1)
                {
                    match1 = "div id=\"ccTxt2\" style";
                    indexOf = htmlFileContents.IndexOf(match1);
				    if (indexOf == -1)
                    {
					    Logger.Instance.WriteToLogInformation("did not find CC2_2");
					    // From here on, a missing block is not an error: the first CC line is kept
					    // and the later slots stay empty.
					    return result;
				    }
                }
                startMatch = "<h2>";
                startMatchPos = indexOf;
                indexOf = htmlFileContents.IndexOf(startMatch, indexOf);
                if (indexOf == -1)
                {
                    startMatch = "<span>";
                    indexOf = htmlFileContents.IndexOf(startMatch, startMatchPos);
                    if (indexOf == -1)
                    {
                        Logger.Instance.WriteToLogInformation("did not find CC2_3");
                        return result;
                    }
                }
                
                endMatchIndexOf = htmlFileContents.IndexOf(endMatch, indexOf);
				if (endMatchIndexOf == -1)
                {
					Logger.Instance.WriteToLogInformation("did not find end CC2_1 Lines");
					return result;
				}
                ccLine = htmlFileContents.Substring(indexOf + startMatch.Length, endMatchIndexOf - (indexOf + startMatch.Length));
                result[1] = ccLine;

                match1 = "DIV id=ccTxt3 style";
                indexOf = htmlFileContents.IndexOf(match1);
                if (indexOf == -1)
                {
                    match1 = "div id=\"ccTxt3\" style";
                    indexOf = htmlFileContents.IndexOf(match1);
                    if (indexOf == -1)
                    {
                        Logger.Instance.WriteToLogInformation("did not find CC3_3");
                        return result;
                    }

                }
                startMatch = "<h2>";
                startMatchPos = indexOf;
                indexOf = htmlFileContents.IndexOf(startMatch, indexOf);
                if (indexOf == -1)
                {
                    startMatch = "<span>";
                    indexOf = htmlFileContents.IndexOf(startMatch, startMatchPos);
                    if (indexOf == -1)
                    {
                        Logger.Instance.WriteToLogInformation("did not find CC3_3");
                        return result;
                    }
                }
                
                endMatchIndexOf = htmlFileContents.IndexOf(endMatch, indexOf);
                if (endMatchIndexOf == -1)
                {
                    Logger.Instance.WriteToLogInformation("did not find end CC3_3 Lines");
                    return result;
                }
                ccLine = htmlFileContents.Substring(indexOf + startMatch.Length, endMatchIndexOf - (indexOf + startMatch.Length));
                result[2] = ccLine;
            }
			catch (Exception) { }
			
			return result;
        }

        /// <summary>
        /// Rebuilds the RTF in this order: the header through the color table, the footer, the
        /// logo, the rest of the body, chart and plain images, and the embedded image grid. It then
        /// writes the result over rtffile. The split point is found again in the reformatted text.
        /// When ReformatWithRTFCodes returns an empty string, that search fails and the method
        /// returns without writing, so the file stays as it was.
        /// </summary>
        private void AddImagesToRTF(string rtffile, List<SRIimage> imagesFiles, string logopath, string footer, string[] ccLines = null, bool v1Legacy = false)
        {
			Logger.Instance.WriteToLogInformation("AddImagesToRTF ");
			if (!File.Exists(rtffile))
            {
				Logger.Instance.WriteToLogInformation("RTF file does not exist");
				// Besides the log entry, the user sees a message box. Nothing is written.
				MessageBox.Show("RTF file doesn't exist: " + rtffile);
				return;
			}

			string rtffileContents = File.ReadAllText(rtffile);

			// The legacy path first round-trips the RTF through a WPF RichTextBox, which rewrites
			// it in that control's own RTF form before the string replacements run on it.
			if (v1Legacy)
            {
                // DECOMPOSE THE RTF WITH THE MICROSOFT API
                rtffileContents = SimplifyWithRichTextBox(rtffileContents);
            }

			//HERE WE MODIFY THE SIMPLIFIED CONTENTS
			rtffileContents = ReformatWithRTFCodes(rtffileContents, ccLines);

			// ADD IMAGES AFTER IMPRESSIONS SECTION
			int footOffset = rtffileContents.IndexOf("{\\colortbl");
			if (footOffset == -1)
            {
				Logger.Instance.WriteToLogInformation("didn't find footer offset, returning");
				return;
			}

			// The first '}' after "{\colortbl" closes the color table, because color entries hold
			// only control words and no groups.
			int endOffset = rtffileContents.IndexOf('}', footOffset);
			if (endOffset == -1)
            {
				Logger.Instance.WriteToLogInformation("didn't find end footer offset, returning");
				return;
			}
            // Everything up to and including that brace is the document header. The footer and
            // logo are added directly after it.
            StringBuilder modifiedRtfContents = new StringBuilder(rtffileContents.Substring(0, endOffset + 1));

			// ADD FOOTER
			string patientInfo = getFooter(footer);
            modifiedRtfContents.Append(patientInfo);

            // ADD LOGO
            int logoHeight = 0;
            // The logo is unscaled and has no caption. A missing or empty logopath gives null, and
            // nothing is added.
            string logoText = ImageAsText(logopath, false, string.Empty, out logoHeight, 0.0f, false, false, false, false, false);
            if (!string.IsNullOrEmpty(logoText))
            {
                modifiedRtfContents.Append(logoText);
                modifiedRtfContents.Append("{\\line}");
            }

            // The body after the header, including its final character.
            string imageFileContents = rtffileContents.Substring(endOffset + 1);
			int imageCount = 0;

			// ADD CHARTS IF ANY            
			if (imagesFiles.Count > 0)
            {
				int summaryProcessed = 1;
				int exemptedImages = 0;
                // The body's last character is dropped here, and one "}" is appended after all the
                // images. The pictures and the grid therefore come before that character's former
                // position.
                modifiedRtfContents.Append(imageFileContents.Substring(0, imageFileContents.Length - 1));
				modifiedRtfContents.Append("{\\pard}\\line");
				modifiedRtfContents.Append("{\\pard}\\line");

				bool breakingPage = false;

                // SEPARATE EACH EMBEDDED IMAGE IN A TABLE
				StringBuilder embeddedImagesColumns = new StringBuilder();

                // Charts plus selected OB images. This count decides where the line breaks between
                // paired charts fall in the loop below.
                IEnumerable<SRIimage> chartsIEnumerable = imagesFiles.Where(x => (x.IsChart() || (x.IsOB() && x.selected)));
                imageCount = chartsIEnumerable==null ? 0 : chartsIEnumerable.Count();
                // With more than one grid column, a selected OB image among these causes a page
                // break before the loop, and those OB images are placed in the grid.
                if (imageCount > 0 && SyroTec.Settings.settings.EmbeddedImagesColumns > 1)
                {
                    bool anyOBs = chartsIEnumerable.Any(rt => rt.IsOB());
                    if (anyOBs)
                    {
                        modifiedRtfContents.Append(Environment.NewLine);
                        modifiedRtfContents.Append("\\page");
                        modifiedRtfContents.Append(Environment.NewLine);
                    }
                }

                IEnumerable<SRIimage> imagesList = null;
                // With more than one grid column, OB images are kept out of this loop and appear
                // only in the grid, and only when selected. With one column or fewer, every
                // non-embedded image, OB included, goes through this loop.
                if (SyroTec.Settings.settings.EmbeddedImagesColumns > 1)
                {
                    imagesList = imagesFiles.Where(x => !x.IsEmbedded() && !x.IsOB());
                }
                else
                {
                    imagesList = imagesFiles.Where(x => !x.IsEmbedded());
                }

				// Each image whose file exists becomes a picture. Charts and OB images are laid
				// out in pairs, with exemptedImages counting them. The first of a run gets a page
				// break. A line break follows every second one, or the one whose count equals
				// imageCount. After the seventh, the counter returns to zero. Example, nine
				// charts: page before 1, breaks after 2, 4 and 6, reset after 7, page before 8,
				// break after 9.
				foreach (var info in imagesList)
				{
					summaryProcessed++;
                    if (File.Exists(info.path))
                    {
                        breakingPage = (info.IsChart() || info.IsOB()) && exemptedImages == 0;                        
                        string imgLabel = string.Empty;
                        if (!string.IsNullOrEmpty(info.label))
                        {
                            // Only the text before the first '|' is used as the caption.
                            imgLabel = info.label.Split('|')[0];
                        }
                        //insert image as the text of itself into the RTF document                         
                        string result = ImageAsText(info.path, true, imgLabel, out int _, info.widthHeightRatio, info.IsOB(), false, info.IsChart(), breakingPage, info.type.StartsWith("wallMotion"));

						// ImageAsText returns null for a missing file, and then nothing is
						// appended, not even the paragraph or line codes.
						if (!string.IsNullOrEmpty(result))
						{
							if (breakingPage)
                            {
								// Starts a kept paragraph ahead of the page break that ImageAsText
								// writes for this image.
								modifiedRtfContents.Append("\\par\\keep");
							}

                            modifiedRtfContents.Append(result);
                            // Non-chart, non-OB images each end with an empty paragraph group and
                            // a line break.
                            if (info.IsOB() == false && info.IsChart() == false)
                            {
                                modifiedRtfContents.Append("{\\pard}\\line");
                            }
							else
							{
                                exemptedImages++;
								if (exemptedImages % 2 == 0 || exemptedImages == imageCount)
								{
                                    modifiedRtfContents.Append("{\\line}");
								}
                                if (exemptedImages > 6)
                                {
                                    exemptedImages = 0;
                                }
							}
						}
                    }
				}

                // Embedded images plus selected OB images form the grid. ElementAt re-runs this
                // query on every call, so the source list has to stay unchanged while the grid is
                // built.
                IEnumerable<SRIimage> imagesFilesLimited = imagesFiles.Where(x => x.IsEmbedded() || (x.IsOB() && x.selected));

                int imageFilesCount = imagesFilesLimited.Count();
                var embeddedImagesList = imagesFilesLimited;

                if (embeddedImagesList != null && imageFilesCount > 0)
                {
                    int counter = 0;
                    // counter is the index of the first image in the current grid row, or of the
                    // current image in single-column mode.
                    while (counter < imageFilesCount)
                    {
                        bool titleRow = true;
                        int colIndex = 0;

                        // Two columns: a caption row is written first, then an image row, with
                        // cell boundaries at 5400 and 10800 twips. The caption pass opens a group,
                        // and the image pass closes it with "}" when it fills both cells.
                        if (SyroTec.Settings.settings.EmbeddedImagesColumns == 2)
                        {
                            for (int rankSetCounter = 0; rankSetCounter < SyroTec.Settings.settings.EmbeddedImagesColumns; rankSetCounter++)
                            {
                                // With exactly one grid image, the second caption cell is left
                                // empty and the row is closed. The check on counter +
                                // rankSetCounter below does the same for the odd last image of a
                                // longer list.
                                if ((imageFilesCount == 1) && rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append("\\cell");
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\trkeep\\clcbpat2\\cellx5400\\clcbpat2\\cellx10800\\pard\\intbl\\keep\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                                SRIimage embeddedImageFile = null;
                                if (counter + rankSetCounter < imageFilesCount)
                                {
                                    embeddedImageFile = embeddedImagesList.ElementAt(counter + rankSetCounter);
                                }
                                else if (rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append("\\cell");
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\trkeep\\clcbpat2\\cellx5400\\clcbpat2\\cellx10800\\pard\\intbl\\keep\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                                // The first cell of each caption row opens a group holding an
                                // empty paragraph and the row definition. The caption text that
                                // follows is bold.
                                if (titleRow)
                                {
                                    embeddedImagesColumns.Append("{\\pard\\widctlpar\\ri-720\\sa200\\tx9360\\tx9450\\f0\\fs24\\par\\keep\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\trkeep\\cellx5400\\cellx10800");
                                }
                                embeddedImagesColumns.Append("\\pard\\intbl\\widctlpar\\keep");
                                if (titleRow)
                                {
                                    embeddedImagesColumns.Append("\\ri-720\\tx9360\\tx9450\\b\\f1\\fs22");
                                    titleRow = false;
                                }

                                embeddedImagesColumns.Append(" ");
                                // OB images and images without a label get an empty caption. The
                                // label text "(type label)" is also suppressed.
                                if (!embeddedImageFile.IsOB() && !string.IsNullOrEmpty(embeddedImageFile.label))
                                {
                                    string[] imgLabel = embeddedImageFile.label.Split('|');
                                    embeddedImagesColumns.Append(imgLabel[0] == "(type label)" ? string.Empty : imgLabel[0]);
                                }
                                else
                                {
                                    embeddedImagesColumns.Append("");
                                }
                                embeddedImagesColumns.Append("\\keep\\cell");
                                colIndex++;
                                if (colIndex == SyroTec.Settings.settings.EmbeddedImagesColumns)
                                {
                                    // After both caption cells, the row is ended and the
                                    // definition for the image row is started.
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\trkeep\\clcbpat2\\cellx5400\\clcbpat2\\cellx10800\\pard\\intbl\\keep\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                            }
                            titleRow = true;
                            colIndex = 0;
                            int maxNextHeight = 0;
                            // Image row: each cell holds the picture from the file named like the
                            // source image, with its extension replaced by "R.jpg".
                            for (int rankSetCounter = 0; rankSetCounter < SyroTec.Settings.settings.EmbeddedImagesColumns; rankSetCounter++)
                            {
                                if ((imageFilesCount == 1) && rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                    break;
                                }
                                SRIimage embeddedImageFile = null;
                                if (counter + rankSetCounter < imageFilesCount)
                                {
                                    embeddedImageFile = embeddedImagesList.ElementAt(counter + rankSetCounter);
                                }
                                else if (rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                                int nextImgHeight;
                                int pos = embeddedImageFile.path.LastIndexOf(".");
                                // Example: "scan.v2.png" becomes "scan.v2R.jpg". Only the last dot
                                // counts, so earlier dots are kept.
                                string imgpath = embeddedImageFile.path.Substring(0, pos) + "R.jpg";
                                string result = "";
                                // OB pictures are not scaled apart from the page clamp. The others
                                // are scaled by ImageAsText as embedded, non-chart images: the
                                // height comes from the width, and both are cut to 70%.
                                if (embeddedImageFile.IsOB())
                                {
                                    result = ImageAsText(imgpath, false, "", out nextImgHeight, 0.0f, true, false, false, false, false);
                                }
                                else
                                {
                                    result = ImageAsText(imgpath, true, "", out nextImgHeight, 0.0f, false, true, false, false, false);
                                }
                                if (nextImgHeight > maxNextHeight)
                                {
                                    maxNextHeight = nextImgHeight;
                                }
                                colIndex++;
                                embeddedImagesColumns.Append(result);
                                if (colIndex == SyroTec.Settings.settings.EmbeddedImagesColumns)
                                {
                                    // A full row is followed by a paragraph when the grid has more
                                    // than two images in total. With exactly two, it ends at the
                                    // row. The "}" then closes the group opened in the caption
                                    // pass.
                                    if (colIndex < imageFilesCount) {
                                        embeddedImagesColumns.Append("\\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\par");
                                    } else if (colIndex == imageFilesCount) {
                                        embeddedImagesColumns.Append("\\f1\\lang1033\\cell\\row");
                                    }
                                    embeddedImagesColumns.Append("}");
                                    break;
                                }
                                embeddedImagesColumns.Append("\\b\\f1\\lang1033\\cell\\b0\\f2\\lang9");
                            }
                            // The counter advances by a whole row even after a short last row,
                            // which ends the while loop.
                            counter += SyroTec.Settings.settings.EmbeddedImagesColumns;
                        }
                        else if (SyroTec.Settings.settings.EmbeddedImagesColumns == 3)
                        {
                            int maxNextHeight = 0;
                            for (int rankSetCounter = 0; rankSetCounter < SyroTec.Settings.settings.EmbeddedImagesColumns; rankSetCounter++)
                            {
                                if ((imageFilesCount == 1) && rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append("\\cell\\cell");
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\clcbpat2\\cellx3672\\clcbpat2\\cellx7236\\cellx10800\\pard\\intbl\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                                else if ((imageFilesCount == 2) && rankSetCounter == 2)
                                {
                                    embeddedImagesColumns.Append("\\cell");
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\clcbpat2\\cellx3672\\clcbpat2\\cellx7236\\cellx10800\\pard\\intbl\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                                SRIimage embeddedImageFile = null;
                                if (counter + rankSetCounter < imageFilesCount)
                                {
                                    embeddedImageFile = embeddedImagesList.ElementAt(counter + rankSetCounter);
                                }
                                else
                                {
                                    if (rankSetCounter == 1)
                                    {
                                        embeddedImagesColumns.Append("\\cell\\cell");
                                        embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\clcbpat2\\cellx3672\\clcbpat2\\cellx7236\\cellx10800\\pard\\intbl\\widctlpar\\b0\\f2\\lang9");
                                        break;
                                    }
                                    else if (rankSetCounter == 2)
                                    {
                                        embeddedImagesColumns.Append("\\cell");
                                        embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\clcbpat2\\cellx3672\\clcbpat2\\cellx7236\\cellx10800\\pard\\intbl\\widctlpar\\b0\\f2\\lang9");
                                        break;
                                    }
                                }
                                if (titleRow)
                                {
                                    embeddedImagesColumns.Append("{\\pard\\widctlpar\\ri-720\\sa200\\tx9360\\tx9450\\f0\\fs24\\par\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\cellx3673\\cellx7236\\cellx10800");
                                }
                                embeddedImagesColumns.Append("\\pard\\intbl\\widctlpar");
                                if (titleRow)
                                {
                                    embeddedImagesColumns.Append("\\ri-720\\tx9360\\tx9450\\b\\f1\\fs22");
                                    titleRow = false;
                                }

                                embeddedImagesColumns.Append(" ");
                                if (!embeddedImageFile.IsOB() && !string.IsNullOrEmpty(embeddedImageFile.label))
                                {
                                    string[] imgLabel = embeddedImageFile.label.Split('|');
                                    embeddedImagesColumns.Append(imgLabel[0] == "(type label)" ? string.Empty : imgLabel[0]);
                                }
                                else
                                {
                                    embeddedImagesColumns.Append("");
                                }
                                embeddedImagesColumns.Append("\\keep\\cell");
                                colIndex++;

                                if (colIndex == SyroTec.Settings.settings.EmbeddedImagesColumns)
                                {
                                    embeddedImagesColumns.Append("\\row\\trowd\\trgaph108\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddfr3\\clcbpat2\\cellx3672\\clcbpat2\\cellx7236\\clcbpat2\\cellx10800\\pard\\intbl\\widctlpar\\b0\\f2\\lang9");
                                    break;
                                }
                            }
                            titleRow = true;
                            colIndex = 0;
                            // Image row for up to three cells. The missing cells of a short final
                            // row are padded with one or two empty cells before the row is closed.
                            for (int rankSetCounter = 0; rankSetCounter < SyroTec.Settings.settings.EmbeddedImagesColumns; rankSetCounter++)
                            {
                                if ((imageFilesCount == 1) && rankSetCounter == 1)
                                {
                                    embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                    break;
                                }
                                else if ((imageFilesCount == 2) && rankSetCounter == 2)
                                {
                                    embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                    break;
                                }
                                int checkIfReset = counter;
                                if (checkIfReset > 0 && counter < SyroTec.Settings.settings.EmbeddedImagesColumns)
                                {
                                    checkIfReset--;
                                }

                                SRIimage embeddedImageFile = null;
                                if (checkIfReset + rankSetCounter < imageFilesCount)
                                {
                                    embeddedImageFile = embeddedImagesList.ElementAt(checkIfReset + rankSetCounter);
                                }
                                else
                                {
                                    if (rankSetCounter == 2)
                                    {
                                        embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                        break;
                                    }
                                    embeddedImagesColumns.Append(" \\f1\\lang1033\\cell\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\sl252\\slmult1\\par");
                                    break;
                                }
                                int nextImgHeight;
                                int pos = embeddedImageFile.path.LastIndexOf(".");
                                string imgpath = embeddedImageFile.path.Substring(0, pos) + "R.jpg";
                                string result = "";
                                if (embeddedImageFile.IsOB())
                                {
                                    result = ImageAsText(imgpath, false, "", out nextImgHeight, 0.0f, true, false, false, false, false);
                                }
                                else
                                {
                                    result = ImageAsText(imgpath, true, "", out nextImgHeight, 0.0f, false, true, false, false, false);
                                }
                                if (nextImgHeight > maxNextHeight)
                                {
                                    maxNextHeight = nextImgHeight;
                                }
                                colIndex++;

                                embeddedImagesColumns.Append(result);
                                if (colIndex == SyroTec.Settings.settings.EmbeddedImagesColumns)
                                {
                                    embeddedImagesColumns.Append("\\f1\\lang1033\\cell\\row\\pard\\widctlpar\\ri-720\\sa160\\par");
                                    if (colIndex > imageFilesCount)
                                    {
                                        break;
                                    }
                                    embeddedImagesColumns.Append("}");
                                    break;
                                }
                                embeddedImagesColumns.Append("\\b\\f1\\lang1033\\cell\\b0\\f2\\lang9");
                            }
                            counter += SyroTec.Settings.settings.EmbeddedImagesColumns;
                        }
                        else
                        {
                            // Any other column setting, including 0 or 1, puts one embedded
                            // picture per line straight into the body, unscaled and with its
                            // caption. OB images are skipped here because the first loop already
                            // placed them in this mode. The "R.jpg" file must exist.
                            SRIimage iteratedImageFile = embeddedImagesList.ElementAt(counter);
                            if (iteratedImageFile.IsOB())
                            {
                                counter++;
                                continue;
                            }
                            int pos = iteratedImageFile.path.LastIndexOf(".");
                            string imgpath = iteratedImageFile.path.Substring(0, pos) + "R.jpg";
                            if (File.Exists(imgpath))
                            {
                                string imgLabel = string.Empty;
                                if (!string.IsNullOrEmpty(iteratedImageFile.label))
                                {
                                    imgLabel = iteratedImageFile.label.Split('|')[0];
                                }
                                //insert image as the text of itself into the RTF document
                                string result = ImageAsText(imgpath, false, imgLabel, out int _, iteratedImageFile.widthHeightRatio, false, false, false, false, false);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    modifiedRtfContents.Append("{\\pard}\\line");
                                    modifiedRtfContents.Append(result);
                                }
                            }
                            counter++;
                        }
                    }
                    
					// The grid text comes after every picture from the loops, and it stays empty
					// in single-column mode. A further "}" follows whenever the grid list is not
					// empty.
					modifiedRtfContents.Append(embeddedImagesColumns);
					modifiedRtfContents.Append("}");
				}

				// EXIT BRACKET FOR S, Nor, Abnl
				modifiedRtfContents.Append("}");
			}
            else
            {
				// JUST APPEND THE REST OF THE CONTENTS WITHOUT CHARTS
                
                modifiedRtfContents.Append(imageFileContents);
            }

			// With an empty image list, the body was appended whole, keeping its last character.
			// In every case the whole file is replaced in one write.
			Logger.Instance.WriteToLogInformation("Write RTF Image writing text");
			File.WriteAllText(rtffile, modifiedRtfContents.ToString());
        }

        /// <summary>
        /// Builds a right-aligned footer group. It holds the given text, the word Page, a PAGE
        /// field that the reader fills with the current page and, unless disablePageCount is set, "
        /// of " followed by the group {SECTIONPAGES}. That group is plain text, not a field;
        /// SetActualPageCount swaps it for a number afterwards.
        /// </summary>
        private string getFooter(string patientInfo)
        {
            StringBuilder patientFooter = new StringBuilder();

            patientFooter.Append("{\\footerr \\ltrpar \\pard\\plain \\ltrpar\\qr  ");
            patientFooter.Append("\\li0\\ri0\\tqc\\tx4320\\tqr\\tx8640\\wrapdefault\\aspalpha\\aspnum\\faauto\\adjustleft\\rin0\\lin0\\itap0 ");
            patientFooter.Append("\\rtlch\\fcs1 ");
            patientFooter.Append("\\af0\\afs24\\alang1025 \\ltrch\\fcs0 \\fs20\\lang1033\\langfe1033\\cgrid\\langnp1033\\langfenp1033 ");
            patientFooter.Append("{\\rtlch\\fcs1 \\af0 \\ltrch\\fcs0 \\insrsid15616154  ");
            patientFooter.Append(patientInfo);
            patientFooter.Append(" { Page } ");
            patientFooter.Append("{\\field{\\*\\fldinst { PAGE }  } } ");
            if (!disablePageCount)
            {
                patientFooter.Append(" \\~{of}\\~  {SECTIONPAGES} ");
            }
            patientFooter.Append("\\par } }");
            return patientFooter.ToString();
		}

		/// <summary>
		/// Round-trips the RTF through a WPF RichTextBox. The text is turned into bytes with
		/// Encoding.Default and loaded, then the whole selection is saved back as RTF and read as
		/// text. As a WPF control, the box has to be created on an STA thread. A failed assembly
		/// load is only logged, and the conversion still runs.
		/// </summary>
		protected virtual string SimplifyWithRichTextBox(string filecontents)
        {
			Logger.Instance.WriteToLogInformation("SimplifyWithRichTextBox ");
			try
			{
				Assembly assemblyFile = Assembly.Load("Microsoft.mshtml, version=7.0.3300.0, Culture = neutral, PublicKeyToken = b03f5f7f11d50a3a");
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException("Jalmetix Direct Loading microsoft.mshtml.dll", ex);
			}

            string result = string.Empty;

            RichTextBox rt = new RichTextBox();

			char[] fc = filecontents.ToCharArray();

			// Clearing the blocks leaves only the loaded text in the document.
			rt.Document.Blocks.Clear();
			using (MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(fc)))
			{
				string format = System.Windows.DataFormats.Rtf;
				rt.Selection.Load(ms, format);
				ms.Close();
			}

			// Selecting all makes Selection.Save write the whole document rather than an empty
			// caret position.
			rt.SelectAll();
			// get results in Rtf format:
            using (MemoryStream ms = new MemoryStream())
            {
                rt.Selection.Save(ms, System.Windows.DataFormats.Rtf);
                // Rewinds the stream so that the reader starts at the first byte written.
                ms.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(ms))
                {
                    result = reader.ReadToEnd();
                    reader.Close();
                }
                ms.Close();
            }
			return result;
        }

        /// <summary>
        /// Keeps the header through the color table unchanged, appends fixed paragraph and page
        /// settings, then rewrites the body with literal Replace calls. Each call matches exact
        /// control-word text. All steps act in sequence on one string, so each pattern sees the
        /// result of the ones before it, and reordering changes which matches exist. Returns an
        /// empty string when the color table is missing, which makes AddImagesToRTF stop without
        /// writing.
        /// </summary>
        protected virtual string ReformatWithRTFCodes(string sContents, string[] ccLines = null)
		{
			Logger.Instance.WriteToLogInformation("ReformatWithRTFCodes ");

            string sOut = "";
            StringBuilder result = new StringBuilder();

			// strip out unnecessary color lines
			int startOffset = sContents.IndexOf("{\\colortbl");
			if (startOffset == -1)
            {
				Logger.Instance.WriteToLogInformation("didn't find colortbl offset, returning");
				return string.Empty;
			}
			int endOffset = sContents.IndexOf('}', startOffset);
			if (endOffset == -1)
            {
				Logger.Instance.WriteToLogInformation("didn't find end footer offset, returning");
				return string.Empty;
			}

			// The header, up to and including the color table's closing brace, passes through
			// untouched. Only sOut is edited below.
			result.Append(sContents.Substring(0, endOffset + 1));

			sOut = sContents.Substring(endOffset + 1);

			// remove font size information from fonts "\fs20\f3"=> "\f3" for fonts 0-30
			int i = 1;
			string removeString = "";
			while (i < 30)
			{
				removeString = "\\fs" + i.ToString() + "\\f3";
				if (sOut.Contains(removeString))
				{
					sOut = sOut.Replace(removeString, "\\f3");
				}
				i++;
			}
            // remove extra blank lines before/after Title bar
            string toRemoveMatch = "{\\f3 {\\ltrch ";
            // The pattern must occur after the first title match, but Replace then changes every
            // occurrence in the body. The index must also be above 0.
            if (sOut.Contains(toRemoveMatch))
            {
                int indexOfTitleMatch = sOut.IndexOf(toRemoveMatch);
                string pattern = "}\\li0\\ri0\\sa240\\sb120\\fi0\\qc\\par}";
                int indexOfPattern = sOut.IndexOf(pattern, indexOfTitleMatch);
                if (indexOfPattern > 0)
                {
                    sOut = sOut.Replace(pattern, "}\\li0\\ri0\\sa0\\sb0\\fi0\\qc\\par}");
                }
            }

			// Conclusions: remove font 4 (Times New Roman)
			sOut = sOut.Replace("\\f4\\b\\ltrch Conclusions:", "\\f3\\b\\ltrch Conclusions:");

			// These paragraph and page settings go right after the header, ahead of the whole
			// body. Page size and margins are given in twips.
			result.Append("\\pard\\ri-810\\tx9450\\f0\\fs22");
			result.Append("\\paperw12240\\paperh15840\\margl720\\margr720\\margt720\\margb720\\gutter0\\ltrsect");

			//remove extra space after TOP TITLE
			sOut = sOut.Replace("{\\f3 {\\ltrch \\line }{\\ltrch \\line }{\\ltrch \\line }{\\ltrch \\line }", "{\\f3 ");

			// remove all \tab entries
			sOut = sOut.Replace("\\tab", "");

			// remove hanging indentation before RECOMMENDATION
			sOut = sOut.Replace("\\fi-360\\li360\\b\\f1", "\\b");
			// Puts a line break before the bold run that starts with "Electronically".
			sOut = sOut.Replace("{\\b\\ltrch Electronically", "\\line{\\b\\ltrch Electronically");

            // remove extra carriage returns after Findings and before Recommendation
            sOut = sOut.Replace("\\~\\~\\~\\~\\~\\~\\~\\~\\~\\~", "");

            string invalidMatch = "";
            int invalidMatchPos = 0;

            // remove wandering blank lines after CC separator
            invalidMatch = "\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par";
            // Removes the last occurrence and, when an earlier one exists, everything from that
            // earlier one on. Example: for "A P B P C", where P is the pattern, the result is "A
            // C", so B goes as well. With a single occurrence, only that one is removed. An
            // occurrence at index 0 is left alone.
            invalidMatchPos = sOut.LastIndexOf(invalidMatch);
            if (invalidMatchPos > 0) {
                string sTruncate = sOut.Substring(0, invalidMatchPos);
                int sTruncate2 = sTruncate.LastIndexOf(invalidMatch);
                if (sTruncate2 > 0) {
                    sTruncate = sTruncate.Substring(0, sTruncate2);
                }
                string sForward = sOut.Substring(invalidMatchPos + invalidMatch.Length);
                sOut = sTruncate + sForward;
            }

            // remove invalid lines after CC1/2/3
            invalidMatch = "CC:}{\\ltrch \\~\\~ }\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}";
            // Only the first of these three CC patterns that is found gets rewritten; the later
            // ones are tried only when the earlier ones are absent. Each rewrite applies to every
            // occurrence of its pattern.
            invalidMatchPos = sOut.LastIndexOf(invalidMatch);
            if (invalidMatchPos > 0)
            {
                sOut = sOut.Replace(invalidMatch, "CC:}{\\ltrch \\~\\~}}");
            }
            else
            {
                // remove additional carriage returns
                invalidMatch = "CC:}{\\ltrch \\~\\~}\\li0\\ri0\\sa240\\sb120\\fi0\\ql\\par}";
                invalidMatchPos = sOut.LastIndexOf(invalidMatch);
                if (invalidMatchPos > 0)
                {
                    sOut = sOut.Replace(invalidMatch, "CC:}{\\ltrch \\~\\~}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}");
                }
                else
                {
                    invalidMatch = "CC:}{\\ltrch \\~\\~}{\\b\\ltrch CC:}";
                    invalidMatchPos = sOut.LastIndexOf(invalidMatch);
                    if (invalidMatchPos > 0)
                    {
                        sOut = sOut.Replace(invalidMatch, "CC:}{\\ltrch \\~\\~}{\\line\\b\\ltrch CC:}");
                    }
                }
            }
                                 
					
			string prevSOut = "";
			string prevResult = "";
			bool removedColumn = false;
			// prevResult and removedColumn come back from the remover and decide whether the
			// measurement-column fix below runs.
			sOut = tableColumnRemover.StripTableOfExtraColumn(sOut, ref prevSOut, ref prevResult, out removedColumn, isTabifyMode);

            // FIX THE MEASUREMENT COLUMNS THAT SLIP DOWN WHEN THEY SHOULDN'T
            if (!(tableColumnRemover is SRI_MixedOBTableColumnRemover) & removedColumn)
            {
                // Runs only when a column was removed, the remover is not the mixed OB type, and
                // prevResult contains "Measurement}" at least twice. It takes the text from the
                // first \row after the first "Measurement}" in sOut through the next \row plus a
                // few characters. The last four cellx boundaries in that text are then read.
                string upperMatch = "Measurement}";
                string endMatch = "\\row";

                int firstFound = prevResult.IndexOf(upperMatch);
                if (firstFound > 0)
                {
                    if (prevResult.IndexOf(upperMatch, firstFound + upperMatch.Length) > 0)  // make sure there are two Measurement Columns
                    {
                        int matchPos = sOut.IndexOf(endMatch, sOut.IndexOf(upperMatch));
                        int endPos = sOut.IndexOf(endMatch, matchPos + upperMatch.Length);
                        string rowResult = sOut.Substring(matchPos, (endPos - matchPos) + upperMatch.Length + endMatch.Length);
                        string cellxval = "";

                        int lastPos = rowResult.LastIndexOf("cellx");
                        int iVal = 0;
                        string valFound = "";
                        bool lastFoundNull = false;
                        bool thirdFoundNull = false;
                        bool fourFoundNull = false;
                        if (lastPos > 0)
                        {
                            iVal = 0;
                            // Reads the five characters after "cellx" and drops '\' and '{'. So
                            // "cellx7200\cell" gives "7200", and "cellx10800" gives "10800".
                            valFound = rowResult.Substring(lastPos + 5, 5);
                            valFound = valFound.Replace("\\", "");
                            valFound = valFound.Replace("{", "");
                            if (int.TryParse(valFound, out iVal))
                            {
                                cellxval = "cellx" + valFound;
                            }

                            int secondLastPos = rowResult.Substring(0, lastPos).LastIndexOf("cellx");
                            string cellx2val = "";
                            if (secondLastPos > 0)
                            {
                                iVal = 0;
                                valFound = rowResult.Substring(secondLastPos + 5, 5);
                                valFound = valFound.Replace("\\", "");
                                if (int.TryParse(valFound, out iVal))
                                {
                                    // Boundaries are only ever raised: the second-to-last moves to
                                    // 7500 when below it, the third-to-last to 6500 and the
                                    // fourth-to-last to 4800. Example: boundaries 3000, 5000, 6000
                                    // and 9000 become 4800, 6500, 7500 and 10500.
                                    if (iVal < 7500)
                                    {
                                        lastFoundNull = true;
                                        cellx2val = "cellx" + valFound;
                                    }
                                }

                                string oCut = rowResult.Substring(0, secondLastPos);
                                int thirdLastPos = oCut.LastIndexOf("cellx");
                                if (thirdLastPos > 0)
                                {
                                    iVal = 0;
                                    valFound = oCut.Substring(thirdLastPos + 5, 5);
                                    valFound = valFound.Replace("\\", "");
                                    if (int.TryParse(valFound, out iVal))
                                    {
                                        if (iVal < 6500)
                                        {
                                            thirdFoundNull = true;
                                            oCut = "cellx" + valFound;
                                        }
                                    }

                                    string fCut = rowResult.Substring(0, thirdLastPos);
                                    int fourthLastPos = fCut.LastIndexOf("cellx");
                                    if (fourthLastPos > 0)
                                    {
                                        iVal = 0;
                                        valFound = fCut.Substring(fourthLastPos + 5, 5);
                                        valFound = valFound.Replace("\\", "");
                                        if (int.TryParse(valFound, out iVal))
                                        {
                                            if (iVal < 4800)
                                            {
                                                fourFoundNull = true;
                                                fCut = "cellx" + valFound;
                                            }
                                        }

                                        // Changes are made only when a fourth boundary exists, so
                                        // rows with fewer cells are left alone. The replacements
                                        // run over the whole body, so every boundary with the same
                                        // value elsewhere moves too. The last boundary becomes
                                        // 10500 when its value was read.
                                        if (cellxval != "") { sOut = sOut.Replace(cellxval, "cellx10500"); }
                                        if (lastFoundNull) { sOut = sOut.Replace(cellx2val, "cellx7500"); }
                                        if (thirdFoundNull) { sOut = sOut.Replace(oCut, "cellx6500"); }
                                        if (fourFoundNull) { sOut = sOut.Replace(fCut, "cellx4800"); }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            toRemoveMatch = "{\\f3 {\\ltrch \\~}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}";
            // Removes only the first such empty paragraph group, and only when it is not at index
            // 0.
            int toRemoveMatchPos = sOut.IndexOf(toRemoveMatch);
            if (toRemoveMatchPos > 0)
            {
                Logger.Instance.WriteToLogInformation("found match header");
                sOut = sOut.Substring(0, toRemoveMatchPos) + sOut.Substring(toRemoveMatchPos + toRemoveMatch.Length);
            }

            // FIX THE PATIENT INFO HEADER TABLE
            int iStartTrow = sOut.IndexOf("\\trowd");
            // The span edited here runs from the first \trowd to the first remaining plain
            // left-aligned paragraph end. Both must be found past index 0.
            int iEndTrow = sOut.IndexOf("\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par");
            if (iStartTrow > 0 && iEndTrow > 0)
            {
                Logger.Instance.WriteToLogInformation("found patient info table");
                string temp = sOut.Substring(iStartTrow, iEndTrow - iStartTrow);
                // Bottom cell borders in the span switch to the table border style. The last rows
                // then get solid ones below.
                temp = temp.Replace("\\clbrdrb\\brdrs\\brdrw15\\brdrcf0", "\\clbrdrb\\brdrtbl");
                temp = temp.Replace("{\\f3 {\\ltrch \\line }", "{\\pard}{");

                // concatenate head borders
                int firstRowPos = temp.IndexOf("\\row");
                // Only the first row, the text before the first \row, gets solid top borders.
                temp = temp.Substring(0, firstRowPos).Replace("trbrdrt\\brdrnone", "trbrdrt\\brdrs").Replace("clbrdrt\\brdrnone", "clbrdrt\\brdrs") + temp.Substring(firstRowPos);

                // concatenate and remove tail borders
                int tPos = temp.LastIndexOf("\\trowd");
                // Steps back to the second-to-last \trowd, so the last two row definitions in the
                // span get solid bottom borders. With a single \trowd the whole span is used.
                int prevPos = temp.Substring(0, tPos).LastIndexOf("\\trowd");
                if (prevPos >= 0) tPos = prevPos;
                string bottomStr = temp.Substring(tPos);
                bottomStr = bottomStr.Replace("trbrdrb\\brdrtbl", "trbrdrb\\brdrs");
                bottomStr = bottomStr.Replace("clbrdrb\\brdrtbl", "clbrdrb\\brdrs");
                temp = temp.Substring(0, tPos) + bottomStr;

                // remove extra whitespace at end of cell
                string cellx = string.Empty;
                int replaceint = 0;
                // Reads the last cellx in the span the same way as the measurement fix. Every
                // boundary in the span with that value then becomes 10500, the same right edge the
                // measurement fix uses.
                string cellxCut = temp.Substring(0, temp.LastIndexOf("cellx") + 10);
                int tempPos = cellxCut.LastIndexOf("cellx");
                if (tempPos > 0)
                {
                    replaceint = 0;
                    cellx = cellxCut.Substring(tempPos+5, 5);
                    cellx = cellx.Replace("\\", "");
                    cellx = cellx.Replace("{", "");
                    if (int.TryParse(cellx, out replaceint))
                    {
                        cellxCut = "cellx" + cellx;
                        temp = temp.Replace(cellxCut, "cellx10500");
                    }
                }

                // The edited span replaces the original. The text from the paragraph end on is
                // kept.
                sOut = sOut.Substring(0, iStartTrow) + temp + sOut.Substring(iEndTrow);
            }

            // remove odd tab codes
            sOut = sOut.Replace("{\\*\\pn\\pnlvlblt\\pnstart1{\\pntxtb\\'B7}}", "");
            // Bullet list codes are removed or turned into plain paragraphs and line breaks.
            sOut = sOut.Replace("\\pntext", "");
            sOut = sOut.Replace("\\li360\\ri0\\sa0\\sb0\\jclisttab\\tx360\\fi-360\\ql\\par", "\\par");
            sOut = sOut.Replace("{\\pntext \\'B7\\tab}{\\*\\pn\\pnlvlblt\\pnstart1{\\pntxtb\\'B7}}", "");
            sOut = sOut.Replace("{\\pntext\\f4\\'B7\\tab}", "{\\f3\\b}");
            sOut = sOut.Replace("\\li600\\ri0\\sa0\\sb0\\fi0\\ql\\par", "\\line");

            // replace \'B7 character with \b control word and a space in front of it
            sOut = sOut.Replace("\\'B7", "\\b");
            // After the \'B7 escape has become \b, these patterns drop the space left inside the
            // small group ahead of each run.
            sOut = sOut.Replace("{\\f3 { \\b}{\\b\\ltrch", "{\\f3 {\\b}{\\b\\ltrch");
            sOut = sOut.Replace("{\\f3 { \\b}{\\ltrch", "{\\f3 {\\b}{\\ltrch");
            sOut = sOut.Replace("{\\f5 { \\b}{\\b\\ltrch", "{\\f5 {\\b}{\\b\\ltrch");
            sOut = sOut.Replace("{\\f5 { \\b}{\\ltrch", "{\\f5 {\\b}{\\ltrch");
            sOut = sOut.Replace("{\\f4\\b { \\b}{\\ltrch", "{\\f4\\b {\\b}{\\ltrch");
            sOut = sOut.Replace("\\~}}" + Environment.NewLine + "{\\f4\\b {\\b}{\\ltrch ", "\\~}}" + Environment.NewLine + "{\\f4\\b {\\b}{\\line\\ltrch ");
            // Each font 4 bold run group gets an empty paragraph group before it and moves to font
            // 3.
            sOut = sOut.Replace("{\\f4 {\\b\\ltrch", "{\\pard}" + Environment.NewLine + "{\\f3 {\\b\\ltrch");

            // add line to Findings to account for removed mucos lines
            int findings = sOut.IndexOf("Measurements:");
            int impress = sOut.IndexOf("Conclusions:");
            // Applies only when "Conclusions:" comes before "Measurements:", and both are found
            // past index 0.
            if (impress > 0 && findings > 0 && impress < findings)
            {
                sOut = sOut.Replace("\\~}{\\ltrch \\line }{\\ltrch \\line }", "}{\\ltrch \\line }");
            }

            // remove bullet wide ri
            sOut = sOut.Replace("\\li360\\ri0\\sa0\\sb0\\fi0\\ql\\par", "\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par");

            // make header and footer bold
            if (sOut.Contains("amended on"))
            {
                // When the text contains "amended on", every font 4 bold group switches to font 3.
                sOut = sOut.Replace("{\\f4\\b", "{\\f3\\b");
            }

            // page formatting

            // remove empty paragraph at the beginning of the document
            sOut = sOut.Replace("{\\f3 \\li0\\ri0\\sa180\\sb0\\fi0\\ql\\par}", "");

            // remove empty line breaks
            sOut = sOut.Replace("{\\f3 {\\ltrch \\line }\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}", "{\\f3{\\ltrch\\line}}");

            // if there are no Conclusions remove the \par before Electronically signed
            if (isTabifyMode)
            {
                // This pattern uses a literal carriage return and line feed, while earlier
                // patterns use Environment.NewLine. The two agree on Windows.
                string emptyLineMatch = "}\\line}\r\n{\\f3 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}";
                if (sOut.Contains(emptyLineMatch))
                {
                    sOut = sOut.Replace(emptyLineMatch, "}}\r\n{\\f3 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}");
                }
                // Every space-after of 190 twips shrinks to 15, which tightens paragraphs
                // throughout the body in this mode.
                sOut = sOut.Replace("\\sa190", "\\sa15");
            }

			result.Append(sOut);
			return result.ToString();
		}

		/// <summary>
		/// Only logs; the file is left unchanged.
		/// </summary>
		public void SimplifyRTF(string rtffile, string footer)
        {
			Logger.Instance.WriteToLogInformation("SimplifyRTF, does nothing");
		}

        /// <summary>
        /// Returns the image as an RTF \pict group holding PNG data in hex, optionally preceded by
        /// a \page and a caption. The final height in twips is reported through imageHeightTwips.
        /// Returns null with height 0 when the path is empty or the file is missing. Any format
        /// System.Drawing can read is re-encoded as PNG, and the display size starts from the pixel
        /// size at 15 twips each.
        /// </summary>
        private static string ImageAsText(string imagepath, bool applyScaling, string imgLabel, out int imageHeightTwips, float widthHeightRatio = 0, bool isOB = false, bool isEmbedded = false, bool isChart = false, bool doPageBreak = false, bool wallmotionBuiltiN = false)
		{
			imageHeightTwips = 0;
			Logger.Instance.WriteToLogInformation("ImageAsText : " + imagepath);

			if (string.IsNullOrEmpty(imagepath) || !File.Exists(imagepath))
            {
				return null;
			}

            StringBuilder sb = new StringBuilder();

			System.Drawing.Image DrawingImage = System.Drawing.Image.FromFile(imagepath);

			using (MemoryStream ms = new MemoryStream())
			{
				DrawingImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				// Each byte becomes two hex digits. BitConverter puts dashes between them, and
				// those are removed.
				string hexOfImage = BitConverter.ToString(ms.ToArray(), 0).Replace("-", string.Empty);

				// 15 twips per pixel. Example: an image 800 px wide gives 12000 twips, clamped
				// below to 10800.
				int picw = DrawingImage.Width * 15;
				float widthHeightRatioPlaceholder = 0.0f;
				// The pixel ratio is computed only for scaled images with no stored ratio, and it
				// is used only when that ratio is 0.
				if (applyScaling && widthHeightRatio == 0)
                {
					widthHeightRatioPlaceholder = ((float)DrawingImage.Width / (float)DrawingImage.Height);
				}
				int pich = DrawingImage.Height * 15;

				//if it's too big for the page, resize it 
				if (picw > 10800) 
                {
					picw = 10800;
                }
				// Height limit of 14400, reduced by 80 for a caption and by 80 more for a caption
				// over 50 characters. That gives 14400, 14320 or 14240.
				int maxHeight = 14400;

				if (!string.IsNullOrEmpty(imgLabel))
                {
					maxHeight -= 80;
					if (imgLabel.Length > 50)
                    {
						maxHeight -= 80;
					}
				}
				if (pich > maxHeight)
                {
					pich = maxHeight;
				}

				// OB images and unscaled calls keep the clamped sizes.
				if (applyScaling && !isOB) {
					if (isChart == true) {
						// Charts use different factors for width and height, so their proportions
						// change. Example: 800 x 600 px gives 12000 x 9000 twips, clamped to 10800
						// x 9000, then 5508 wide and 6120 high.
						pich = (int) (pich * 0.68f);
						picw = (int) (picw * 0.51f);
					} else {
						// Height is the clamped width divided by the stored ratio, or by the pixel
						// ratio when none is stored. Both are then
						// cut to 70%. Example: 1000x500 px with no ratio gives width 10800, height
						// 10800/2 = 5400, then 7560 x 3780 twips.
						pich = widthHeightRatio == 0 ? (int)((float)((float)picw / widthHeightRatioPlaceholder)) : (int)((float)((float)picw / (float)widthHeightRatio));
						pich = (int)(pich * 0.7f);
						picw = (int)(picw * 0.7f);					
					}
				}
				// Reports the goal height written into \pichgoal. The grid code in AddImagesToRTF
				// compares these heights across a row.
				imageHeightTwips = pich;

				// A page break is written only for scaled images. The non-short-circuit & still
				// evaluates both flags.
				if (applyScaling & doPageBreak)
				{
					sb.Append(Environment.NewLine); 
					sb.Append("\\page");
					sb.Append(Environment.NewLine);
				}
				// The caption opens a group, and the extra "}" after the picture closes it. Both
				// checks use the same condition, so the braces stay balanced. Charts and the text
				// "(type label)" get no caption.
				if (!string.IsNullOrEmpty(imgLabel) && !isChart && imgLabel != "(type label)")
				{
					sb.Append("{\\li210\\ri210\\sa0\\sb0\\fi0\\ql\\par\\lang1033\\fs18\\f2\\cf0\\f3 {\\ltrch " + imgLabel + "}\\line");
				}
				// \picw and \pich carry the source pixel size, while \picwgoal and \pichgoal carry
				// the display size in twips.
				sb.Append("{\\pict\\pngblip\\picw" + DrawingImage.Width.ToString() + "\\pich" + DrawingImage.Height.ToString() + "\\picwgoal" + picw.ToString() + "\\pichgoal" + pich.ToString() + "\\hex " + hexOfImage);
                if (!string.IsNullOrEmpty(imgLabel) && !isChart && imgLabel != "(type label)")
                {
                    sb.Append("}");
                }
                sb.Append("}" + Environment.NewLine);
                ms.Close();
			}
			// Disposing releases the lock that System.Drawing holds on a file opened with
			// Image.FromFile.
			DrawingImage.Dispose();
			DrawingImage = null;
			return sb.ToString();
		}

		/// <summary>
		/// Produces rtffile from htmlfile through the native conversion call. It reports success
		/// only when the call returns 1 and the file exists. Any older rtffile is deleted first, so
		/// a leftover file cannot pass that existence check; a failed delete is ignored. The HTML
		/// first goes through HTMLFileStripper with srMode, and the call is skipped when the handle
		/// in settings fails validation.
		/// </summary>
		public bool VerifyServerSupport(string htmlfile, string rtffile, int srMode)
        {
			if (File.Exists(rtffile))
            {
				try
				{
					File.Delete(rtffile);
				}
				catch
				{
					// not worth dealing with
				}
			}

			HTMLFileStripper.StripHTMLFile(htmlfile, srMode);
			if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, (BackgroundWorker)null, 10u)) {
				return false;
			}
			int i = 0;
			// The wait cursor is shown only while the native call runs.
			using (new WaitCursor())
            {
                i = JalmetixQRC.ExternFunctions.pqr_ChangeDocFormat(SyroTec.Settings.settings.Hhandle.GetHandle, htmlfile, rtffile);
			}
			return i == 1 && File.Exists(rtffile);
		}

        /// <summary>
        /// Picks the OB remover. The mixed type, chosen for mixed reports, also turns off the
        /// measurement-column fix in ReformatWithRTFCodes. Calling this after construction replaces
        /// the current remover.
        /// </summary>
        public void InstantiateOBHelper(bool mixed)
        {
            if (mixed)
            {
                tableColumnRemover = new SRI_MixedOBTableColumnRemover();
            }
            else
            {
                tableColumnRemover = new SRI_OBTableColumnRemover();
            }
        }

        /// <summary>
        /// Replaces every {SECTIONPAGES} placeholder in the file with the count, or with "n/a" when
        /// the count is zero or negative. It works on the file text, so it has an effect only after
        /// ConvertHTMtoRTF wrote a footer with the placeholder; otherwise the file is written back
        /// unchanged.
        /// </summary>
        public void SetActualPageCount(string rtffile, int actualPageCount)
        {
            string rtffileContents = File.ReadAllText(rtffile);
            if (actualPageCount > 0)
            {
                rtffileContents = rtffileContents.Replace("{SECTIONPAGES}", actualPageCount.ToString());
            }
            else
            {
                rtffileContents = rtffileContents.Replace("{SECTIONPAGES}", "n/a");
            }
            File.WriteAllText(rtffile, rtffileContents);
        }

        /// <summary>
        /// False when the footer was built without the placeholder, in which case
        /// SetActualPageCount has nothing to replace.
        /// </summary>
        public bool RequiresActualPageCount()
        {
            return !disablePageCount;
        }
    }
}
