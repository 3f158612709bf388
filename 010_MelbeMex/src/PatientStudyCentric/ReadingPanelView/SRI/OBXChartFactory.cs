/*
 * Builds obstetric growth-chart data and chart objects. The IntPtr constructor loads measurement
 * chart definitions from the OBXGraphDefs table into a shared static instance. Create finds a
 * definition by ID, turns its comma-separated min/avg/max lists into one point per week, adds the
 * study's current value and wraps the result in an SRIOBXChart. InvokePriorOBXScores reads earlier
 * studies of the same patient and LMP and caches (value, week) pairs per fetus. The public
 * Create...Collection builders return standalone collections from hard-coded tables. Create and
 * GetMeasurementHash read _Instance.graphDefs, so the loading constructor must run first; Clear
 * drops the instance so the next construction reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using SyroTec.Common;
using SyroTec.Settings;
using SRExchange;
using System.Collections;

namespace MelbeMex.PatientStudyCentric.ReadingPanelView.SRI
{
    public class OBXChartFactory
    {
        /// <summary>
        /// Reachable only through Init; the instance it makes has no definitions and no priors
        /// cache, because only the IntPtr constructor fills those.
        /// </summary>
        private OBXChartFactory() { } 

        /// <summary>
        /// Shared instance read by every method through _Instance rather than this, so definitions
        /// come from whichever object first took this slot.
        /// </summary>
        public static OBXChartFactory _Instance = null;

        /// <summary>
        /// Replaced by a new collection on each Create call and filled by CreateDataViaDef; the two
        /// Default builders also append to it.
        /// </summary>
        private OBXDataCollection efwOBX;
        /// <summary>
        /// Chart definitions from the database, one per row; Create matches on measurementID and
        /// GetMeasurementHash walks all of them.
        /// </summary>
        private HashSet<OBXGraphDef> graphDefs;
        /// <summary>
        /// Keyed by fetus letter; each value is a Hashtable from "measurementName_fetus" to an
        /// OBXPriorCacheItem holding that measurement's prior (value, week) pairs.
        /// </summary>
        private Hashtable priorsCache;

        /// <summary>
        /// 29 entries for weeks 12 to 40 (index i is week i + 12), shared by the HC, AC and HC/AC
        /// builders; the ratio builder needs ACmean to be at least as long.
        /// </summary>
        private float[] HCmean = new float[] { (float)6.8, (float)8.2, (float)9.7, (float)11.0, (float)12.4, (float)13.8, (float)15.1, (float)16.4, (float)17.7, (float)18.9, (float)20.1,
                        (float)21.3, (float)22.4, (float)23.5, (float)24.6, (float)25.6, (float)26.6, (float)27.5, (float)28.4, (float)29.3, (float)30.1, (float)30.8, (float)31.5,
                        (float)32.2, (float)32.8, (float)33.3, (float)33.8, (float)34.2, (float)34.6 };
        private float[] ACmean = new float[] { (float)4.6, (float)6.0, (float)7.3, (float)8.6, (float)9.9, (float)11.2, (float)12.5, (float)13.7, (float)15.0, (float)16.2, (float)17.4,
                        (float)18.5, (float)19.7, (float)20.8, (float)21.9, (float)23.0, (float)24.0, (float)25.1, (float)26.1, (float)27.1, (float)28.1, (float)29.1, (float)30.0,
                        (float)30.9, (float)31.8, (float)32.7, (float)33.6, (float)34.4, (float)35.3 };

        /// <summary>
        /// Only forgets the shared reference; the next IntPtr construction therefore reloads
        /// definitions and starts with an empty priors cache.
        /// </summary>
        public static void Clear()
        {
            _Instance = null;
        }

        public static void Init()
        {
            if (_Instance == null) _Instance = new OBXChartFactory();
        }

        /// <summary>
        /// Loads definitions once per process: when a shared instance already exists the new
        /// object's fields stay null and _Instance is unchanged.
        /// </summary>
        public OBXChartFactory(IntPtr handle)
        {
            if (_Instance != null) return;
            _Instance = this;
            // Created before the query, so a null result still leaves an empty definition set
            // rather than null.
            _Instance.graphDefs = new HashSet<OBXGraphDef>();
            // Owner filter uses only the part of settings.OWNER before the first '|', with single
            // quotes doubled: "ab'c|x" gives owner = 'ab''c'.
            string where = "owner = '" + settings.OWNER.Split('|')[0].Replace("'", "''") + "'";
            // The row indices used below follow this column order: 0 DbName through 14 IsFetal.
            List<List<string>> list = SQL.Select_Stmt_Ext(
                new string[] { "OBXGraphDefs" },
                "Outcomes",
                new string[] { "DbName", "ID", "HasPriors", "StartXWeeks", "YMax", "YStep", 
                      "OBXGraphDefs.Units", "MinVals", "AvgVals", "MaxVals", 
                      "Title", "multiplier", "XminLegend", "XmaxLegend", "IsFetal" }, 
                new string[] { }, 
                new string[] { }, 
                "", "", where);
            // On a failed query the method returns before priorsCache is created.
            if (list == null) return;
            _Instance.priorsCache = new Hashtable();

            // Malformed numbers make int.Parse or double.Parse throw, and the exception leaves the
            // constructor with only the rows read so far in graphDefs.
            foreach (List<string> row in list)
            {
                OBXGraphDef graphDef = new OBXGraphDef();
                graphDef.measurementName = row[0];
                graphDef.measurementID = int.Parse(row[1]);
                // Only a leading '1' means true; "0", "Y" or any other first character gives
                // false.
                graphDef.hasPriors = row[2].ToString()[0] == '1';
                graphDef.startWeeks = int.Parse(row[3]);
                graphDef.YAxisMax = double.Parse(row[4]);
                graphDef.YAxisStep = double.Parse(row[5]);
                graphDef.units = row[6];
                // Each list is comma-separated, e.g. "1.5,2,3.25" gives {1.5, 2, 3.25}; ToArray
                // takes a snapshot, so clearing vals afterwards does not touch the earlier arrays.
                string[] minVals = row[7].Split(',');
                List<double> vals = new List<double>();
                foreach (string s in minVals) vals.Add(double.Parse(s));
                graphDef.min = vals.ToArray();
                string[] avgVals = row[8].Split(',');
                vals.Clear();
                foreach (string s in avgVals) vals.Add(double.Parse(s));
                graphDef.avg = vals.ToArray();
                string[] maxVals = row[9].Split(',');
                vals.Clear();
                foreach (string s in maxVals) vals.Add(double.Parse(s));
                graphDef.max = vals.ToArray();

                graphDef.graphTitle = row[10];
                // Week spacing between consecutive min/avg/max entries, used by CreateDataViaDef.
                graphDef.valMultiplier = int.Parse(row[11]);

                graphDef.XMinLegend = row[12];
                graphDef.XMaxLegend = row[13];
                graphDef.IsFetal = row[14];

                _Instance.graphDefs.Add(graphDef);
            }
        }

        /// <summary>
        /// Returns prior values of the report entry's measurement as (value, gestational week)
        /// pairs. The first call for a fetus queries every defined measurement at once and caches
        /// them; later calls for that fetus are answered from priorsCache only.
        /// </summary>
        public List<Tuple<double, double>> InvokePriorOBXScores(string MRN, string studyUID, DateTime lastMenstrualPeriod, DateTime studyDate, RptEntry re)
        {
            // The fetus is the last character of groupName; only A, B or C gets priors, so any
            // other last character yields an empty list.
            switch (re.groupName.Last().ToString()) //based only on the fetus if a multiple gestation 
            {
                case "A":
                case "B":
                case "C":
                    break;
                default:
                    return new List<Tuple<double, double>>(); //do not include priors on multiple gest chart
            }
            string fetus = re.groupName.Last().ToString();
            Hashtable cachedFetalValues = null;
            // A cached fetus is never queried again, even when its table lacks the requested
            // measurement; that gives an empty list.
            if (priorsCache.ContainsKey(fetus))
            {
                cachedFetalValues = (Hashtable)priorsCache[fetus];
                OBXPriorCacheItem item = (OBXPriorCacheItem)cachedFetalValues[((RptBase)re).menuString + "_" + fetus];
                return item != null ? item.priors : new List<Tuple<double, double>>();
            }
            else
            {
                cachedFetalValues = new Hashtable();
            }
            string[] tables = new string[] { "OBX" };
            // Priors are other studies of the same MRN with an earlier study date, the same LMP
            // and a matching owner; both dates are formatted as "yyyy-MM-dd hh:mm:ss tt".
            StringBuilder where = new StringBuilder(" MRN = " + Functions.AddQuote(MRN) + " AND StudyInstanceUID != " + Functions.AddQuote(studyUID) +
                                        " AND StudyDate < " + Functions.AddQuote(studyDate.ToString("yyyy-MM-dd hh:mm:ss tt")) +
                                        " AND LMP = " + Functions.AddQuote(lastMenstrualPeriod.ToString("yyyy-MM-dd hh:mm:ss tt")) + " AND " +
                                        SQL.OwnerString("", settings.OWNER, "Owner"));
            List<Tuple<double, double>> scoresPriors = new List<Tuple<double, double>>();
            List<string> columns = new List<string>();
            columns.Add("StudyDate");
            int columnCount = 0;
            // Columns are StudyDate followed by "measurementName_fetus" for each definition, so
            // columns[k] names row[k] in each result row.
            foreach (OBXGraphDef graphDef in _Instance.graphDefs)
            {
                columns.Add(graphDef.measurementName + "_" + fetus);
                ++columnCount;
            }

            int count = 0;
            List<List<string>> records = SQL.Select_Stmt_PassSelectString(
                tables, "Outcomes",
                string.Join(",", columns.ToArray()),
                where.ToString(), columnCount + 1, ref count);

            if (records != null && records.Count > 0)
            {
                OBXPriorCacheItem item = null;
                double value = 0;
                System.DateTime studyDt = DateTime.Now;
                int columnIndex = 1;
                foreach (List<string> row in records)
                {
                    columnIndex = 1;
                    // Rows whose date does not parse are skipped entirely.
                    if (DateTime.TryParse(row[0], out studyDt))
                    {
                        TimeSpan timeDiff = studyDt - lastMenstrualPeriod;
                        // The cast applies before division, so weeks are whole: 76.5 days gives 76
                        // / 7 = 10, plus 1 = 11.
                        int weeks = ((int)timeDiff.TotalDays / 7) + 1;
                        // A study dated before the LMP returns null straight away; the fetus is
                        // not added to priorsCache, so the next call queries again.
                        if (weeks < 0) return null;
                        int i = 0;
                        foreach (string valueStr in row)
                        {
                            // Skips row[0], the StudyDate, while columnIndex starts at 1 so it
                            // stays aligned with the measurement columns.
                            if (i == 0) ++i;
                            else
                            {
                                string measurementName = columns[columnIndex];
                                // Non-numeric or empty values add nothing, but columnIndex still
                                // advances below, which keeps the later columns aligned.
                                if (double.TryParse(valueStr, out value))
                                {
                                    // Items are keyed by column name, the same "menuString_fetus"
                                    // form the lookup at the end builds, so all studies append to
                                    // one list per measurement.
                                    if (cachedFetalValues.ContainsKey(measurementName))
                                    {
                                        item = (OBXPriorCacheItem)cachedFetalValues[measurementName];
                                        scoresPriors = item.priors;
                                    }
                                    else
                                    {
                                        item = new OBXPriorCacheItem();
                                        item.priors = new List<Tuple<double, double>>();
                                        scoresPriors = item.priors;
                                        item.fetus = fetus;
                                        item.measurementNm = measurementName;
                                        cachedFetalValues.Add(measurementName, item);
                                    }
                                    scoresPriors.Add(new Tuple<double, double>(value, weeks));
                                }
                                ++columnIndex;
                            }
                        }
                    }
                }
            }
            // Stored even when no rows came back, so an empty result is also cached for that
            // fetus.
            priorsCache.Add(fetus, cachedFetalValues);
            OBXPriorCacheItem requested = (OBXPriorCacheItem)cachedFetalValues[((RptBase)re).menuString + "_" + fetus];
            return requested != null ? requested.priors : new List<Tuple<double, double>>();
        }

        /// <summary>
        /// Uses only rpte.RegressionID as the chart ID and forces invisible mode; measurementName,
        /// fetusCaption and filepath do not affect the result.
        /// </summary>
        public SRIOBXChart Create(string measurementName, string fetusCaption, string filepath, RptEntry rpte, int weeks)
        {
            return Create(rpte.RegressionID, rpte, weeks, true);
        }

        /// <summary>
        /// Returns null when no definition has chartID (First throws) or when any step in the try
        /// block throws.
        /// </summary>
        public SRIOBXChart Create(int chartID, RptEntry rpte, int weeks, bool invisibleMode = false)
        {
            SRIOBXChart chart = null;
            double curVal = 0;
            // An input that does not parse leaves curVal at 0, and 0 is still plotted at the given
            // week.
            double.TryParse(rpte.inputValue, out curVal);
            efwOBX = new OBXDataCollection(18);
            try
            {
                OBXGraphDef graphDef = _Instance.graphDefs.Where(og => og.measurementID == chartID).First();
                CreateDataViaDef(graphDef, curVal, weeks);
                // Fetal charts get rpte.groupName as their caption argument; others get an empty
                // string.
                if (graphDef.IsFetalGraph)
                    chart = new SRIOBXChart(graphDef.graphTitle, graphDef.units, efwOBX, ((RptBase)(rpte)).menuString, rpte.groupName, invisibleMode, false);
                else
                    chart = new SRIOBXChart(graphDef.graphTitle, graphDef.units, efwOBX, ((RptBase)(rpte)).menuString, "", invisibleMode, false);
                chart.SetWeeksAxisStart(graphDef.startWeeks);
                chart.SetYAxisMax(graphDef.YAxisMax, graphDef.YAxisStep);
                // The legends come from the database without a percent sign; for example "10" and
                // "90" become "10%" and "90%".
                chart.SetXLegend(graphDef.XMinLegend + "%", graphDef.XMaxLegend + "%");
            }
            catch { return null; }

            return chart;
        }

        //producing a map of a measurement name and it's id, which may be italicized ("My measurement name") if there is a change in
        //measurement representation
        public Hashtable GetMeasurementHash(ZTable.OBDataDriven currentOBDD)
        {
            // Returns null before any shared instance exists; if one exists without definitions,
            // the result is an empty table.
            if (_Instance == null) return null;
            Hashtable ht = new Hashtable();
            //loop through all of the Measurement definitions and lookup each in the OBDataDriven class
            //if the measurement isn't found in OBDataDriven, then use the name as the key and id as the value
            foreach (OBXGraphDef graphDef in _Instance.graphDefs)
            {
                if (currentOBDD.ContainsMeasurement(graphDef.measurementName))
                {
                    ZTable.OBColumnValue val = currentOBDD.FetchByMeasurement(graphDef.measurementName);
                    // Keys can collide between description and name; the indexer assignment lets
                    // the later definition's ID win.
                    ht[val.Description] = graphDef.measurementID;
                }
                else
                {
                    ht[graphDef.measurementName] = graphDef.measurementID;
                }
            }
            return ht;
        }

        #region Chart Definition private methods

        private void CreateDataViaDef(OBXGraphDef graphDef, double curVal, int weeks)
        {
            // One point per min entry at week valMultiplier * i + startWeeks: with startWeeks 12
            // and multiplier 2, i = 0, 1, 2 gives weeks 12, 14, 16. max and avg are indexed with
            // the same i, so they need at least as many entries as min.
            for (int i = 0; i < graphDef.min.Count(); ++i)
                efwOBX.Current.Add(new MyDataPoint(double.NaN, graphDef.min[i], graphDef.max[i], graphDef.avg[i], double.NaN, (graphDef.valMultiplier * i) + graphDef.startWeeks));
            efwOBX.AddCurrentDataPointByWeek(curVal, weeks, 1);
        }

        #endregion

        #region Graph Defined from XML

        /// <summary>
        /// Fifteen points, two weeks apart, from week 13 (i = 0) to week 41 (i = 14); the loop
        /// length comes from max.
        /// </summary>
        public OBXDataCollection CreateHC_AC_CampbellCollection(double curVal, int weeks)
        {
            float[] max = new float[] { (float)1.14, (float)1.05, (float)1.07, (float)1.09, (float)1.06, (float)1.05, (float)1.04, (float)1.05, (float)0.99,
                    (float)0.96, (float)0.96, (float)0.93, (float)0.92, (float)0.87, (float)0.93 };
            float[] avg = new float[] { (float)1.23, (float)1.22, (float)1.18, (float)1.18, (float)1.15, (float)1.13, (float)1.13, (float)1.13,
                    (float)1.10, (float)1.07, (float)1.04, (float)1.02, (float)0.98, (float)0.97, (float)0.96 };
            float[] min = new float[] { (float)1.31, (float)1.39, (float)1.29, (float)1.39, (float)1.25, (float)1.21, (float)1.22, (float)1.21, (float)1.21, 
                    (float)1.17, (float)1.17, (float)1.11, (float)1.11, (float)1.05, (float)1.06, (float)1.00 };
            OBXDataCollection efwOBXLocal = new OBXDataCollection(max.Count());
            for (int i = 0; i < max.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, 2 * i + 13));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// 31 weekly points for weeks 10 to 40; weekCounter always equals i. A NaN current value
        /// skips the marker and returns only the reference curves.
        /// </summary>
        public OBXDataCollection CreateEFWHadlock1991Collection(double curVal, float weeks)
        {
            int[] max = new int[] { 26, 34, 43, 55, 70, 88, 110, 136, 167, 205, 248, 299, 359, 426, 503, 589,
                            685, 791, 908, 1034, 1169, 1313, 1465, 1622, 1783, 1946, 2110, 2271, 2427, 2576, 2714 };
            int[] avg = new int[] { 35, 45, 58, 73, 93, 117, 146, 181, 223, 273, 331, 399, 478, 568, 670, 785,
                            913, 1055, 1210, 1379, 1559, 1751, 1953, 2162, 2377, 2595, 2813, 3028, 3236, 3435, 3619 };
            int[] min = new int[] { 44, 56, 73, 91, 116, 146, 183, 226, 279, 341, 414, 499, 598, 710, 838, 981,
                            1141, 1319, 1513, 1724, 1946, 2189, 2441, 2703, 2971, 3244, 3516, 3785, 4045, 4294, 4524 };
            OBXDataCollection efwOBXLocal = new OBXDataCollection(max.Count());
            int weekCounter = 0;
            for (int i = 0; i < max.Count(); ++i, ++weekCounter)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, weekCounter + 10));
            if (!double.IsNaN(curVal))
                efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// Band is the average ± 0.6 for 29 weeks from 12 to 40: week 12 has 1.7, so 1.1 to 2.3
        /// (float arithmetic, approximate). A NaN current value adds no marker.
        /// </summary>
        public OBXDataCollection CreateBPDHadlock1984Collection(double curVal, double weeks)
        {
            float[] avg = new float[] { (float)1.7, (float)2.1, (float)2.5, (float)2.9, (float)3.2, (float)3.6, (float)3.9, (float)4.3, (float)4.6, (float)5.0, (float)5.3,
                        (float)5.6, (float)5.9, (float)6.2, (float)6.5, (float)6.8, (float)7.1, (float)7.3, (float)7.6, (float)7.8, (float)8.1, (float)8.3, (float)8.5,
                        (float)8.7, (float)8.9, (float)9.0, (float)9.2, (float)9.3, (float)9.4 };
            float SD = (float)0.6; //Stanford study units in cms.
            OBXDataCollection efwOBXLocal = new OBXDataCollection(avg.Count());
            int i = 0;
            for (; i < avg.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, avg[i] - (SD), avg[i] + (SD), avg[i], double.NaN, i + 12));
            if (!double.IsNaN(curVal))
                efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// HCmean ± 2 for weeks 12 to 40: week 12 is 6.8, giving 4.8 to 8.8.
        /// </summary>
        public OBXDataCollection CreateHCHadlock1984Collection(double curVal, double weeks)
        {
            float SD = (float)2; //Stanford study units in cms.
            OBXDataCollection efwOBXLocal = new OBXDataCollection(HCmean.Count());
            for (int i = 0; i < HCmean.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, HCmean[i] - (SD), HCmean[i] + (SD), HCmean[i], double.NaN, i + 12));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// ACmean ± 2.68: week 12 is 4.6, giving about 1.92 to 7.28.
        /// </summary>
        public OBXDataCollection CreateACHadlock1984Collection(double curVal, double weeks)
        {
            float SD = (float)2.68; //Stanford study units in cms.
            OBXDataCollection efwOBXLocal = new OBXDataCollection(ACmean.Count());
            for (int i = 0; i < ACmean.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, ACmean[i] - (SD), ACmean[i] + (SD), ACmean[i], double.NaN, i + 12));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// Same layout as the BPD builder: 29 weeks from 12, average ± 0.6.
        /// </summary>
        public OBXDataCollection CreateFLHadlock1984Collection(double curVal, double weeks)
        {
            float[] avg = new float[] { (float)0.7, (float)1.1, (float)1.4, (float)1.7, (float)2.0, (float)2.4, (float)2.7, (float)3.0, (float)3.3, (float)3.5, (float)3.8,
                        (float)4.1, (float)4.4, (float)4.6, (float)4.9, (float)5.1, (float)5.4, (float)5.6, (float)5.8, (float)6.0, (float)6.2, (float)6.4, (float)6.6,
                        (float)6.8, (float)7.0, (float)7.2, (float)7.4, (float)7.5, (float)7.7 };
            float SD = (float)0.6; //Stanford study units in cms.
            OBXDataCollection efwOBXLocal = new OBXDataCollection(avg.Count());
            for (int i = 0; i < avg.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, avg[i] - (SD), avg[i] + (SD), avg[i], double.NaN, i + 12));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// Sixteen weekly points, weeks 22 to 37.
        /// </summary>
        public OBXDataCollection CreateDiCro_ShivkumarCollection(double curVal, double weeks)
        {
            float[] max = new float[] { (float)434, (float)508, (float)587, (float)687, (float)790, (float)894, (float)1020, (float)1154, (float)1299, (float)1463, (float)1631, (float)1785, (float)1944, (float)2100, (float)2271, (float)2417 };
            float[] avg = new float[] { (float)522, (float)609, (float)702, (float)820, (float)941, (float)1063, (float)1210, (float)1367, (float)1537, (float)1730, (float)1929, (float)2110, (float)2300, (float)2486, (float)2691, (float)2869 };
            float[] min = new float[] { (float)628, (float)731, (float)840, (float)979, (float)1120, (float)1263, (float)1435, (float)1620, (float)1819, (float)2046, (float)2281, (float)2496, (float)2721, (float)2943, (float)3190, (float)3404 };
            OBXDataCollection efwOBXLocal = new OBXDataCollection(max.Count());
            for (int i = 0; i < max.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, i + 22));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// Sixteen weekly points, weeks 22 to 37, built the same way as the dichorionic table.
        /// </summary>
        public OBXDataCollection CreateMonoCro_ShivkumarCollection(double curVal, double weeks)
        {
            float[] max = new float[] { (float)437, (float)506, (float)591, (float)681, (float)776, (float)866, (float)989, (float)1097, (float)1251, (float)1385, (float)1531, (float)1687, (float)1823, (float)1985, (float)2123, (float)2230 };
            float[] avg = new float[] { (float)508, (float)589, (float)689, (float)795, (float)908, (float)1015, (float)1163, (float)1293, (float)1479, (float)1642, (float)1821, (float)2014, (float)2183, (float)2386, (float)2561, (float)2697 };
            float[] min = new float[] { (float)590, (float)685, (float)803, (float)929, (float)1062, (float)1190, (float)1367, (float)1524, (float)1749, (float)1947, (float)2166, (float)2404, (float)2614, (float)2869, (float)3089, (float)3261 };
            OBXDataCollection efwOBXLocal = new OBXDataCollection(max.Count());
            for (int i = 0; i < max.Count(); ++i)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, i + 22));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// The curve is the HC/AC ratio per week ± 0.2: week 12 gives 6.8 / 4.6 ≈ 1.478, so about
        /// 1.278 to 1.678.
        /// </summary>
        public OBXDataCollection CreateHC_ACHadlock1984Collection(double curVal, double weeks)
        {
            float SD = (float)0.2; //Stanford study dimensionless.
            OBXDataCollection efwOBXLocal = new OBXDataCollection(HCmean.Count());
            for (int i = 0; i < HCmean.Count(); ++i)
            {
                float temp = HCmean[i] / ACmean[i];
                float max = temp + SD;
                float min = temp - SD;
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, min, max, temp, double.NaN, i + 12));
            }
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        /// <summary>
        /// 27 weekly points, weeks 22 to 48.
        /// </summary>
        public OBXDataCollection CreateEFWWilliams1982Collection(double curVal, float weeks)
        {
            int[] max = new int[] { 320, 365, 417, 477, 546, 627, 720, 829, 955, 1100, 1284, 1499, 1728, 1974, 2224, 2455, 2642,
                                     2790, 2881, 2946, 3011, 3044, 3043, 3009, 2941, 2844, 2720 };
            int[] avg = new int[] { 513, 589, 675, 773, 882, 1005, 1143, 1298, 1484, 1695, 1920, 2155, 2394, 2628, 2849, 3052, 3227,
                                     3364, 3462, 3524, 3589, 3626, 3633, 3611, 3560, 3482, 3377 };
            int[] min = new int[] { 746, 861, 989, 1132, 1289, 1463, 1653, 1859, 2136, 2402, 2673, 2910, 3132, 3333, 3521, 3706, 3867, 3994,
                                     4080, 4127, 4185, 4221, 4233, 4224, 4191, 4136, 4059 };
            OBXDataCollection efwOBXLocal = new OBXDataCollection(max.Count());
            int weekCounter = 0;
            for (int i = 0; i < max.Count(); ++i, ++weekCounter)
                efwOBXLocal.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, weekCounter + 22));
            efwOBXLocal.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBXLocal;
        }

        #endregion

        #region Graph Defined from Constants
        /// <summary>
        /// Appends to the shared efwOBX instead of a new collection, so it needs Create to have
        /// made efwOBX first, and it adds to any points already there.
        /// </summary>
        private OBXDataCollection CreateBPDDefault(double curVal, int weeks) //Not Used, kept for reference.
        {
            int[] max = new int[] { 12, 20, 27, 34, 41, 48, 53, 60, 65, 71, 75, 79, 83, 86, 90 };
            int[] avg = new int[] { 16, 24, 32, 40, 47, 52, 60, 66, 71, 76, 80, 86, 89, 92, 95 };
            int[] min = new int[] { 22, 30, 38, 44, 51, 58, 64, 70, 76, 80, 85, 90, 93, 97, 99 };
            for (int i = 0; i < max.Count(); ++i)
                efwOBX.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, (2 * i) + 12));
            efwOBX.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBX;
        }

        /// <summary>
        /// Like CreateBPDDefault: fifteen points two weeks apart from week 12 to 40, appended to
        /// the shared efwOBX.
        /// </summary>
        private OBXDataCollection CreateHCDefault(double curVal, int weeks) //Not Used, kept for reference.
        {
            int[] max = new int[] { 50, 80, 110, 135, 160, 185, 210, 230, 250, 265, 285, 300, 310, 320, 330 };
            int[] avg = new int[] { 70, 100, 125, 150, 175, 200, 225, 245, 265, 285, 300, 315, 330, 335, 345 };
            int[] min = new int[] { 85, 115, 140, 170, 195, 215, 240, 260, 280, 300, 315, 330, 345, 355, 360 };
            for (int i = 0; i < max.Count(); ++i)
                efwOBX.Current.Add(new MyDataPoint(double.NaN, max[i], min[i], avg[i], double.NaN, (2 * i) + 12));
            efwOBX.AddCurrentDataPointByWeek(curVal, weeks, 1);
            return efwOBX;
        }

        #endregion
    }
}
