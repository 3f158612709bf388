/*
 * Runs text through a native spell checker and acts on the misspelled words it reports. Each
 * public method allocates 64 unmanaged buffers sized for a TAG_BAD_SPL record, passes them with
 * the text to pqr_CheckSpelling, reads back the first errorcount records, and frees the buffers
 * once the results have been used. CheckSpelling colors misspellings red in a RichTextBox and
 * opens the SpellCheck dialog, SRICheckSpelling opens the same dialog for plain text under an
 * owner window, and highlightSpellingCheck returns HTML in which flagged words become clickable
 * spans. The nested SpellCheckWord keeps each token's plain and HTML forms for that last path.
 */
using static SyroTec.Utils.JalmetixQRC.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static SyroTec.Utils.JalmetixQRC;
using SyroTec.Settings;
using SyroTec.Common;
using System.Drawing;
using System.Net;
using System.Text;

namespace SyroTec.Common
{
    public class SpellCheckFunc
    {
        /// <summary>
        /// Checks the selected text, or the whole box text when nothing is selected; newlines
        /// become spaces so words split across lines are sent as separate words.
        /// </summary>
        public static void CheckSpelling(RichTextBox rt, Action<string, string> ReplaceWord, bool showMsg = true)
        {
            try
            {
                string szText2check = "";
                if (rt.SelectedText.Equals(string.Empty))
                {
                    szText2check = rt.Text.Replace("\n", " ");
                }
                else
                {
                    szText2check = rt.SelectedText.Replace("\n", " ");
                }
                // The 64 passed to the native call matches this array's length, and errorcount is
                // then used as the number of filled records to read from it.
                var tagBST = new IntPtr[64];
                for (int i = 0; i < 64; i++)
                {
                    tagBST[i] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAG_BAD_SPL)));
                }

                int errorcount = ExternFunctions.pqr_CheckSpelling(settings.Hhandle.GetHandle, szText2check, 64, tagBST);

                // Create Dictionary of ReadingSpellCheck. Must use make sure no duplicate word
                Dictionary<string, ReadingPanelSpellCheck> wordSuggestionDict = new Dictionary<string, ReadingPanelSpellCheck>();

