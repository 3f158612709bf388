/*
 * Turns an HTML report into an RTF file and then rewrites that RTF as text. VerifyServerSupport
 * deletes any old RTF, strips the HTML and calls pqr_ChangeDocFormat to produce the RTF.
 * ConvertHTMtoRTF then needs that file: it loads the HTML into htmlFileContents, pulls up to two
 * CC label texts from it and passes the HTML to the table column remover. AddImagesToRTF then
 * reads the RTF, normalizes it, applies ReformatWithRTFCodes and writes it back with the logo
 * placed after the color table. The header up to the end of the color table is kept unchanged, and
 * the edits work on the text after it through literal Replace calls. The derived class uses its
 * own column remover, skips the RichTextBox pass and does a much shorter rewrite.
 */
using SyroTec.Utils;
using static SyroTec.Utils.JalmetixQRC;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ObleRix
{
    #region Jalmetix direct rtf provider

    /// <summary>
    /// Uses direct jalmetix service for RTF converting
    /// </summary>
    class JalmetixDirectRTFProvider : IRTFProvider
    {
        public bool isTabifyMode { get; private set; }
        /// <summary>
        /// Chosen by the constructor or by InstantiateOBHelper; ConvertHTMtoRTF and
        /// ReformatWithRTFCodes both rely on it.
        /// </summary>
        protected SRI_TableColumnRemover tableColumnRemover;
        /// <summary>
        /// Raw HTML text, filled by ExtractHeaderFromHTML and read by the CC extraction and the
        /// column remover.
        /// </summary>
        protected string htmlFileContents;
        public bool disablePageCount = false;

        /// <summary>
        /// The OB choice goes through the virtual InstantiateOBHelper, so a derived class's
        /// override runs before that class's constructor body. Any positive font size turns the
        /// page total off: fontsize 0 leaves disablePageCount false, so RequiresActualPageCount
        /// returns true.
        /// </summary>
        public JalmetixDirectRTFProvider(bool isOB, bool isMixed, bool borderlessTable, int fontsize, bool tabifyMode)
        {
            if (isOB)
                InstantiateOBHelper(isMixed);  // ob
            else
                tableColumnRemover = new SRI_TableColumnRemover(borderlessTable, fontsize);    // default
            disablePageCount = (fontsize > 0);
            isTabifyMode = tabifyMode;
        }

        /// <summary>
        /// Order matters, because ExtractHeaderFromHTML fills htmlFileContents, which the next two
        /// steps read. When the HTML file is missing, the field keeps its earlier value, which is
        /// null on a new instance; the CC search then fails inside its try block and yields two
        /// empty lines.
        /// </summary>
        public void ConvertHTMtoRTF(string htmlfile, string rtffile, string logopath)
        {
            ExtractHeaderFromHTML(htmlfile);
            string[] cclines = ExtractCCFromHTML();
            tableColumnRemover.SetHTMLFileContents(htmlFileContents);
            AddImagesToRTF(rtffile, logopath, cclines);
        }

        /// <summary>
        /// Always returns an empty string; its only effect is loading the HTML text when the file
        /// exists.
        /// </summary>
        protected virtual string ExtractHeaderFromHTML(string htmlfile)
        {
            if (!File.Exists(htmlfile))
                return string.Empty;
            htmlFileContents = File.ReadAllText(htmlfile);
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the first CC block, its &lt;LABEL&gt; or its &lt;/LABEL&gt; is
        /// missing, which later skips all CC insertion. The second block is optional, and when it
        /// is missing the second entry stays empty. For "&lt;LABEL&gt;abc&lt;/LABEL&gt;" the start
        /// is the tag position plus 7, and the length runs up to &lt;/LABEL&gt;, giving "abc". The
        /// first marker needs a space after ccTxt, so it never matches the ccTxt2 block.
        /// </summary>
        private string[] ExtractCCFromHTML()
        {
            string[] cclines = new string[2] { "", "" };
            try
            {
                string findcontext = "DIV id=ccTxt style";
                int idx = htmlFileContents.IndexOf(findcontext);
                if (idx == -1)
                {
                    return null;
                }
                findcontext = "<LABEL>";
                idx = htmlFileContents.IndexOf(findcontext, idx);
                if (idx == -1)
                {
                    return null;
                }
                string findend = "</LABEL>";
                int idxend = htmlFileContents.IndexOf(findend, idx);
                if (idxend == -1)
                {
                    return null;
                }
                string txt1 = htmlFileContents.Substring(idx + findcontext.Length, idxend - (idx + findcontext.Length));
                cclines[0] = txt1;

                findcontext = "DIV id=ccTxt2 style";
                idx = htmlFileContents.IndexOf(findcontext);
                if (idx == -1)
                {
                    return cclines;
                }
                findcontext = "<LABEL>";
                idx = htmlFileContents.IndexOf(findcontext, idx);
                if (idx == -1)
                {
                    return cclines;
                }
                idxend = htmlFileContents.IndexOf(findend, idx);
                if (idxend == -1)
                {
                    return cclines;
                }
                string txt2 = htmlFileContents.Substring(idx + findcontext.Length, idxend - (idx + findcontext.Length));
                cclines[1] = txt2;
            }
            catch
            {

            }
            return cclines;
        }

        private void AddImagesToRTF(string rtffile, string logopath, string[] ccLines = null)
        {
            // normal
            if (!File.Exists(rtffile))
            {
                MessageBox.Show("RTF file doesn't exist: " + rtffile);
                return;
            }

            string filecontents = File.ReadAllText(rtffile);
            filecontents = SimplifyWithRichTextBox(filecontents);
            filecontents = ReformatWithRTFCodes(filecontents, ccLines);
            // When the color table or its closing brace is not found, the method returns before
            // writing, so neither the rewrite nor the logo reaches the file; this also covers an
            // empty result from ReformatWithRTFCodes. The first '}' after "{\colortbl" is taken as
            // the table's end, and the logo goes right after it, ahead of all body text.
            int posi = filecontents.IndexOf("{\\colortbl");
            if (posi == -1) return;
            int posi2 = filecontents.IndexOf('}', posi);
            if (posi2 == -1) return;
            StringBuilder sb = new StringBuilder(filecontents.Substring(0, posi2 + 1));
            // logo image height was being cut off; so adding \line after it to fix the problem
            var imgwidth = 0;
            // Scaling is off here, so the picture uses 15 twips per pixel with the width capped. A
            // missing or empty logo path gives null, and nothing is inserted.
            string findpic = ImageAsText(logopath, false, string.Empty, out imgwidth);
            if (!string.IsNullOrEmpty(findpic))
            {
                sb.Append(findpic);
                sb.Append("{\\line}");
            }
            string remain = filecontents.Substring(posi2 + 1);
            sb.Append(remain);
            File.WriteAllText(rtffile, sb.ToString());
        }

        /// <summary>
        /// Builds a right-aligned footer group with the given text, the word Page and a PAGE field.
        /// Unless disablePageCount is set, it adds an "of {SECTIONPAGES}" placeholder that
        /// SetActualPageCount later fills in.
        /// </summary>
        string getFooter(string patientInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\\footerr \\ltrpar \\pard\\plain \\ltrpar\\qr  ");
            sb.Append("\\li0\\ri0\\tqc\\tx4320\\tqr\\tx8640\\wrapdefault\\aspalpha\\aspnum\\faauto\\adjustleft\\rin0\\lin0\\itap0 ");
            sb.Append("\\rtlch\\fcs1 ");
            sb.Append("\\af0\\afs24\\alang1025 \\ltrch\\fcs0 \\fs20\\lang1033\\langfe1033\\cgrid\\langnp1033\\langfenp1033 ");
            sb.Append("{\\rtlch\\fcs1 \\af0 \\ltrch\\fcs0 \\insrsid15616154  ");
            sb.Append(patientInfo);
            sb.Append(" { Page } ");
            sb.Append("{\\field{\\*\\fldinst { PAGE }  } } ");
            if (!disablePageCount)
                sb.Append(" \\~{of}\\~  {SECTIONPAGES} ");
            sb.Append("\\par } }");
            return sb.ToString();
        }

        /// <summary>
        /// Loads the RTF text into a WPF RichTextBox and saves the whole selection back out, so the
        /// rest of the pipeline works on the control's own RTF output. Like any WPF control, it
        /// must be created on an STA thread. The text is turned into bytes with Encoding.Default
        /// before loading.
        /// </summary>
        protected virtual string SimplifyWithRichTextBox(string filecontents)
        {
            // this to make sure new dlls are loaded (earlier microsoft.mshtml dll is failing)

            try
            {
                // Loads the interop assembly by its full name before the control is used; any load
                // failure is ignored.
                System.Reflection.Assembly assembly
                         = System.Reflection.Assembly.Load
                         (@"Microsoft.mshtml, version=7.0.3300.0, Culture = neutral, PublicKeyToken = b03f5f7f11d50a3a");
            }
            catch (Exception)
            {
            }

            string filecontents2 = string.Empty;
            RichTextBox rtfBox = new RichTextBox();
            char[] temp_xml_char_array = filecontents.ToCharArray();
            rtfBox.Document.Blocks.Clear();
            using (var stream = new MemoryStream(Encoding.Default.GetBytes(temp_xml_char_array)))
            {
                rtfBox.Selection.Load(stream, DataFormats.Rtf);
            }

            rtfBox.SelectAll();
            using (MemoryStream stream = new MemoryStream())
            {
                rtfBox.Selection.Save(stream, DataFormats.Rtf);
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    filecontents2 = sr.ReadToEnd();
                }
            }
            return filecontents2;
        }

        /// <summary>
        /// Keeps the header up to the color table's closing brace, adds paragraph and page setup
        /// control words, and then adds the body after a long series of literal Replace calls. Many
        /// of these calls depend on the exact spacing and order of control words, and later ones
        /// see the output of earlier ones, so reordering them changes the result. Returns an empty
        /// string when no color table is found.
        /// </summary>
        protected virtual string ReformatWithRTFCodes(string sContents, string[] ccLines = null)
        {
            string sMeasPara = string.Empty;

            StringBuilder sContentsMod = new StringBuilder();
            int positbl = sContents.IndexOf("{\\colortbl");
            if (positbl == -1) return string.Empty;
            int posi2 = sContents.IndexOf('}', positbl);
            if (posi2 == -1) return string.Empty;
            sContentsMod.Append(sContents.Substring(0, posi2 + 1));
            sMeasPara = sContents.Substring(posi2 + 1);

            // Drops font size words directly before \f3 for sizes 1 to 29. Each size is matched
            // whole, so for k = 2 the pattern \fs2\f3 does not touch \fs20\f3, which is handled
            // when k reaches 20; sizes of 30 and above stay.
            int k = 1;
            string srchString = "";
            for (; k < 30; k++)
            {
                srchString = "\\fs" + k.ToString() + "\\f3";
                if (sMeasPara.Contains(srchString))
                {
                    sMeasPara = sMeasPara.Replace(srchString, "\\f3");
                }
            }

            // Once the summary marker is found with the end text somewhere after it, Replace
            // changes that spacing at every occurrence in the body, not only the one after the
            // marker.
            string srchSummary = "{\\f3 {\\ltrch ";
            if (sMeasPara.Contains(srchSummary))
            {
                int fndpos = sMeasPara.IndexOf(srchSummary);
                string srchEndText = "}\\li0\\ri0\\sa240\\sb120\\fi0\\qc\\par}";
                if (sMeasPara.IndexOf(srchEndText, fndpos) > 0)
                {
                    sMeasPara = sMeasPara.Replace(srchEndText, "}\\li0\\ri0\\sa0\\sb0\\fi0\\qc\\par}");
                }
            }

            sMeasPara = sMeasPara.Replace("\\f4\\b\\ltrch Conclusions:", "\\f3\\b\\ltrch Conclusions:");

            sContentsMod.Append("\\pard\\ri-810\\tx9450\\f0\\fs22");
            sContentsMod.Append("\\paperw12240\\paperh15840\\margl720\\margr720\\margt720\\margb720\\gutter0\\ltrsect");
            // get rid of empty lines
            sMeasPara = sMeasPara.Replace("{\\f3 {\\ltrch \\line }{\\ltrch \\line }{\\ltrch \\line }{\\ltrch \\line }", "{\\f3 ");
            sMeasPara = sMeasPara.Replace("\\tab", "");
            sMeasPara = sMeasPara.Replace("\\fi-360\\li360\\b\\f1", "\\b");
            sMeasPara = sMeasPara.Replace("{\\b\\ltrch Electronically", "\\line{\\b\\ltrch Electronically");
            sMeasPara = sMeasPara.Replace("\\~\\~\\~\\~\\~\\~\\~\\~\\~\\~", "");

            // remove statement at end if exists (work for two cases - one without CC and other with CC)
            srchString = "";
            // Cuts the body from the second-to-last paragraph-end marker through the last one. For
            // a body A M B M C, with M as the marker, the result is AC, so paragraph B goes with
            // both markers; with a single M, only that marker is removed. A match at position 0 is
            // ignored.
            int fndpos2 = 0;
            srchString = "\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par";
            fndpos2 = sMeasPara.LastIndexOf(srchString);
            if (fndpos2 > 0)
            {
                string sMeasPara2 = sMeasPara.Substring(0, fndpos2);
                int prevfndpos = sMeasPara2.LastIndexOf(srchString);
                if (prevfndpos > 0)
                {
                    sMeasPara2 = sMeasPara2.Substring(0, prevfndpos);
                }
                string sMeasPara3 = sMeasPara.Substring(fndpos2 + srchString.Length);
                sMeasPara = sMeasPara2 + sMeasPara3;
            }

            // a) case - with CC - new
            srchString = "CC:}{\\ltrch \\~\\~ }\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}";
            // The three CC patterns are tried in order and only the first one found is rewritten,
            // with Replace then covering every occurrence of it.
            fndpos2 = sMeasPara.LastIndexOf(srchString);
            if (fndpos2 > 0)
            {
                sMeasPara = sMeasPara.Replace(srchString, "CC:}{\\ltrch \\~\\~}}");
            }
            else
            {
                // a) case - with CC - old
                srchString = "CC:}{\\ltrch \\~\\~}\\li0\\ri0\\sa240\\sb120\\fi0\\ql\\par}";
                fndpos2 = sMeasPara.LastIndexOf(srchString);
                if (fndpos2 > 0)
                {
                    sMeasPara = sMeasPara.Replace(srchString, "CC:}{\\ltrch \\~\\~}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}");
                }
                else
                {
                    // b) case - no CC..
                    srchString = "CC:}{\\ltrch \\~\\~}{\\b\\ltrch CC:}";
                    fndpos2 = sMeasPara.LastIndexOf(srchString);
                    if (fndpos2 > 0)
                    {
                        sMeasPara = sMeasPara.Replace(srchString, "CC:}{\\ltrch \\~\\~}{\\line\\b\\ltrch CC:}");
                    }
                }
            }

            string prevrtftext = "";
            string prevrtftexttoAppend = "";
            bool hasfooter = false;
            sMeasPara = tableColumnRemover.StripTableOfExtraColumn(sMeasPara, ref prevrtftext, ref prevrtftexttoAppend, out hasfooter, isTabifyMode);
            // The column remover may pass text back through its ref arguments; here
            // prevrtftexttoAppend only serves to count "Measurement}" headers. The cellx pass runs
            // only when the remover is not the mixed one, it reported a footer, and that text
            // holds two such headers.
            if (!(tableColumnRemover is SRI_MixedOBTableColumnRemover) && hasfooter)
            {
                string tableHeaderLine = @"Measurement}";
                string rowtext = @"\row";

                int posiline = prevrtftexttoAppend.IndexOf(tableHeaderLine);
                int posiline2 = posiline > 0 ? prevrtftexttoAppend.IndexOf(tableHeaderLine, posiline + tableHeaderLine.Length) : 0;
                // 3rd table (3rd part of row; mixed ob)
                if (posiline > 0 && posiline2 > 0)          // mixed ob case
                {
                    posiline = sMeasPara.IndexOf(rowtext, sMeasPara.IndexOf(tableHeaderLine));
                    posiline2 = sMeasPara.IndexOf(rowtext, posiline + tableHeaderLine.Length);
                    string restablelines = sMeasPara.Substring(posiline, posiline2 - posiline + tableHeaderLine.Length + rowtext.Length);
                    string strcellx = "";
                    // Reads the last cellx values of the row span from the end backwards. Each
                    // value is the five characters after "cellx" with backslashes removed, and
                    // braces too for the last one. "cellx7200\cell" yields "7200" and "cellx10500"
                    // yields "10500", while "cellx900\cell" gives "900c", which fails to parse and
                    // is left alone.
                    int posicellx = restablelines.LastIndexOf("cellx");
                    int tmpcellx = 0;
                    string tmpstr = "";
                    bool changesecondtolast = false;
                    bool changethirdtolast = false;
                    bool changefourthtolast = false;
                    if (posicellx > 0)
                    {
                        tmpcellx = 0;
                        tmpstr = restablelines.Substring(posicellx + 5, 5);
                        tmpstr = tmpstr.Replace(@"\", "");
                        tmpstr = tmpstr.Replace(@"{", "");
                        if (int.TryParse(tmpstr, out tmpcellx))
                        {
                            strcellx = "cellx" + tmpstr;
                        }
                        int posicellx2 = (restablelines.Substring(0, posicellx)).LastIndexOf("cellx");
                        string strcellx2 = "";
                        if (posicellx2 > 0)
                        {
                            tmpcellx = 0;
                            tmpstr = restablelines.Substring(posicellx2 + 5, 5);
                            tmpstr = tmpstr.Replace(@"\", "");
                            if (int.TryParse(tmpstr, out tmpcellx))
                            {
                                // The second-, third- and fourth-to-last boundaries move only when
                                // they are below 7500, 6500 and 4800 twips; the last one always
                                // becomes 10500.
                                if (tmpcellx < 7500)
                                {
                                    changesecondtolast = true;
                                    strcellx2 = "cellx" + tmpstr;
                                }
                            }
                            string restablelines2 = restablelines.Substring(0, posicellx2);
                            int posicellx3 = restablelines2.LastIndexOf("cellx");
                            if (posicellx3 > 0)
                            {
                                tmpcellx = 0;
                                tmpstr = restablelines2.Substring(posicellx3 + 5, 5);
                                tmpstr = tmpstr.Replace(@"\", "");
                                if (int.TryParse(tmpstr, out tmpcellx))
                                {
                                    if (tmpcellx < 6500)
                                    {
                                        changethirdtolast = true;
                                        restablelines2 = "cellx" + tmpstr;
                                    }
                                }
                                string restablelines3 = restablelines.Substring(0, posicellx3);
                                int posicellx4 = restablelines3.LastIndexOf("cellx");
                                if (posicellx4 > 0)
                                {
                                    tmpcellx = 0;
                                    tmpstr = restablelines3.Substring(posicellx4 + 5, 5);
                                    tmpstr = tmpstr.Replace(@"\", "");
                                    if (int.TryParse(tmpstr, out tmpcellx))
                                    {
                                        if (tmpcellx < 4800)
                                        {
                                            changefourthtolast = true;
                                            restablelines3 = "cellx" + tmpstr;
                                        }
                                    }

                                    // These rewrites happen only when a fourth-to-last cellx was
                                    // found. They replace the matched text across the whole body,
                                    // so every identical cellx string elsewhere moves too.
                                    // restablelines2 and restablelines3 now hold cellx strings,
                                    // not row text.
                                    if (strcellx != "") { sMeasPara = sMeasPara.Replace(strcellx, "cellx10500"); }
                                    if (changesecondtolast)
                                    {
                                        sMeasPara = sMeasPara.Replace(strcellx2, "cellx7500");
                                    }
                                    if (changethirdtolast)
                                    {
                                        sMeasPara = sMeasPara.Replace(restablelines2, "cellx6500");
                                    }
                                    if (changefourthtolast)
                                    {
                                        sMeasPara = sMeasPara.Replace(restablelines3, "cellx4800");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            string tempsrchEndText = "{\\f3 {\\ltrch \\~}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}";
            // Only the first tilde-only paragraph is removed, and not when it starts the body.
            int tempposi2 = sMeasPara.IndexOf(tempsrchEndText);
            if (tempposi2 > 0)
            {
                sMeasPara = sMeasPara.Substring(0, tempposi2) + sMeasPara.Substring(tempposi2 + tempsrchEndText.Length); // get rid tilde only
            }

            // if extra table
            int tableposi = sMeasPara.IndexOf("\\trowd");
            // The span runs from the first \trowd to the first left-aligned paragraph end, and it
            // is edited only when that end comes after the table start.
            int endtableposi = sMeasPara.IndexOf("\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par");
            if (tableposi > 0 && endtableposi > 0 && (endtableposi - tableposi > 0))
            {
                string restablelines = sMeasPara.Substring(tableposi, endtableposi - tableposi);
                // first, remove 2 lines on 1st and get rid of empty line

                restablelines = restablelines.Replace(@"\clbrdrb\brdrs\brdrw15\brdrcf0", @"\clbrdrb\brdrtbl");
                // Bottom cell borders in the span fall back to the table default, and then the top
                // borders of the first row, up to its \row, become single lines.
                restablelines = restablelines.Replace(@"{\f3 {\ltrch \line }", @"{\pard}{");


                int crposi = restablelines.IndexOf(@"\row");
                restablelines = restablelines.Substring(0, crposi).Replace(@"trbrdrt\brdrnone", @"trbrdrt\brdrs").Replace(@"clbrdrt\brdrnone", @"clbrdrt\brdrs") + restablelines.Substring(crposi);

                // second, replace tblWidth with 10500 (2nd table only - for begin, end, and cellx)  
                int posits = restablelines.LastIndexOf(@"\trowd");
                // Starts at the second-to-last \trowd, or at the last one if there is only one, so
                // the final two row definitions get single bottom borders again.
                int prevposits = restablelines.Substring(0, posits).LastIndexOf(@"\trowd");
                if (prevposits >= 0) posits = prevposits;
                string secondtableandonward = restablelines.Substring(posits);

                secondtableandonward = secondtableandonward.Replace(@"trbrdrb\brdrtbl", @"trbrdrb\brdrs");
                secondtableandonward = secondtableandonward.Replace(@"clbrdrb\brdrtbl", @"clbrdrb\brdrs");

                restablelines = restablelines.Substring(0, posits) + secondtableandonward;

                string strcellx = string.Empty;
                int tmpcellx = 0;
                // Only the last cellx in the span, parsed as in the cellx pass above, is widened
                // to 10500, and it is replaced wherever that string occurs within the span.
                string msmt1toend = restablelines.Substring(0, restablelines.LastIndexOf("cellx") + 10);
                int posicellx = msmt1toend.LastIndexOf("cellx");
                if (posicellx > 0)
                {
                    tmpcellx = 0;
                    strcellx = msmt1toend.Substring(posicellx + 5, 5);
                    strcellx = strcellx.Replace(@"\", "");
                    strcellx = strcellx.Replace(@"{", "");
                    if (int.TryParse(strcellx, out tmpcellx))
                    {
                        msmt1toend = "cellx" + strcellx;
                        restablelines = restablelines.Replace(msmt1toend, "cellx10500");
                    }
                }
                sMeasPara = sMeasPara.Substring(0, tableposi) + restablelines + sMeasPara.Substring(endtableposi);
            }
            // List-bullet groups and list indents are stripped, and the remaining \'B7 escapes
            // become \b.
            sMeasPara = sMeasPara.Replace("{\\*\\pn\\pnlvlblt\\pnstart1{\\pntxtb\\'B7}}", "");
            sMeasPara = sMeasPara.Replace(@"\li360\ri0\sa0\sb0\jclisttab\tx360\fi-360\ql\par", "\\par");
            sMeasPara = sMeasPara.Replace(@"{\pntext \'B7\tab}{\*\pn\pnlvlblt\pnstart1{\pntxtb\'B7}}", "");
            sMeasPara = sMeasPara.Replace(@"{\pntext\f4\'B7\tab}", "{\\f3\\b}");
            sMeasPara = sMeasPara.Replace(@"\li600\ri0\sa0\sb0\fi0\ql\par", @"\line");
            sMeasPara = sMeasPara.Replace(@"\'B7", @"\b");
            sMeasPara = sMeasPara.Replace(@"{\f3 { \b}{\b\ltrch", @"{\f3 {\b}{\b\ltrch");
            sMeasPara = sMeasPara.Replace(@"{\f3 { \b}{\ltrch", @"{\f3 {\b}{\ltrch");
            sMeasPara = sMeasPara.Replace(@"{\f5 { \b}{\b\ltrch", @"{\f5 {\b}{\b\ltrch");
            sMeasPara = sMeasPara.Replace(@"{\f5 { \b}{\ltrch", @"{\f5 {\b}{\ltrch");
            sMeasPara = sMeasPara.Replace(@"{\f4\b { \b}{\ltrch", @"{\f4\b {\b}{\ltrch");
            sMeasPara = sMeasPara.Replace(@"\~}}" + Environment.NewLine + @"{\f4\b {\b}{\ltrch ", "\\~}}" + Environment.NewLine + "{\\f4\\b {\\b}{\\line\\ltrch ");
            sMeasPara = sMeasPara.Replace("{\\f4 {\\b\\ltrch", "{\\pard}" + Environment.NewLine + "{\\f3 {\\b\\ltrch");
            // When Conclusions comes before Measurements in the body, a double line break after a
            // tilde becomes a single one.
            int lklposi1 = sMeasPara.IndexOf("Measurements:");
            int lklposi2 = sMeasPara.IndexOf("Conclusions:");
            if (lklposi2 > 0 && lklposi1 > 0 && lklposi2 < lklposi1)
            {
                sMeasPara = sMeasPara.Replace(@"\~}{\ltrch \line }{\ltrch \line }", @"}{\ltrch \line }");

            }
            sMeasPara = sMeasPara.Replace("\\li360\\ri0\\sa0\\sb0\\fi0\\ql\\par", "\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par");
            // Any "amended on" text switches every bold \f4 group to \f3.
            if (sMeasPara.Contains("amended on"))
            {
                sMeasPara = sMeasPara.Replace("{\\f4\\b", "{\\f3\\b");
            }

            // ccLines is null when no first CC block was found, which skips this block. The first
            // text goes after the first CC: and the second after the next one, each followed by a
            // brace. So "CC:}" with "abc" becomes "CC: abc}}" and then, through the global
            // replace, "\line{CC: abc}}". The second text is placed only when the first is
            // non-empty.
            if (ccLines != null)
            {
                int fndpos;
                if (!string.IsNullOrEmpty(ccLines[0]))
                {
                    fndpos = sMeasPara.IndexOf("CC:");
                    if (fndpos > 0)
                    {
                        sMeasPara = sMeasPara.Substring(0, fndpos + 3) + " " + ccLines[0] + @"}" + sMeasPara.Substring(fndpos + 3);
                    }

                    if (!string.IsNullOrEmpty(ccLines[1]))
                    {
                        fndpos = sMeasPara.IndexOf("CC:", fndpos + 3);
                        if (fndpos > 0)
                        {
                            sMeasPara = sMeasPara.Substring(0, fndpos + 3) + " " + ccLines[1] + @"}" + sMeasPara.Substring(fndpos + 3);
                        }
                    }
                }
                sMeasPara = sMeasPara.Replace("CC:", @"\line{CC:");
            }

            sMeasPara = sMeasPara.Replace("{\\f3 \\li0\\ri0\\sa180\\sb0\\fi0\\ql\\par}", "");
            sMeasPara = sMeasPara.Replace(@"{\f3 {\ltrch \line }\li0\ri0\sa0\sb0\fi0\ql\par}", @"{\f3{\ltrch\line}}");
            // In tabify mode, a \line before a trailing empty paragraph is dropped, matched only
            // with \r\n line endings, and every \sa190 spacing shrinks to \sa15.
            if (isTabifyMode)
            {
                if (sMeasPara.Contains("}\\line}\r\n{\\f3 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}"))
                {
                    sMeasPara = sMeasPara.Replace("}\\line}\r\n{\\f3 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}", "}}\r\n{\\f3 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}");
                }
                sMeasPara = sMeasPara.Replace(@"\sa190", @"\sa15");
            }
            sContentsMod.Append(sMeasPara);
            return sContentsMod.ToString();
        }

        public void SimplifyRTF(string rtffile)
        {

        }

        /// <summary>
        /// Re-encodes the image as PNG and emits it as an RTF \pict\pngblip group in hex. \picw and
        /// \pich are given in pixels, and the goal sizes in twips at 15 per pixel. Returns null for
        /// an empty or missing path, and the out value is the final goal height.
        /// </summary>
        private static string ImageAsText(string imagepath, bool applyScaling, string imgLabel, out int imageHeightTwips, float widthHeightRatio = 0f, bool isOB = false, bool isEmbedded = false, bool isChart = false, bool doPageBreak = false)
        {
            imageHeightTwips = 0;
            if (string.IsNullOrEmpty(imagepath) || !File.Exists(imagepath))
                return null;
            StringBuilder sb = new StringBuilder();
            System.Drawing.Image img = System.Drawing.Image.FromFile(imagepath);
            using (MemoryStream stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);
                var bytes = stream.ToArray();
                string text = BitConverter.ToString(bytes, 0).Replace("-", string.Empty);
                int imageWidthTwips = img.Width * 15;
                float imageaspectratio = 0;
                if (applyScaling && widthHeightRatio == 0f)
                    imageaspectratio = (float)((float)img.Width / (float)img.Height);
                int heightTwips = img.Height * 15;
                // The width is capped without changing the height: a 1000 by 500 image gives 15000
                // twips, capped to 10800, with height 7500.
                if (imageWidthTwips > 10800)
                {
                    imageWidthTwips = 10800;
                }
                // A label lowers the height cap by 80 twips, and by another 80 when it is longer
                // than 50 characters.
                int maxHeight = 14400;
                if (!string.IsNullOrEmpty(imgLabel))
                {
                    maxHeight -= 80;
                    if (imgLabel.Length > 50)
                        maxHeight -= 80;
                }
                if (heightTwips > maxHeight)
                {
                    heightTwips = maxHeight;
                }
                // With scaling and a zero ratio, the height is recomputed from the capped width. A
                // 1000 by 500 image has aspect 2, so the height is 10800 / 2 = 5400, and both
                // sizes are then scaled by 0.70 to 3780 and 7560. A non-zero widthHeightRatio
                // instead divides the capped height by that ratio.
                if (applyScaling)
                {
                    if (isOB)
                    {
                        heightTwips = (int)(heightTwips * 0.90f);
                        imageWidthTwips = (int)(imageWidthTwips * 0.90f);
                    }
                    else if (isChart)
                    {
                        heightTwips = (int)(heightTwips * 0.70f);
                        imageWidthTwips = (int)(imageWidthTwips * 0.53f);
                    }
                    else
                    {
                        // to maintain aspect ratio
                        heightTwips = (widthHeightRatio == 0f) ? (int)((float)(imageWidthTwips / imageaspectratio)) : (int)((float)(heightTwips / widthHeightRatio));
                        heightTwips = (int)(heightTwips * 0.70f);
                        imageWidthTwips = (int)(imageWidthTwips * 0.70f);
                    }
                }

                imageHeightTwips = heightTwips;
                // A page break goes before the picture when requested. A label other than "(type
                // label)" on a non-chart image wraps the picture in a paragraph group, with the
                // label on its own line.
                if (applyScaling)
                {
                    if (doPageBreak)
                    {
                        sb.Append(Environment.NewLine);
                        sb.Append("\\page");
                        sb.Append(Environment.NewLine);
                    }
                    // embed image with text if there is label to be displayed in upper right
                    if (!string.IsNullOrEmpty(imgLabel) && !isChart && (imgLabel != "(type label)"))
                    {
                        // embed image with label (order matters - changes always return a new string - so sb test after for match in rare case)
                        sb.Append(@"{\li210\ri210\sa0\sb0\fi0\ql\par\lang1033\fs18\f2\cf0\f3 {\ltrch " + imgLabel + @"}\line");
                        sb.Append(@"{\pict\pngblip\picw" + img.Width.ToString() + "\\pich" + img.Height.ToString() + "\\picwgoal" + imageWidthTwips.ToString() + "\\pichgoal" + heightTwips.ToString());
                        sb.Append("\\hex " + text + "}}" + Environment.NewLine);
                    }
                    else
                    {
                        sb.Append(@"{\pict\pngblip\picw" + img.Width.ToString() + "\\pich" + img.Height.ToString() + "\\picwgoal" + imageWidthTwips.ToString() + "\\pichgoal" + heightTwips.ToString());
                        sb.Append("\\hex " + text + "}" + Environment.NewLine);
                    }
                }
                else
                {
                    sb.Append(@"{\pict\pngblip\picw" + img.Width.ToString() + "\\pich" + img.Height.ToString() + "\\picwgoal" + imageWidthTwips.ToString() + "\\pichgoal" + heightTwips.ToString());
                    sb.Append("\\hex " + text + "}" + Environment.NewLine);
                }
            }
            img.Dispose();
            img = null;
            return sb.ToString();
        }

        /// <summary>
        /// make sure direct service support is ok with the document
        /// </summary>
        /// <param name="htmlfile"></param>
        /// <param name="rtffile"></param>
        public virtual bool VerifyServerSupport(string htmlfile, string rtffile)
        {
            // normal version
            if (File.Exists(rtffile))
            {
                // Deleting the old file first, after clearing attributes such as read-only, keeps
                // a stale RTF from passing the existence check below; deletion failures are
                // ignored.
                try
                {
                    File.SetAttributes(rtffile, FileAttributes.Normal);
                    File.Delete(rtffile);
                }
                catch
                {

                }
            }

            HTMLFileStripper.StripHTMLFile(htmlfile, false);
            // Succeeds only when the external call returns 1 and the RTF file exists afterwards;
            // the HTML is stripped first, with false here and true in the derived class.
            int status = ExternFunctions.pqr_ChangeDocFormat(SyroTec.Settings.settings.Hhandle.GetHandle, htmlfile, rtffile);
            return status == 1 && File.Exists(rtffile);
        }

        public virtual void InstantiateOBHelper(bool mixed)
        {
            if (mixed)
                tableColumnRemover = new SRI_MixedOBTableColumnRemover();
            else
                tableColumnRemover = new SRI_OBTableColumnRemover();
        }

        /// <summary>
        /// Replaces every {SECTIONPAGES} placeholder in the file: a count of 4 becomes "4", while 0
        /// or a negative count becomes "n/a".
        /// </summary>
        public void SetActualPageCount(string rtffile, int actualPageCount)
        {
            var txt = File.ReadAllText(rtffile);
            if (actualPageCount > 0)
            {
                txt = txt.Replace("{SECTIONPAGES}", actualPageCount.ToString());
            }
            else
            { 
                txt = txt.Replace("{SECTIONPAGES}", "n/a");
            }
            File.WriteAllText(rtffile, txt);
        }

        /// <summary>
        /// True unless a positive font size was passed to the constructor.
        /// </summary>
        public bool RequiresActualPageCount()
        {
            return !disablePageCount;
        }
    }

    #endregion Jalmetix direct rtf provider

    /// <summary>
    /// Uses direct jalmetix service for RTF converting
    /// </summary>
    class JalmetixExtendedRTFProvider : JalmetixDirectRTFProvider
    {
        /// <summary>
        /// The base constructor runs first and may set an OB remover through InstantiateOBHelper,
        /// but this body then always replaces it with the extended remover, passing isOB along.
        /// </summary>
        public JalmetixExtendedRTFProvider(bool isOB, bool isMixed, bool borderlessTable, int fontsize, bool tabifyMode) : base(isOB, isMixed, borderlessTable, fontsize, tabifyMode)
        {
            tableColumnRemover = new SRI_ExtendedTableColumnRemover(borderlessTable, isOB, fontsize);
        }

        public override void InstantiateOBHelper(bool mixed)
        {
            if (mixed)
                tableColumnRemover = new SRI_MixedOBTableColumnRemover();
            else
                tableColumnRemover = new SRI_OBTableColumnRemover();
        }

        /// <summary>
        /// make sure direct service support is ok with the document
        /// </summary>
        public override bool VerifyServerSupport(string htmlfile, string rtffile)
        {
            // normal version
            if (File.Exists(rtffile))
            {
                try
                {
                    File.SetAttributes(rtffile, FileAttributes.Normal);
                    File.Delete(rtffile);
                }
                catch
                {

                }
            }
            // Same steps as the base method, except that the HTML is stripped with the true flag.
            HTMLFileStripper.StripHTMLFile(htmlfile, true);
            int status = ExternFunctions.pqr_ChangeDocFormat(SyroTec.Settings.settings.Hhandle.GetHandle, htmlfile, rtffile);
            return status == 1 && File.Exists(rtffile);

        }

        /// <summary>
        /// Skips the RichTextBox round trip, so the rewrite sees the converter's RTF as produced.
        /// </summary>
        protected override string SimplifyWithRichTextBox(string filecontents)
        {
            return filecontents;
        }

        /// <summary>
        /// Keeps the header through the color table. On the body it changes 1440 margins to 720 in
        /// both document and section forms, removes five \line words before a centered \cs25 run
        /// and a ten-tilde run, and lets the column remover strip tables. Returns an empty string
        /// when no color table is found.
        /// </summary>
        protected override string ReformatWithRTFCodes(string sContents, string[] ccLines = null)
        {
            string sMeasPara = string.Empty;

            StringBuilder sContentsMod = new StringBuilder();
            int positbl = sContents.IndexOf("{\\colortbl");
            if (positbl == -1) return string.Empty;
            int posi2 = sContents.IndexOf('}', positbl);
            if (posi2 == -1) return string.Empty;
            sContentsMod.Append(sContents.Substring(0, posi2 + 1));
            sMeasPara = sContents.Substring(posi2 + 1);

            sMeasPara = sMeasPara.Replace("margl1440", "margl720");
            sMeasPara = sMeasPara.Replace("margt1440", "margt720");
            sMeasPara = sMeasPara.Replace("margb1440", "margb720");
            sMeasPara = sMeasPara.Replace("margr1440", "margr720");

            sMeasPara = sMeasPara.Replace("marglsxn1440", "marglsxn720");
            sMeasPara = sMeasPara.Replace("margtsxn1440", "margtsxn720");
            sMeasPara = sMeasPara.Replace("margrsxn1440", "margrsxn720");
            sMeasPara = sMeasPara.Replace("margbsxn1440", "margbsxn720");

            string srchString = "qc\\line\\line\\line\\line\\line\\plain\\cs25";
            sMeasPara = sMeasPara.Replace(srchString, "qc\\plain\\cs25");

            sMeasPara = sMeasPara.Replace("\\~\\~\\~\\~\\~\\~\\~\\~\\~\\~", "");

            string prevrtftext = "";
            string prevrtftexttoAppend = "";

            bool hasfooter = false;
            sMeasPara = tableColumnRemover.StripTableOfExtraColumn(sMeasPara, ref prevrtftext, ref prevrtftexttoAppend, out hasfooter, isTabifyMode);
            sContentsMod.Append(sMeasPara);   // only the non-coded part
            return sContentsMod.ToString();
        }

    }

}
