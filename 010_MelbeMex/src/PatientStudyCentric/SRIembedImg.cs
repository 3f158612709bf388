/*
 * Models the images and report files for a study's report. SRIembedImg is a bindable view-model
 * for one image file: it loads a decoded, frozen preview of the file, or a shared "Image Not
 * Found" placeholder when the file is missing, and it will not stay selected while its file is
 * absent. SRIimage describes one report image, turning its type string into an ImageType and
 * holding an ImageToRptSection that setSection changes in place. SRIfuncs finds the newest and the
 * newest signed report .ini among a study's addition objects, and expands grid record rows
 * recursively.
 */
#region Using Directive
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using MelbeMex.AppClass;
using SyroTec.Utils;
#endregion





namespace MelbeMex.PatientStudyCentric
{
  public sealed class SRIembedImg : SyroTec.Common.BaseViewModel
  {
    private bool _selected;
    private string _name;
    private string _FileName;
    private string _FilePath;
    private BitmapSource _bmpImage;

    public ObservableCollection<string> ImageLabels { get; internal set; }

    public bool AdHocNeedsUpload;
    public bool isScreenCapture;
    public int sortIndex;
    public string originalType;

    public SRIembedImg(string file) {
      _FilePath = file;
      if (!File.Exists(_FilePath)) {
        return;
      }
    }

    /// <summary>
    /// Builds the title choices, with an empty entry first. It reads the "Add File Titles" section
    /// of PCLayout.ini and keeps lines that are non-empty and contain '='. Each kept line is
    /// trimmed, stripped of NUL characters and loses its last character, so "Apical 4=" becomes
    /// "Apical 4". The '=' always survives the trim, so each line has at least one character and
    /// Substring cannot fail.
    /// </summary>
    internal static ObservableCollection<string> GetTitles() {
      ObservableCollection<string> outString = new ObservableCollection<string>();
      outString.Add(string.Empty);

      string path = SyroTec.Settings.settings.INIPath + "PCLayout.ini";
      var addFileTitles = SyroTec.Utils.ReadWriteINIfile.ReadSection("Add File Titles", path).Where(str => str != "" && str.Contains("=")).Select(str => str.Trim().Replace("\0", ""));
      foreach (var title in addFileTitles) {
        outString.Add(title.Substring(0,title.Length-1));
      }
      return outString;
    }

    /// <summary>
    /// A shared placeholder that NotFoundImage builds on first use and then returns to every
    /// instance.
    /// </summary>
    static BitmapImage bmpNotFound;

    public bool selected {
      get { return _selected; }
      set {
        if (_selected != value) {
          // A missing file forces false, whatever value is requested. The notification is still
          // raised, so a bound control that was just ticked reads false again.
          if (!File.Exists(_FilePath)) {
            _selected = false;
          }
          else {
            _selected = value;
          }
          OnPropertyChanged("selected");
        }
      }
    }

    public bool Sectional {
      get {
        return originalType == "sectional";
      }
    }

    public string name {
      get { return _name; }
      set {
        if (_name != value) {
          _name = value;
          OnPropertyChanged("name");
        }
      }
    }


    public string FileName {
      get { return _FileName; }
      set {
        if (_FileName != value) {
          _FileName = value;
          OnPropertyChanged("FileName");
        }
      }
    }


    public string FilePath {
      get { return _FilePath; }
      set {
        if (_FilePath != value) {
          _FilePath = value;
          OnPropertyChanged("FilePath");
        }
      }
    }

    public BitmapSource bmpImage {
      get { return _bmpImage; }
      set {
        if (_bmpImage != value) {
          _bmpImage = value;
          OnPropertyChanged("bmpImage");
        }
      }
    }

    public float widthHeightRatio { get; set; }

    /// <summary>
    /// Returns the shared placeholder if the file is missing and null if decoding throws. In both
    /// of those cases widthHeightRatio keeps its old value.
    /// </summary>
    public BitmapImage LoadBrowsedImage() {
      if (!File.Exists(FilePath)) {
        return NotFoundImage();
      }

      BitmapImage bitmap = new BitmapImage();
      try {
        bitmap.BeginInit();
        // Only the width is set, so WPF scales the height to keep the aspect ratio. A 1280x960
        // file decodes to 640x480.
        bitmap.DecodePixelWidth = 640;
        // OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
        // Freeze then lets other threads use the bitmap.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.UriSource = new Uri(FilePath, UriKind.RelativeOrAbsolute);
        bitmap.EndInit();
        bitmap.Freeze();
        // The ratio comes from the decoded pixels. For 640x480 it is 640/480 = 1.333. A zero
        // height gives 0 instead of dividing by zero.
        widthHeightRatio = bitmap.PixelHeight == 0 ? 0 : (float)bitmap.PixelWidth / (float)bitmap.PixelHeight;
      }
      catch (Exception) {
        return null;
      }
      return bitmap;
    }

