/*
 * Turns the coronary tree marks or the vascular diagram of a report into JPG files in the work
 * folder, and uploads them to the study. Call Init first: it reads the mark sections from the INI
 * into marks, and GenerateJPGFiles draws one image per section from them. GenerateVascularJPGFiles
 * draws from the diagram and its description instead. Both generate methods empty jpgFilePaths
 * first, so only the files of the last call are handed to Save. Save uploads those files, deletes
 * them and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace SRExchange
{
    /// <summary>
    /// Coronary tree (INI sections Coronary_Tree_Pre/Post) and vascular diagram (MarkImage) of a
    /// report: reads the marks, makes a JPG of each in the work folder and uploads them to the
    /// study as an image object. The drawing is plain: the diagram (when there is one) with the
    /// marks listed as text.
    /// </summary>
    public class CorTree
    {
        /// <summary>
        /// The INI sections Init reads; each name is also the JPG file name and, with underscores
        /// as spaces, the image title, e.g. "Coronary Tree Pre" in Coronary_Tree_Pre.JPG.
        /// </summary>
        internal static readonly string[] treeSections = { "Coronary_Tree_Pre", "Coronary_Tree_Post" };

        private SrExchange srExchange;

        /// <summary>
        /// Section name to its key/value pairs, in the order GetKeys returns them; a section
        /// missing from the INI gets no entry.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<string, string>>> marks;

        /// <summary>
        /// Files written by the last generate call; Save uploads, deletes and clears them.
        /// </summary>
        private List<string> jpgFilePaths;

        public CorTree(SrExchange srExchange_in)
        {
            srExchange = srExchange_in;
            marks = new Dictionary<string, List<KeyValuePair<string, string>>>();
            jpgFilePaths = new List<string>();
        }

        /// <summary>
        /// A mark image names a vascular diagram when the file is found, as given or beside the
        /// program.
        /// </summary>
        public static bool VascularDiagramExist(string markImage)
        {
            return DiagramPath(markImage) != null;
        }

        private static string DiagramPath(string markImage)
        {
            if (string.IsNullOrEmpty(markImage))
                return null;
            if (File.Exists(markImage))
                return markImage;
            // A relative name not found from the current directory is tried beside the program.
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, markImage);
            return File.Exists(local) ? local : null;
        }

        public void Init()
        {
            marks.Clear();
            jpgFilePaths.Clear();
            // With no INI, or coronary tree turned off, marks stays empty, so GenerateJPGFiles
            // writes nothing.
            if (srExchange.iniFile == null || !srExchange.coronaryTree)
                return;
            foreach (string sec in treeSections)
            {
                if (!srExchange.iniFile.GetSections().Contains(sec, StringComparer.CurrentCultureIgnoreCase))
                    continue;
                marks[sec] = srExchange.iniFile.GetKeys(sec)
                    .Select(k => new KeyValuePair<string, string>(k, srExchange.iniFile.GetValue(k, sec))).ToList();
            }
        }

        public void GenerateJPGFiles()
        {
            jpgFilePaths.Clear();
            // A section with no keys gets no image.
            foreach (var sec in marks.Where(m => m.Value.Count > 0))
            {
                WriteJPG(null, sec.Key.Replace('_', ' '), sec.Value.Select(kv => kv.Key + ": " + kv.Value), sec.Key + ".JPG");
            }
        }

        /// <summary>
        /// The vascular diagram with its description; an existing JPG is kept unless overwrite.
        /// </summary>
        public void GenerateVascularJPGFiles(bool overwrite)
        {
            jpgFilePaths.Clear();
            string diagram = DiagramPath(srExchange.MarkImage);
            if (diagram == null)
                return;
            string target = Path.Combine(srExchange.workFolder, "Vascular_Diagram.JPG");
            // An existing file is kept as it is but still added, so Save uploads it.
            if (!overwrite && File.Exists(target))
            {
                jpgFilePaths.Add(target);
                return;
            }
            string desc = srExchange.MarkDescription;
            // Each '|' starts a new text line; "a|b" gives two lines under the diagram.
            WriteJPG(diagram, null, string.IsNullOrEmpty(desc) ? new string[0] : desc.Split('|'), "Vascular_Diagram.JPG");
        }

        private void WriteJPG(string diagram, string title, IEnumerable<string> lines, string fileName)
        {
            List<string> text = new List<string>();
            if (title != null)
                text.Add(title);
            text.AddRange(lines);
            using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
            using (Image back = diagram != null ? Image.FromFile(diagram) : null)
            {
                // The image is at least 400 px wide and 20 px taller per text line plus 10; e.g. a
                // 300x200 diagram with 3 lines gives 400x270.
                int w = Math.Max(back != null ? back.Width : 0, 400);
                int h = (back != null ? back.Height : 0) + 20 * text.Count + 10;
                using (Bitmap bmp = new Bitmap(w, h))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // Text begins 5 px from the top, or 5 px below the diagram, which is drawn at
                    // the top left.
                    int y = 5;
                    if (back != null)
                    {
                        g.DrawImage(back, 0, 0, back.Width, back.Height);
                        y += back.Height;
                    }
                    foreach (string line in text)
                    {
                        g.DrawString(line, font, Brushes.Black, 5, y);
                        y += 20;
                    }
                    string path = Path.Combine(srExchange.workFolder, fileName);
                    bmp.Save(path, ImageFormat.Jpeg);
                    jpgFilePaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Uploads the generated JPGs to the study (when asked and connected) and removes them.
        /// </summary>
        public void Save(bool upload)
        {
            string[] files = jpgFilePaths.Where(File.Exists).ToArray();
            if (files.Length == 0)
                return;
            // Without an upload request or a valid handle, the files are deleted without
            // uploading.
            if (upload && srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC))
            {
                // The size of the first file is sent for every file in the upload.
                int w = 0, h = 0;
                using (Image img = Image.FromFile(files[0]))
                {
                    w = img.Width;
                    h = img.Height;
                }
                // The study date as an eight-digit year-month-day integer.
                int studyDate = Convert.ToInt32(srExchange.studyDate.ToString("yyyyMMdd"));
                // On a negative result Save returns before deleting, so the files and the list
                // remain for another call.
                if (srPicomQRC.pqr_UploadJpegsAsImageObject(srExchange.handlerQRC, srExchange.owner, studyDate,
                    srExchange.studyUID, 0, srExchange.vascular ? "Vascular Diagram" : "Coronary Tree", w, h, files.Length, files) < 0)
                    return;
            }
            foreach (string f in files)
                File.Delete(f);
            jpgFilePaths.Clear();
        }
    }
}
