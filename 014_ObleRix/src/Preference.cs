/*
 * Copies a template's preference values once, in the constructor, into flat properties that the
 * dialogs bind to. The values come from the SrExchange's settings objects and from keys of the
 * [General] section of its INI file. An INI flag counts as on only when its value is "1" (see
 * IsOn). The properties are plain auto-properties that raise no change notice, so callers use
 * touch after changing a value or a list in place. Clone gives a shallow copy, so the copy and the
 * original share their two lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// The template's preferences as the preference dialogs show them, read from the template
    /// (the exchange and its [General] section). prefReport.WritePreference and the OB dialog
    /// write them back.
    /// </summary>
    public class Preference : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Raised only from touch, never from the property setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each value is read once here; later changes to srX do not show until a new Preference is
        /// built.
        /// </summary>
        public Preference(SrExchange srX)
        {
            BorderlessTable = srX.PPSettings.borderlessTable;
            CalculateBSA = srX.prefCalculateBSA;
            EFWAnathDI = srX.OB_EFW_Anath_DI;
            EFWAnathMC = srX.OB_EFW_Anath_MC;
            EFWWilliams = srX.OBWilliamsEFW;
            // EFWHadlock is the negation of EFWWilliams, so on load exactly one of the two is
            // true. EFWAnathDI and EFWAnathMC are read separately and are not tied to them.
            EFWHadlock = !srX.OBWilliamsEFW;
            EZFindings = srX.SSettings.EZFindings;
            EZIndications = srX.SSettings.EZIndications;
            EditOrder = IsOn(srX, "EditOrder");
            EnableCopyPriors = srX.SSettings.CopyPriors;
            // Comparing with true gives false for a null value as well as for false; the same
            // holds for EnableOBChart below.
            EnableOBCalc = srX.enableOBCalculation == true;
            EnableOBChart = srX.enableOBGraph == true;
            ExpandFindings = srX.SSettings.AutoExpandFindingsGlobal;
            ExpandToDo = srX.prefExpandToDo;
            Exportable = srX.SSettings.ExportableTemplate;
            FontSize = srX.measurementTableFontSize;
            FooterStyle = srX.footer;
            FullLineBreaks = srX.PPSettings.fullLineBreaks;
            GroupMeasure = srX.SPSettings.groupMeasurements;
            // HeaderStyle becomes the text "3" when Header3 is set and an empty string otherwise.
            HeaderStyle = srX.PPSettings.Header3 ? "3" : string.Empty;
            HeaderlessTable = srX.PPSettings.headerlessTable;
            HideMeasurement = srX.hideMeasurementTable;
            Institution = srX.institution;
            InstitutionAddr1 = srX.headerLine1;
            InstitutionAddr2 = srX.headerLine2;
            InstitutionAddr3 = srX.headerLine3;
            // MGCompact and MGPrint read the MultiLevelCompact and MultiLevelGroupPrint keys, so
            // the property names differ from the INI key names.
            MGCompact = IsOn(srX, "MultiLevelCompact");
            MGPrint = IsOn(srX, "MultiLevelGroupPrint");
            // True only when no end header rows are showable: a count of 0 gives true, and a count
            // of 2 gives false.
            NoTableEndHeader = srX.PPSettings.showableEndHeaderRows == 0;
            NormalRangeText = srX.normalRangeText;
            // NormalToken keeps the raw text of the General key, unlike the flags that are read
            // through IsOn.
            NormalToken = srX.iniFile.GetValue("NormalToken", "General");
            ParagraphConclusions = srX.PPSettings.ParagraphConclusions;
            PatientLocation = srX.patientLocation;
            Plurality = srX.plurality;
            ReportName = srX.title;
            RequiredFindings = srX.SSettings.reqFNDG;
            RequiredMeasurement = srX.SSettings.reqMSMT;
            SectionalView = srX.SPSettings.sectionalView;
            ShowHeightWeightBSA = srX.PPSettings.headerIncludesHWBSA;
            ShowPrefBtn = srX.SSettings.showPreferences;
            StudyHeaderExclude = srX.studyHeaderExclude;
            StyleSheet = srX.styleSheet;
            embedImages = srX.PPSettings.embedImages;
            findingsectioncopy = IsOn(srX, "findingsectioncopy");
            flatFNDG = srX.PPSettings.flatFNDG;
            // Only the exact string "2" sets gaV2; "02", " 2" or null all give false.
            gaV2 = srX.gaVersion == "2";
            ignoreToDo = srX.prefIgnoreToDo;
            indiSentence = srX.PPSettings.indiSentence;
            isUnitInImperial = srX.isUnitInImperial;
            prefIndentedProc = srX.PPSettings.IndentedProcedures;
            prefShowAge = IsOn(srX, "ShowAge");
            prefShowBMI = srX.prefShowBMI;
            prefShowCC = srX.PPSettings.showCC;
            prefShowHeaderCC = srX.PPSettings.headerCC;
            prefShowNumberConcl = srX.PPSettings.NumberedConclusions;
            prefShowPrelim = IsOn(srX, "HeaderLabelPrelim");
            prefSimpleConcl = srX.PPSettings.SimpleConclusions;
            showAccessNum = IsOn(srX, "ShowAccNo");
            showOrderProvider = IsOn(srX, "ShowOrderProvider");
            showRefProvider = IsOn(srX, "ShowRefProvider");
            signTimestamp = srX.SPSettings.signUseTimestamp;
            // The logo list is filled by the report preferences dialog.
            logoCollection = new List<string>();
            // Enum.GetNames lists the ZTable.BSAType member names ordered by their underlying
            // values.
            bsaCollection = Enum.GetNames(typeof(ZTable.BSAType)).ToList();
        }

        /// <summary>
        /// A [General] flag counts as on only when its value is exactly "1"; "true", "yes" or "2"
        /// all read as off.
        /// </summary>
        private static bool IsOn(SrExchange srX, string key)
        {
            return srX.iniFile.GetValue(key, "General") == "1";
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares bsaCollection, logoCollection and the
            // PropertyChanged subscribers with the original, so a logo added to one list shows in
            // both.
            return MemberwiseClone();
        }

        /// <summary>
        /// Tells the bindings that a property changed in place, e.g. a list that got an item.
        /// </summary>
        public void touch(string propertyName)
        {
            // The setters here raise no notification, so touch is the only way bindings learn of a
            // change. With no subscribers it does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the names offered for the BSA type, filled from ZTable.BSAType in the constructor.
        /// </summary>
        public List<string> bsaCollection { get; set; }

        public List<string> logoCollection { get; set; }

        public bool BorderlessTable { get; set; }

        public bool CalculateBSA { get; set; }

        public bool EFWAnathDI { get; set; }

        public bool EFWAnathMC { get; set; }

        public bool EFWHadlock { get; set; }

        public bool EFWWilliams { get; set; }

        public bool EZFindings { get; set; }

        public bool EZIndications { get; set; }

        public bool EditOrder { get; set; }

        public bool EnableCopyPriors { get; set; }

        public bool EnableOBCalc { get; set; }

        public bool EnableOBChart { get; set; }

        public bool ExpandFindings { get; set; }

        public bool ExpandToDo { get; set; }

        public bool Exportable { get; set; }

        public int FontSize { get; set; }

        public string FooterStyle { get; set; }

        public bool FullLineBreaks { get; set; }

        public bool GroupMeasure { get; set; }

        public string HeaderStyle { get; set; }

        public bool HeaderlessTable { get; set; }

        public bool HideMeasurement { get; set; }

        public string Institution { get; set; }

        public string InstitutionAddr1 { get; set; }

        public string InstitutionAddr2 { get; set; }

        public string InstitutionAddr3 { get; set; }

        public bool MGCompact { get; set; }

        public bool MGPrint { get; set; }

        public bool NoTableEndHeader { get; set; }

        public string NormalRangeText { get; set; }

        public string NormalToken { get; set; }

        public bool ParagraphConclusions { get; set; }

        public string PatientLocation { get; set; }

        public int Plurality { get; set; }

        public string ReportName { get; set; }

        public bool RequiredFindings { get; set; }

        public bool RequiredMeasurement { get; set; }

        public bool SectionalView { get; set; }

        public bool ShowHeightWeightBSA { get; set; }

        public bool ShowPrefBtn { get; set; }

        public string StudyHeaderExclude { get; set; }

        public string StyleSheet { get; set; }

        public bool embedImages { get; set; }

        public bool findingsectioncopy { get; set; }

        public bool flatFNDG { get; set; }

        public bool gaV2 { get; set; }

        public bool ignoreToDo { get; set; }

        public bool indiSentence { get; set; }

        public bool isUnitInImperial { get; set; }

        public bool prefIndentedProc { get; set; }

        public bool prefShowAge { get; set; }

        public bool prefShowBMI { get; set; }

        public bool prefShowCC { get; set; }

        public bool prefShowHeaderCC { get; set; }

        public bool prefShowNumberConcl { get; set; }

        public bool prefShowPrelim { get; set; }

        public bool prefSimpleConcl { get; set; }

        public bool showAccessNum { get; set; }

        public bool showOrderProvider { get; set; }

        public bool showRefProvider { get; set; }

        public bool signTimestamp { get; set; }
    }
}