    private BitmapImage NotFoundImage() {

      if (bmpNotFound != null) {
        return bmpNotFound;
      }
      byte[] pixel = new byte[20000];
      // The 20000-byte buffer is exactly 100 rows times the 200-byte stride.
      BitmapSource bmps = BitmapSource.Create(100, 100, 96, 96, PixelFormats.BlackWhite, null, pixel, 200);
      DrawingVisual drawingvisual = new DrawingVisual();
      using (DrawingContext drawingcontext = drawingvisual.RenderOpen()) {
        drawingcontext.DrawImage(bmps, new Rect(0, 0, 300, 300));
        // The opaque rectangle covers the 300x300 area that the bitmap was stretched over, so the
        // visible result is an AntiqueWhite square with black text on it.
        drawingcontext.DrawRectangle(Brushes.AntiqueWhite, null, new Rect(0, 0, 300, 300));
        drawingcontext.DrawText(new FormattedText("Image Not Found", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
          new Typeface("Segoe UI"), 32, Brushes.Black), new System.Windows.Point(15, 100));
      }
      DrawingImage drawingimage = new DrawingImage(drawingvisual.Drawing);
      // The render target takes its size from the drawing's bounds, which the 300x300 rectangles
      // set.
      RenderTargetBitmap renderTargetBitmap =
      new RenderTargetBitmap((int)drawingvisual.Drawing.Bounds.Right, (int)drawingvisual.Drawing.Bounds.Bottom, 96d, 96d, PixelFormats.Pbgra32);
      renderTargetBitmap.Render(drawingvisual);

      using (MemoryStream memoryStream = new MemoryStream()) {
        PngBitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
        encoder.Save(memoryStream);

        bmpNotFound = new BitmapImage();
        bmpNotFound.BeginInit();
        // With OnLoad caching, EndInit decodes the whole PNG from the stream. The image therefore
        // stays usable after the using block disposes the stream.
        bmpNotFound.StreamSource = memoryStream;
        bmpNotFound.CacheOption = BitmapCacheOption.OnLoad;

        bmpNotFound.EndInit();
        bmpNotFound.Freeze();
      }
      return bmpNotFound;
    }

  }

  public class SRIfuncs {
    /// <summary>
    /// A null studyFiles gives an SRIrptFileName with no fields set. Otherwise currentIni is always
    /// set and falls back to "33300000".
    /// </summary>
    public static SRIrptFileName GetCurrentStudySRIReport(SyroTec.Utils.StudyFiles studyFiles) {

      SRIrptFileName rptFile = new SRIrptFileName();

      if (studyFiles == null) {
        return rptFile;
      }

      List<SRIpobObj> fileList = new List<SRIpobObj>();
      foreach (var p in studyFiles.pifObj.Where(p => p.Header.dwObjectType == (uint)SyroTec.Common.Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT)) {
        var h = p.Header;

        foreach (var entry in p.Entries) {
          var fn = entry.szFileName;
          // Names are cut at the first NUL and lowercased before matching, so "3330001.INI\0junk"
          // matches as "3330001.ini".
          fn = fn.Split('\0')[0].ToLower();
          if (fn.Contains(".ini") && fn.StartsWith("3330")) {
            SRIpobObj pob = new SRIpobObj();
            pob.szSignedAccountID = h.szSignedAccountID;
            pob.szSignedTimeStamp = h.szSignedTimeStamp.Split('\n')[0];
            pob.szSignedBy = h.szSignedBy;

            // The name starts with digits, so ".ini" is found at index 4 or later. ini is
            // therefore always set for a kept entry.
            int idx = fn.IndexOf(".ini");
            if (idx > 0) {
              pob.ini = fn.Substring(0, idx);
            }
            fileList.Add(pob);
          }
        }
      }

      // The names are compared as strings, not numbers. "33300002" ranks above "33300001", so the
      // last one listed is taken as current.
      var fileFirst = fileList.OrderByDescending(x => x.ini).FirstOrDefault();
      if (fileFirst != null) {
        rptFile.currentIni = fileFirst.ini;
      }

      if (string.IsNullOrEmpty(rptFile.currentIni)) {
        rptFile.currentIni = "33300000";
      }

      // Only entries with all three signature fields set count as signed. The result is a deferred
      // query over the local fileList, and it is stored as it is.
      var collectionOfSignedSRI = fileList.Where(x => !string.IsNullOrEmpty(x.szSignedAccountID) && !string.IsNullOrEmpty(x.szSignedBy) && !string.IsNullOrEmpty(x.szSignedTimeStamp)).OrderByDescending(x => x.ini);
      var latestSignedIni = collectionOfSignedSRI.FirstOrDefault();
      if(collectionOfSignedSRI != null && latestSignedIni != null) {
        rptFile.lastSignedIni = latestSignedIni.ini == null ? "" : latestSignedIni.ini;
        rptFile.collectionOfSignedSRI = collectionOfSignedSRI;
      }

      return rptFile;

    }

