/*
 * Holds the images embedded in a finding section and round-trips them through an INI section named
 * "SNIPPETS_" plus the menu string. ParseFindingsImages fills the image list and the
 * images-per-row count from that section. AddEmbeddedImages and ClearImages edit the list and mark
 * the exchange dirty, and DerivedSave rewrites the section from the list. HasImages treats a null
 * list and an empty list alike, and the other members rely on it before touching the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SRExchange
{
    public class RptFindingSection : RptSection
    {
        public override string isInitialVisible
        {
            get
            {
                if (srExch != null && srExch.designerMode)
                {
                    if (srExch.IsOBFetalMode())
                    {
                        if (String.IsNullOrEmpty(menuString))
                        {
                            return base.isInitialVisible;
                        }
                        var rptmenuString = menuString.ToLower();
                        if (rptmenuString.Equals("fetus d"))
                        {
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("fetus d"))
                        {   // Fetus D1/D2/D3
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("biometry d"))
                        {
                            return "no";
                        }
                    }
                }
                return base.isInitialVisible;
            }
            internal set
            {
                base.isInitialVisible = value;
            }
        }

        public RptFindingSection(SrExchange srx)
            : base(srx)
        {
            imagesForUpload = new List<String>();
        }

        public RptFindingSection(SrExchange srx, string sectionIn, bool opt, bool selected_in, string entryValue) : base(srx, SectType.finding, sectionIn, opt)
        {
            selected = selected_in;
            imagesForUpload = new List<String>();
            if (!string.IsNullOrEmpty(entryValue))
            {
                var chopped = entryValue.Split('|');
                if (chopped.Count() > 4)
                {
                    CheckForLinkedSections(chopped);
                }
            }
        }

        /// <summary>
        /// The section is cleared and removed before anything is written, so a finding with no
        /// images leaves no SNIPPETS section behind. For example, menu "Left Kidney" maps to
        /// "SNIPPETS_Left_Kidney".
        /// </summary>
        public override void DerivedSave()
        {
            // Save Finding Images
            var sectSaved = "SNIPPETS_" + menuString.Replace(" ", "_");
            srExchange.iniFile.CleanSection(sectSaved);
            srExchange.iniFile.RemoveSection(sectSaved);

            if (HasImages())
            {
                srExchange.iniFile.AddSection(sectSaved);
                srExchange.iniFile.WriteValue("Section", sectSaved, menuString);
                srExchange.iniFile.WriteValue("ImagesPerRow", sectSaved, embeddedImagesColumns.ToString());
                var imgIdx = 0;
                var addedImg = new List<string>();
                // A duplicate file name is skipped only when the key is already a bare file name.
                // Keys that carry a directory are always written, reduced to their file name.
                foreach (var img in embeddedImages)
                {
                    var shortKey = System.IO.Path.GetFileName(img.Key);
                    if (!addedImg.Contains(shortKey) || !img.Key.Equals(shortKey))
                    {
                        addedImg.Add(shortKey);
                        var imgStr = shortKey;
                        // The stored value is appended after the short name only when it contains
                        // a '|'. Otherwise just the file name is written.
                        if (img.Value.Contains("|"))
                        {
                            imgStr = shortKey + '|' + img.Value;
                        }
                        // Keys are numbered from Image00 with two digits and count only the images
                        // actually written, so skipped duplicates leave no gaps.
                        srExchange.iniFile.WriteValue("Image" + string.Format("{0:D2}", imgIdx++), sectSaved, imgStr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so callers see later additions and clears.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetImagePaths()
        {
            return embeddedImages;
        }

        /// <summary>
        /// Creates the list on first use and marks the exchange dirty even when newImages is empty.
        /// </summary>
        public void AddEmbeddedImages(List<KeyValuePair<string, string>> newImages)
        {
            if (embeddedImages == null)
            {
                embeddedImages = new List<KeyValuePair<string, string>>();
            }
            srExch.SetDirty();
            embeddedImages.AddRange(newImages);
        }
        /// <summary>
        /// The dirty flag is set only when there was something to clear.
        /// </summary>
        public void ClearImages()
        {
            if (HasImages())
            {
                srExch.SetDirty();
                embeddedImages.Clear();
            }
        }
        /// <summary>
        /// Compares whole keys ignoring case. Any exception during the scan is swallowed and
        /// reported as not found.
        /// </summary>
        public bool InEmbeddedImage(string filename)
        {
            try
            {
                if (HasImages())
                {
                    return embeddedImages.Any(kv => kv.Key.Equals(filename, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch
            {
            }
            return false;
        }
        public override bool HasImages()
        {
            return embeddedImages != null && embeddedImages.Count > 0;
        }

        public void ParseFindingsImages()
        {
            // Spaces become underscores, as in DerivedSave.
            var sectKey = "SNIPPETS_" + menuString.Replace(" ", "_");
            // If the section is absent, the current image list is left untouched.
            if (srExchange.iniFile.HasKey(sectKey))
            {
                embeddedImages = new List<KeyValuePair<string, string>>();
                // At most twenty keys, Image00 to Image19, are read, and the first missing or
                // empty one ends the scan. Each value is parsed by AssignEmbedImgTags into the new
                // list.
                for (var imgIdx = 0; imgIdx < 20; imgIdx++)
                {
                    var imgData = srExchange.iniFile.GetValue(string.Format("Image{0:D2}", imgIdx), sectKey);
                    if (string.IsNullOrEmpty(imgData))
                    {
                        break;
                    }
                    srExchange.AssignEmbedImgTags(imgData, embeddedImages);
                }

                // A missing or non-numeric ImagesPerRow falls back to one image per row.
                if (!Int32.TryParse(srExchange.iniFile.GetValue("ImagesPerRow", sectKey), out embeddedImagesColumns))
                {
                    embeddedImagesColumns = 1;
                }
            }
        }
    }
}
