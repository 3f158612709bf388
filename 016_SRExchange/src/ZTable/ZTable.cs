/*
 * Computes z-scores for named measurements from a measured value and body surface area (BSA). A
 * built-in coefficient table gives, per label, a predicted log value as a cubic polynomial in BSA.
 * ZScore compares the natural log of the measurement with that prediction, and DetroitZ forwards
 * to ZScore. BostonZ and PhnZ instead pass the value, with data read from the SrExchange object,
 * to native functions of srPicomQRC. The methods return 0 or false when inputs they need, such as
 * BSA, an input value or the native handle, are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SRExchange;

namespace ZTable
{
  /// <summary>
  /// One table row: the measurement label, an intercept, coefficients for BSA, BSA² and BSA³, the
  /// mean squared error that scales the residual, and an R² value that ZScore does not read.
  /// </summary>
  public class REG_COEFF
  {
      public string szMeasurement = null;
      public double fIntercept = 0.0;
      public double fBSA_Beta1 = 0.0;
      public double fBSA_Beta2 = 0.0;
      public double fBSA_Beta3 = 0.0;
      public double fMSE = 0.0;
      public double fR2 = 0.0;
      public REG_COEFF(string szMsrmt, double dInt, double dBeta1, double dBeta2, double dBeta3, double dMSE, double dR2 = 0.0)
      {
          szMeasurement = szMsrmt;
          fIntercept = dInt;
          fBSA_Beta1 = dBeta1;
          fBSA_Beta2 = dBeta2;
          fBSA_Beta3 = dBeta3;
          fMSE = dMSE;
          fR2 = dR2;
      }
  }

  public class ZScoreTable
  {
      /// <summary>
      /// Source of BSA; ZScore and PhnZ return 0 while it is null or its BSA is 0.
      /// </summary>
      SrExchange srExchange = null;
      private List<ZTable.REG_COEFF> zScoreTables = new List<REG_COEFF>();
      
      public ZScoreTable(SrExchange srExchange_in)
      {
          srExchange = srExchange_in;
          BuildZScoreTable();
      }

      /// <summary>
      /// Several rows repeat the same coefficients under alternative labels so either spelling is
      /// found; ZScore uses the first row whose label matches, ignoring case.
      /// </summary>
      private void BuildZScoreTable()
      {
        zScoreTables.Add(new REG_COEFF("RVIDd", -0.317, 1.850, -1.274, 0.335, 0.058, 0.604)); // RV Mi Diastolt
        zScoreTables.Add(new REG_COEFF("RVDd", -0.317, 1.850, -1.274, 0.335, 0.058, 0.604));  // RV Basaldiameter ed

        zScoreTables.Add(new REG_COEFF("IVSd", -1.242, 1.272, -0.762, 0.208, 0.046, 0.606));  // Septum ed
        zScoreTables.Add(new REG_COEFF("IVSs", -1.048, 1.751, -1.177, 0.318, 0.034, 0.695));  // Septum es

        zScoreTables.Add(new REG_COEFF("LVIDd", 0.105, 2.859, -2.119, 0.552, 0.010, 0.922));  // LV Mi  Diastole
        zScoreTables.Add(new REG_COEFF("LVIDs", -0.371, 2.833, -2.081, 0.538, 0.016, 0.875)); // LV Mi Systolisch 
        zScoreTables.Add(new REG_COEFF("LVPWd", -1.586, 1.849, -1.188, 0.313, 0.037, 0.739)); // PW ed
        zScoreTables.Add(new REG_COEFF("LVPWs", -0.947, 1.907, -1.259, 0.330, 0.023, 0.794)); // PW es

        zScoreTables.Add(new REG_COEFF("AoR Diam", -0.874, 2.708, -1.841, 0.452, 0.010, 0.0)); // Ao wurzel
        zScoreTables.Add(new REG_COEFF("AV Annulus", -0.874, 2.708, -1.841, 0.452, 0.010, 0.0)); // Aortenklappenring
        zScoreTables.Add(new REG_COEFF("Sinus", -0.500, 2.537, -1.707, 0.420, 0.012, 0.0)); // Aortasinus
        zScoreTables.Add(new REG_COEFF("Sinuses", -0.500, 2.537, -1.707, 0.420, 0.012, 0.0)); // Aortasinus
        zScoreTables.Add(new REG_COEFF("ST Junction", -0.759, 2.643, -1.797, 0.442, 0.018, 0.0)); // ST-Übergang
        zScoreTables.Add(new REG_COEFF("Transverse Arch", -0.790, 3.020, -2.484, 0.712, 0.023, 0.0)); // Transv.Aortenbogen
        zScoreTables.Add(new REG_COEFF("Trns Ao Arch", -0.790, 3.020, -2.484, 0.712, 0.023, 0.0)); // Transv.Aortenbogen
        zScoreTables.Add(new REG_COEFF("AoR Isthmus", -1.072, 2.539, -1.627, 0.368, 0.027, 0.0)); // Isthmus
        zScoreTables.Add(new REG_COEFF("Ao Isthmus", -1.072, 2.539, -1.627, 0.368, 0.027, 0.0)); // Isthmus
        zScoreTables.Add(new REG_COEFF("DistalAO", -0.976, 2.469, -1.746, 0.445, 0.026, 0.0)); // dist. Aortabogen
        zScoreTables.Add(new REG_COEFF("Dst Ao Arch", -0.976, 2.469, -1.746, 0.445, 0.026, 0.0)); // dist. Aortabogen
        zScoreTables.Add(new REG_COEFF("AbdAO", -0.922, 2.100, -1.411, 0.371, 0.018, 0.0)); // Aorta Abdom.
        zScoreTables.Add(new REG_COEFF("Ao at Diaphgm", -0.922, 2.100, -1.411, 0.371, 0.018, 0.0)); // Aorta Abdom.

        zScoreTables.Add(new REG_COEFF("PV Annulus", -0.761, 2.774, -1.808, 0.436, 0.023, 0.0)); // Pulm. Ring
        zScoreTables.Add(new REG_COEFF("MPA Diam", -0.707, 2.746, -1.807, 0.424, 0.024, 0.0)); // Pulm.-Stamm
        zScoreTables.Add(new REG_COEFF("Main PA", -0.707, 2.746, -1.807, 0.424, 0.024, 0.0)); // Pulm.-Stamm
        zScoreTables.Add(new REG_COEFF("RPA Diam", -1.360, 3.394, -2.508, 0.660, 0.027, 0.0)); // Rechter Ast
        zScoreTables.Add(new REG_COEFF("Right PA", -1.360, 3.394, -2.508, 0.660, 0.027, 0.0)); // Rechter Ast
        zScoreTables.Add(new REG_COEFF("LPA Diam", -1.348, 2.884, -1.954, 0.466, 0.028, 0.0)); // Linker Ast
        zScoreTables.Add(new REG_COEFF("Left PA", -1.348, 2.884, -1.954, 0.466, 0.028, 0.0)); // Linker Ast

        zScoreTables.Add(new REG_COEFF("MV Annulus", -0.271, 2.446, -1.700, 0.425, 0.022, 0.0)); // Mitralklappenring

        zScoreTables.Add(new REG_COEFF("TV Annulus", -0.164, 2.341, -1.596, 0.387, 0.036, 0.0)); // Trik.Ring

        zScoreTables.Add(new REG_COEFF("LA Dimen", -0.208, 2.164, -1.597, 0.429, 0.020, 0.801)); // Linkes Atrium
      }

      public double ZScore(string szLabel, double value_in)
      {
          double zscore = 0;
          // A result of 0 from these early exits cannot be told apart from a real z-score of 0.
          if ((srExchange == null) || (srExchange.BSA == 0.0))
              return zscore;

          // Uppercases the label, drops "ZSCORE" and "DETROITZ", turns parentheses into spaces,
          // trims, collapses double spaces once and strips a trailing " MM" or " 2D". Example:
          // "LVIDd (mm)" becomes "LVIDD  MM", then "LVIDD MM", then "LVIDD", which matches the
          // "LVIDd" row.
          szLabel = szLabel.ToUpper();
          szLabel = szLabel.Replace("ZSCORE", "");
          szLabel = szLabel.Replace("DETROITZ", "");
          szLabel = szLabel.Replace("(", " ");
          szLabel = szLabel.Replace(")", " ");
          szLabel = szLabel.Trim();
          szLabel = szLabel.Replace("  ", " ");
          if (szLabel.EndsWith(" MM") || szLabel.EndsWith(" 2D"))
            szLabel = szLabel.Substring(0, szLabel.Length - 3);

          ZTable.REG_COEFF entry = zScoreTables.Find((z => z.szMeasurement.Equals(szLabel, StringComparison.CurrentCultureIgnoreCase)));
          if (entry == null)
            return zscore;

          double bsa = srExchange.BSA;
          // Predicted log value; for LVIDd with BSA 1.0 it is 0.105 + 2.859 - 2.119 + 0.552 =
          // 1.397.
          double dRes = entry.fIntercept +
                        (entry.fBSA_Beta1 * bsa) +
                        (entry.fBSA_Beta2 * bsa * bsa) +
                        (entry.fBSA_Beta3 * bsa * bsa * bsa);
          // Residual of ln(value) over sqrt(MSE): with MSE 0.010 and value 4.5, (1.504 - 1.397) /
          // 0.1 ≈ 1.07. Math.Log gives negative infinity for 0 and NaN for negative values.
          zscore = (Math.Log(value_in) - dRes) / Math.Sqrt(entry.fMSE);

          return zscore;
      }
      /// <summary>
      /// Uses the entry's menu label and input value; returns 0 for a null entry or a missing
      /// value.
      /// </summary>
      public double ZScore(RptEntry rptSourceEnt)
      {
          if (!(rptSourceEnt?._inputValue.HasValue ?? false))
            return 0;
          
          return ZScore(rptSourceEnt.menuString, rptSourceEnt._inputValue.Value);
      }

      public double DetroitZ(string szLabel, double value_in)
      {
          return ZScore(szLabel, value_in);
      }

      public double DetroitZ(RptEntry rptSourceEnt)
      {
        return ZScore(rptSourceEnt);
      }

      /// <summary>
      /// Takes the exchange object from this table or else from rptSourceEnt.srExch and calls
      /// pqr_GetBostonZscore. Returns true only when the native call returns 1; resultVal gets the
      /// native result whenever the call completes, and the entry's range strings are set from the
      /// returned limits.
      /// </summary>
      public bool BostonZ(int nRegNum, double value_in, out double resultVal, RptEntry rptSourceEnt=null)
      {
          resultVal = 0;
          var srExch = srExchange ?? rptSourceEnt?.srExch;
          if (srExch?.handlerQRC == null)
            return false;

          int gender = 1; // female
          float fetalWeight = 0;
          float GA_weeks = 0;

          // Values in mm² are divided by 100 and in mm by 10, converting them to cm² and cm before
          // the call.
          if ((rptSourceEnt !=null) && (rptSourceEnt.unitRange == "mm2"))
            value_in = value_in / 100;
          else if ((rptSourceEnt != null) && (rptSourceEnt.unitRange == "mm"))
            value_in = value_in / 10;

          // Above 2000 the call gets fetalWeight and GA_weeks; otherwise the same parameters carry
          // BSA and age in years.
          if (nRegNum > 2000)
          {
            // get EFW
            if (rptSourceEnt != null)
            {
              // The "EFW" entry of the same report section wins; bostonZFetalWeightEntry is only a
              // fallback when that gives 0.
              var efwEntry = rptSourceEnt.realSection.rptAllEntries.FirstOrDefault(e => e.menuString == "EFW");
              if (efwEntry?._inputValue.HasValue ?? false)
                fetalWeight = (float)efwEntry._inputValue.Value;
            }

            if (fetalWeight == 0)
            {
              if (srExch.bostonZFetalWeightEntry?._inputValue.HasValue ?? false)
                fetalWeight = (float)srExch.bostonZFetalWeightEntry._inputValue.Value;
            }
            
            // Number 2024 cannot run without a weight, while other numbers above 2000 need only a
            // weight or a GA.
            if ((nRegNum == 2024) && (fetalWeight == 0))
              return false;

            if (srExch.bostonZGAEntry?.GAdays.HasValue ?? false)
            {
              // GA is held in days, so 140 days gives 20 weeks.
              GA_weeks = (float)srExch.bostonZGAEntry.GAdays.Value / 7.0f;
            }
            else if (srExch.assignedGA.HasValue)
            {
              GA_weeks = (float)srExch.assignedGA.Value / 7.0f;
            }

            if ((fetalWeight == 0) && (GA_weeks == 0))
              return false;
          }
          else
          {
            if (srExch.BSA == 0)
              return false;

            // 0 for male and 1 for anything else, matching the female default.
            gender = (srExch.gender == SrExchange.GenderType.male) ? 0 : 1;
            fetalWeight = (float)srExch.BSA;

            // The year check skips an unset birth date; age is elapsed days over 365, so a birth
            // date 3650 days ago gives 10.0.
            if (srExch.dob.Year > 1800)
              GA_weeks = (float)(DateTime.Now.Subtract(srExch.dob).TotalDays / 365.0f);
          }

          float result = 0;
          float upperlimit = 0;
          float bottomlimit = 0;
          float pct = 0;
          int ret = 0;

          try
          {
              ret = srPicomQRC.pqr_GetBostonZscore(srExch.handlerQRC,
                                                    nRegNum,
                                                    (float)value_in,
                                                    fetalWeight,
                                                    GA_weeks,
                                                    gender,
                                                    ref result,
                                                    ref bottomlimit,
                                                    ref upperlimit,
                                                    ref pct);
              if (rptSourceEnt != null)
              {
                  rptSourceEnt.maxRange = upperlimit.ToString();
                  rptSourceEnt.minRange = bottomlimit.ToString();
              }

              resultVal = result;
          }
          catch (SystemException ex)
          {
              srExch.Assert(false, "PicomQRC.dll - pqr_GetBostonZscore : failed to retrieve BostonZ score.\n" + ex.Message);
          }

          return ret == 1;
      }

      /// <summary>
      /// Requires an input value and passes the entry on, so its unit and range fields are used.
      /// </summary>
      public bool BostonZ(RptEntry rptSourceEnt, int nRegNum, out double resultVal)
      {
        resultVal = 0;
        if (!(rptSourceEnt?._inputValue.HasValue ?? false))
          return false;
        return BostonZ(nRegNum, rptSourceEnt._inputValue.Value, out resultVal, rptSourceEnt);
      }

      /// <summary>
      /// Discards the success flag and returns resultVal, which stays 0 when BostonZ exits early or
      /// the native call throws.
      /// </summary>
      public double BostonZ(int nRegNum, double value_in, RptEntry rptSourceEnt = null)
      {
          double resultVal = 0;
          BostonZ(nRegNum, value_in, out resultVal, rptSourceEnt);
          return resultVal;
      }

      /// <summary>
      /// Passes the label unchanged, without ZScore's normalization, together with value and BSA to
      /// pqr_GetPhnZscore; returns 0 without BSA or when the call throws a SystemException, which
      /// is reported through Assert.
      /// </summary>
      public double PhnZ(string label, double value)
      {
          double zscore = 0;
          if ((srExchange == null) || (srExchange.BSA == 0.0))
              return zscore;

          double bsa = srExchange.BSA;
          try
          {
              zscore = srPicomQRC.pqr_GetPhnZscore(label, value, bsa);
          }
          catch (SystemException ex)
          {
              srExchange.Assert(false, "PicomQRC.dll - pqr_GetPhnZscore : failed to retrieve PhnZ score.\n" + ex.Message);
          }

          return zscore;
      }

      /// <summary>
      /// Returns 0 for a null entry or a missing input value; otherwise uses the entry's menu
      /// label.
      /// </summary>
      public double PhnZ(RptEntry rptSourceEnt)
      {
          if(!(rptSourceEnt?._inputValue.HasValue ?? false))
              return 0;

          return PhnZ(rptSourceEnt.menuString, rptSourceEnt._inputValue.Value);
      }
  }
}