    /// <summary>
    /// Sets IsExpanded on every record in vc. It recurses only while ilevel is 2 or less. A call
    /// with ilevel 0 therefore sets records at depths 0, 1, 2 and 3 and never visits children below
    /// depth 3.
    /// </summary>
    public static void AutoExpandAllChildRows(Infragistics.Windows.DataPresenter.ViewableRecordCollection vc, bool expand, int ilevel) {
      foreach (Infragistics.Windows.DataPresenter.Record rr in vc) {
        rr.IsExpanded = expand;

        if (rr.HasChildren && ilevel <= 2) {
          AutoExpandAllChildRows(rr.ViewableChildRecords, expand, ilevel + 1);
        }
      }
    }
  }

  public sealed class SRIimage {
    public string path { get; set; }
    public string label { get; set; }
    public int counter { get; set; }

    private string myTypeInternal;
    public string type {
      get {
        return myTypeInternal;
      }

      // Sets the myImageType field, not the imageType property, and the Is* checks read that
      // field. Values starting with "wallMo" or "perfu" match by prefix. All other values must
      // match a listed name exactly, or the setter throws, after myTypeInternal has already been
      // stored. No string maps to ImageType.screenshot. A null value throws when StartsWith is
      // called.
      set {
        myTypeInternal = value;

        if (value.StartsWith("wallMo")) {
          myImageType = ImageType.wallmotion;
        }
        else if (value.StartsWith("perfu")) {
          myImageType = ImageType.perfusion;
        }
        else {
          switch (value) {
            case "OB": myImageType = ImageType.ob; break;
            case "embeded": myImageType = ImageType.embedded; break;
            case "chart": myImageType = ImageType.chart; break;
            case "vascular": myImageType = ImageType.vascular; break;
            case "vascularPre": myImageType = ImageType.vascularPre; break;
            case "vascularPost": myImageType = ImageType.vascularPost; break;
            case "cortreePre": myImageType = ImageType.cortreePre; break;
            case "cortreePost": myImageType = ImageType.cortreePost; break;
            case "sectional": myImageType = ImageType.sectional; break;
            case "unknown": myImageType = ImageType.unknown; break;
            default: throw new Exception("unknown image type");
          }
        }
      }
    }

    public ImageType imageType { get; set; }
    public string OBtype { get; set; }
    public bool selected;
    public enum ImageType {
      unknown, chart, ob, embedded, screenshot,
      wallmotion, cortreePre, cortreePost, vascularPost, vascularPre, vascular, perfusion, sectional
    }

    public int sortIndex;
    public ImageType myImageType;
    public bool adHocNeedsUpload;
    public bool isScreenShotImage;
    public ImageToRptSection myImageSectionMapping;
    public string imgHTMLTag;

    public float widthHeightRatio { get; set; }
    public string originalType;
    public string sectionID;

    /// <summary>
    /// New images start selected, in section 0 with an empty menu string and the column count from
    /// settings.
    /// </summary>
    public SRIimage() {
      selected = true;
      myImageSectionMapping = new ImageToRptSection(0, "", SyroTec.Settings.settings.EmbeddedImagesColumns);
    }

    public bool IsOB() {
      return myImageType == ImageType.ob;
    }

    public bool IsEmbedded() {
      return myImageType == ImageType.embedded;
    }

    public bool IsSectional() {
      return myImageType == ImageType.sectional;
    }

    public bool IsPerfusion() {
      return myImageType == ImageType.perfusion;
    }

    public bool IsChart() {
      return myImageType == ImageType.chart;
    }

    /// <summary>
    /// Changes the existing mapping in place, so any caller that holds the returned object sees
    /// later changes. A new mapping is created only if the field was set to null.
    /// </summary>
    public ImageToRptSection setSection(int id, string menuString, int cols) {
      if (myImageSectionMapping == null) {
        myImageSectionMapping = new ImageToRptSection(id, menuString, cols);
      }
      else {
        myImageSectionMapping.sectionID = id;
        myImageSectionMapping.sectionMenuString = menuString;
        myImageSectionMapping.columnsPerRow = cols;
      }
      return myImageSectionMapping;
    }
  }
  public class ImageToRptSection {
    public string sectionMenuString;
    public int sectionID;
    public int columnsPerRow;
    public ImageToRptSection(int sectionid, string sectionMenu, int cols) {
      sectionID = sectionid;
      sectionMenuString = sectionMenu;
      columnsPerRow = cols;
    }
  }
}