                for (int i = 0; i < errorcount; i++)
                {
                    TAG_BAD_SPL badSPLInfo = new TAG_BAD_SPL();
                    // Copies the native record into a managed struct, so the buffer can be freed
                    // later without affecting the values read here.
                    badSPLInfo = (TAG_BAD_SPL)Marshal.PtrToStructure(tagBST[i], typeof(TAG_BAD_SPL));

                    // A word reported more than once gets a single highlighting pass and a single
                    // dialog entry.
                    if (!wordSuggestionDict.ContainsKey(badSPLInfo.m_szBadWord))
                    {
                        // Highlighting searches the full box text, not only the selection that was
                        // checked.
                        int startIndex = rt.Text.IndexOf(badSPLInfo.m_szBadWord);

                        int lastIndex = rt.Text.LastIndexOf(badSPLInfo.m_szBadWord);
                        int rtTextLength = rt.Text.Length;
                        // Walks every occurrence from first to last. For "teh cat teh" and bad
                        // word "teh": start 0, last 8; Find from 0 colors 0..3, start becomes 1,
                        // IndexOf jumps to 8, Find from 8 colors it, start becomes 9, IndexOf
                        // returns -1 and the loop breaks.
                        while (startIndex <= lastIndex)
                        {
                            // WholeWord makes Find skip hits inside longer words; the red color
                            // applies to whatever Find left selected.
                            rt.Find(badSPLInfo.m_szBadWord, startIndex, rtTextLength, RichTextBoxFinds.WholeWord);
                            rt.SelectionColor = Color.Red;
                            startIndex++;
                            startIndex = rt.Text.IndexOf(badSPLInfo.m_szBadWord, startIndex);
                            if (startIndex == -1)
                                break;
                        }

                        ReadingPanelSpellCheck item = new ReadingPanelSpellCheck();
                        item.word = badSPLInfo.m_szBadWord;
                        item.suggestWords = new List<string>();
                        // The record holds up to eight suggestion fields; only non-empty ones are
                        // kept, in field order 1 to 8.
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions1))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions1);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions2))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions2);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions3))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions3);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions4))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions4);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions5))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions5);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions6))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions6);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions7))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions7);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions8))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions8);
                        wordSuggestionDict.Add(badSPLInfo.m_szBadWord, item);

                    }
                }
                // The dialog opens only when errors were found; the caller's ReplaceWord callback
                // is passed to it to apply the user's choices.
                if (errorcount > 0)
                {
                    SpellCheck rfs = new SpellCheck(wordSuggestionDict.Values.ToList());
                    rfs.ReplaceWord = ReplaceWord;
                    rfs.ShowDialog();
                }
                for (int i = 0; i < 64; i++)
                {
                    Marshal.FreeHGlobal(tagBST[i]);
                }
                // The completion message is shown whether or not any errors were found.
                if (showMsg == true)
                {
                    var cm = new frmDialog(Functions.GetString("resDoneSpellChk"), "", false, false, false, "OK", "", "");
                    cm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user instead of being rethrown, so callers never
                // see failures from here.
                System.Windows.Forms.MessageBox.Show("Error in CheckSpelling:" + ex.Message);
            }
        }


        /// <summary>
        /// Returns HTML for display: text with no errors is returned simply HTML-encoded, otherwise
        /// each flagged word not in ignorelist is wrapped in a clickable span.
        /// </summary>
        public static string highlightSpellingCheck(string strTextTobeSpellChecked, List<string> ignorelist)
        {
            try
            {
                var spellCheckHtml = new StringBuilder();
                var tagBST = new IntPtr[64];
                for (int i = 0; i < 64; i++)
                {
                    tagBST[i] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAG_BAD_SPL)));
                }

                // Replaces CRLF, lone CR and lone LF with spaces, then strips commas so "word,"
                // reaches the checker as "word". When errors exist, the returned HTML is built
                // from this cleaned text, so it lacks the original commas and line breaks.
                string words = Regex.Replace(strTextTobeSpellChecked, @"\r\n?|\n", " ");
                words = words.Replace(",", "");
                int errorcount = ExternFunctions.pqr_CheckSpelling(settings.Hhandle.GetHandle, words, 64, tagBST);

               
                var errorWordList = new List<SpellCheckWord>();


                if (errorcount > 0)
                {
                  // Splitting on single spaces keeps empty tokens for repeated spaces, so the join
                  // below restores the same spacing.
                  foreach(var str in words.Split(' ').ToList())
                    {
                        SpellCheckWord scw = new SpellCheckWord(str);
                        errorWordList.Add(scw);
                    }
                }
                else
                {
                    // With no errors the original text, commas and line breaks included, is
                    // encoded unchanged.
                    spellCheckHtml.Append(WebUtility.HtmlEncode(strTextTobeSpellChecked));
                }

                for (int i = 0; i < errorcount; i++)
                {
                    TAG_BAD_SPL badSPLInfo = new TAG_BAD_SPL();
                    badSPLInfo = (TAG_BAD_SPL)Marshal.PtrToStructure(tagBST[i], typeof(TAG_BAD_SPL));
                    // Words in ignorelist stay plain even though the checker flagged them.
                    if (!ignorelist.Contains(badSPLInfo.m_szBadWord))
                    {
                        //found error
                        foreach (var sbs in errorWordList)
                        {
                            // Prefix match: a token such as "teh." is marked for bad word "teh",
                            // and so is any longer token that begins with it.
                            if (sbs.originalWord.StartsWith(badSPLInfo.m_szBadWord))
                            {
                                sbs.setHtmlWord(badSPLInfo.m_szBadWord);
                            }
                        }
                    }
                }


                if (errorcount > 0)
                {
                    // Rejoins all tokens, marked or not, in their original order.
                    spellCheckHtml.Append(string.Join(" ", errorWordList.Select(scw => scw.htmlWord)));
                }

                for (int i = 0; i < 64; i++)
                {
                    Marshal.FreeHGlobal(tagBST[i]);
                }

                return spellCheckHtml.ToString();
            }
            catch (Exception)
            {
                // On failure the caller still gets displayable text, just without highlighting.
                return WebUtility.HtmlEncode(strTextTobeSpellChecked);
            }
        }

        /// <summary>
        /// Same dialog flow as CheckSpelling, but for a plain string with no highlighting and no
        /// newline replacement; the dialog is owned by the given window and needRecover is set to
        /// false.
        /// </summary>
        public static void SRICheckSpelling(string strTextTobeSpellChecked, Action<string, string> ReplaceWord, System.Windows.Window ownerWindow)
        {
            try
            {
                var tagBST = new IntPtr[64];
                for (int i = 0; i < 64; i++)
                {
                    tagBST[i] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAG_BAD_SPL)));
                }

                int errorcount = ExternFunctions.pqr_CheckSpelling(settings.Hhandle.GetHandle, strTextTobeSpellChecked, 64, tagBST);

                // Create Dictionary of ReadingSpellCheck. Must use make sure no duplicate word
                Dictionary<string, ReadingPanelSpellCheck> wordSuggestionDict = new Dictionary<string, ReadingPanelSpellCheck>();

                // Records are read and deduplicated exactly as in CheckSpelling, so each bad word
                // appears once in the dialog.
                for (int i = 0; i < errorcount; i++)
                {
                    TAG_BAD_SPL badSPLInfo = new TAG_BAD_SPL();
                    badSPLInfo = (TAG_BAD_SPL)Marshal.PtrToStructure(tagBST[i], typeof(TAG_BAD_SPL));

                    if (!wordSuggestionDict.ContainsKey(badSPLInfo.m_szBadWord))
                    {

                        ReadingPanelSpellCheck item = new ReadingPanelSpellCheck();
                        item.word = badSPLInfo.m_szBadWord;
                        item.suggestWords = new List<string>();
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions1))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions1);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions2))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions2);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions3))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions3);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions4))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions4);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions5))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions5);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions6))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions6);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions7))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions7);
                        if (!string.IsNullOrEmpty(badSPLInfo.m_szSuggestions8))
                            item.suggestWords.Add(badSPLInfo.m_szSuggestions8);
                        wordSuggestionDict.Add(badSPLInfo.m_szBadWord, item);
                    }
                }
                if (errorcount > 0)
                {
                    SpellCheck rfs = new SpellCheck(wordSuggestionDict.Values.ToList());
                    rfs.ReplaceWord = ReplaceWord;
                    rfs.needRecover = false;
                    rfs.Owner = ownerWindow;
                    rfs.ShowDialog();
                }
                for (int i = 0; i < 64; i++)
                {
                    Marshal.FreeHGlobal(tagBST[i]);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error in CheckSpelling:" + ex.Message);
            }
        }
        /// <summary>
        /// Holds one space-separated token and the HTML that will stand for it in the output.
        /// </summary>
        private class SpellCheckWord
        {
            public string originalWord;
            public string htmlWord;
            public SpellCheckWord(string sori)
            {
                this.originalWord = sori;
                // Defaults to the encoded token so unflagged words appear as literal text in the
                // HTML.
                this.htmlWord = WebUtility.HtmlEncode(sori);
            }
            public void setHtmlWord(string srep)
            {
                // The click handler receives the bad word, JavaScript-escaped and then
                // HTML-encoded for the attribute, while the span shows the whole original token;
                // "teh." displays "teh." but passes "teh".
                this.htmlWord = "<span style='background-color:#FFE47A; cursor:hand' onclick=\"Spell_Check('" + WebUtility.HtmlEncode(JsStringEscape(srep)) + "'); return false\" >" + WebUtility.HtmlEncode(this.originalWord) + "</span>";
            }
            private static string JsStringEscape(string s)
            {
                var sb = new StringBuilder();
                foreach (char c in s ?? string.Empty)
                {
                    if (char.IsLetterOrDigit(c))
                        sb.Append(c);
                    else
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                return sb.ToString();
            }
           
        }
    }
}
